/*
 * Draws an editor-only marker that previews which spawn points, move points and units would link
 * into spirit walls. Update rebuilds the candidate list each frame from the "Units" and
 * "ScriptActors" layers. Render then labels the marker and draws a wall ellipse at both ends of
 * every candidate pair that is in range. Outside the editor the list is never filled and Render
 * returns before drawing anything.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Polenter.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TBS
{
	[APTCategory("Units")]
	[APTExport]
	public class SpiritWallEditorPreview : Actor
	{
		/// <summary>
		/// Candidates for the preview, in layer order; Update refills the list each editor frame
		/// and Render reads it.
		/// </summary>
		private List<Actor> m_spiritWallPotentials = new List<Actor>(20);

		[XmlIgnore]
		[Browsable(false)]
		[ExcludeFromSerialization]
		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				if (!World.Instance.IsEditor)
				{
					base.Enabled = value;
				}
			}
		}

		[XmlIgnore]
		[ExcludeFromSerialization]
		public bool DisablePreview
		{
			get;
			set;
		}

		public SpiritWallEditorPreview()
		{
			Size = 15f * Vector2.One;
			Color = Color.Cyan;
		}

		/// <summary>
		/// Appends without clearing, so calling this on its own adds duplicates; Update clears the
		/// list first. A null layer is a no-op.
		/// </summary>
		public void UpdatePotentialsFromLayer(RenderLayer layer)
		{
			if (layer == null)
			{
				return;
			}
			foreach (Renderable renderable in layer.Renderables)
			{
				SpawnPoint spawnPoint = renderable as SpawnPoint;
				if (spawnPoint != null)
				{
					m_spiritWallPotentials.Add(spawnPoint);
					continue;
				}
				MoveToPoint moveToPoint = renderable as MoveToPoint;
				if (moveToPoint != null)
				{
					m_spiritWallPotentials.Add(moveToPoint);
					continue;
				}
				Unit unit = renderable as Unit;
				if (unit != null)
				{
					m_spiritWallPotentials.Add(unit);
				}
			}
		}

		/// <summary>
		/// Reach is twice EllipseDimensions, (6.3, 5.25), scaled per axis by the unit direction
		/// between the collision centres. Two actors 5 apart horizontally give (6.3, 0), and 39.69
		/// &gt; 25, so they are in range. Two actors 6 apart vertically give (0, 5.25), and 27.56
		/// &lt; 36, so they are not. Unlike the manager's Unit overload, this ignores visibility
		/// and StoneForm.
		/// </summary>
		public bool InWallConnectRange(Actor a1, Actor a2, out Vector2 pos1, out Vector2 pos2)
		{
			pos1 = a1.Position;
			pos2 = a2.Position;
			Unit unit = a1 as Unit;
			if (unit != null)
			{
				pos1 += unit.CollisionOffset;
			}
			unit = (a2 as Unit);
			if (unit != null)
			{
				pos2 += unit.CollisionOffset;
			}
			Vector2 vector = pos2 - pos1;
			Vector2 vector2 = vector;
			vector2.Normalize();
			Vector2 vector3 = SpiritWallManager.EllipseDimensions;
			vector3 *= 2f;
			vector3 *= vector2;
			if (vector3.LengthSquared() > vector.LengthSquared())
			{
				return true;
			}
			return false;
		}

		public override void Update(GameTime aTime)
		{
			if (World.Instance.IsEditor)
			{
				m_spiritWallPotentials.Clear();
				UpdatePotentialsFromLayer(World.Instance.GetLayer("Units"));
				UpdatePotentialsFromLayer(World.Instance.GetLayer("ScriptActors"));
			}
		}

		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{
			if (!World.Instance.IsEditor)
			{
				return;
			}
			// The marker box is resized to the label's on-screen extent converted to world units,
			// so base.Render draws a box that fits the text.
			Size = aCamera.ScreenSizeToWorldSize(FontCache.Instance.GetTextExtents("SpiritWallPreview", "Console"));
			base.Render(aCamera, aDevice);
			World.Instance.RenderStateManager.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
			World.Instance.RenderStateManager.DrawString(FontCache.Instance["Console"], "SpiritWallPreview", aCamera.WorldToScreen(Position + new Vector2(-0.5f * Size.X, 0.5f * Size.Y)), Color.Black, 0f, Vector2.Zero, FontCache.Instance.GetScale("Console"), SpriteEffects.None, 0f);
			if (DisablePreview)
			{
				return;
			}
			Vector2 pos;
			Vector2 pos2;
			Vector2 size = SpiritWallManager.s_ellipsePhysicsSize;
			// j starts at i + 1, so each pair is tested once. An actor in range of several others
			// is drawn again for each such pair.
			for (int i = 0; i < m_spiritWallPotentials.Count; i++)
			{
				Actor actor = m_spiritWallPotentials[i];
				for (int j = i + 1; j < m_spiritWallPotentials.Count; j++)
				{
					Actor a = m_spiritWallPotentials[j];
					if (InWallConnectRange(actor, a, out pos, out pos2))
					{
						Overlay.Instance.DrawEllipse(aCamera, aDevice, pos, size.X, size.Y, 0f, Color.White);
						Overlay.Instance.DrawEllipse(aCamera, aDevice, pos2, size.X, size.Y, 0f, Color.White);
					}
				}
			}
		}
	}
}
