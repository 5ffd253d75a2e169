/*
 * Draws a pulsing outline around whatever the player's selected unit is targeting. Each frame
 * Update reads that target and moves this actor into the target's layer. PrepareRenderTarget,
 * registered with the world while the actor is in it, renders the target into a half-resolution
 * texture. Render then draws that texture over the whole back buffer through the Outline shader,
 * with a color and throb that change over time. One shared instance and one proxy of it are
 * created on first use.
 */
using System;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Util;

using TBS.ScriptCommands;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
	public class SelectedTargetActor : Actor
	{
		private static SelectedTargetActor s_instance;
		/// <summary>
		/// Proxy that draws the shared outline again from another layer.
		/// </summary>
		private static ActorProxy s_proxy;

		/// <summary>
		/// The one outline of the level, made when first asked for.
		/// </summary>
		public static SelectedTargetActor Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new SelectedTargetActor();
				}
				return s_instance;
			}
		}

		/// <summary>
		/// Draws the outline again in another layer (above the player scroll).
		/// </summary>
		public static ActorProxy Proxy
		{
			get
			{
				if (s_proxy == null)
				{
					s_proxy = new ActorProxy();
					s_proxy.SourceActor = Instance;
				}
				return s_proxy;
			}
		}

		/// <summary>
		/// Actor being outlined; null while there is nothing to outline.
		/// </summary>
		protected Actor m_selectedTarget;
		protected Unit m_curUnit;
		/// <summary>
		/// Half-resolution copy of the target, rebuilt by Init when the back buffer size changes.
		/// </summary>
		protected RenderTarget2D m_renderTarget;
		protected Rectangle m_renderRect;
		
		public override float SortOrder
		{
			get
			{
				if (m_selectedTarget != null)
				{
					// Sorts just after its target in the same layer, so the outline draws over it.
					return (m_selectedTarget.SortOrder + .02f);
				}
				else
				{
					return (base.SortOrder);
				}
			}
		}
		
		//-----------------------------------------------------------
		// SelectedTargetActor()
		//-----------------------------------------------------------
		public SelectedTargetActor()
		{
			// A device reset can change the back buffer size, so Init checks the texture again.
			World.Instance.GraphicsDevice.DeviceReset += new EventHandler<EventArgs>(GraphicsDevice_DeviceReset);
			Init();
		}
		//-----------------------------------------------------------
		// AddedToWorld()
		//-----------------------------------------------------------
		public override void AddedToWorld()
		{
			base.AddedToWorld();
			World.Instance.AddRenderTargetDelegate(PrepareRenderTarget);
		}
		//-----------------------------------------------------------
		// RemovedFromWorld()
		//-----------------------------------------------------------
		public override void RemovedFromWorld()
		{
			base.RemovedFromWorld();
			World.Instance.RemoveRenderTargetDelegate(PrepareRenderTarget);
		}
		
		//-----------------------------------------------------------
		// GraphicsDevice_DeviceReset()
		//-----------------------------------------------------------
		private void GraphicsDevice_DeviceReset(object sender, EventArgs e)
		{
			Init();
		}
		
		//-----------------------------------------------------------
		// Init()
		//-----------------------------------------------------------
		protected void Init()
		{
			// With a scale of 2, a 1280 by 720 back buffer gives a 640 by 360 texture, while
			// m_renderRect stays 1280 by 720 so Render stretches it back to full size.
			int iDownSampleScale = 2;
			
			GraphicsDevice device = World.Instance.GraphicsDevice;
			if ((m_renderTarget == null) ||
				 (m_renderTarget.Width != device.PresentationParameters.BackBufferWidth/iDownSampleScale) ||
				 (m_renderTarget.Height != device.PresentationParameters.BackBufferHeight/iDownSampleScale))
			{
				m_renderTarget = TBSGameManager.CreateRenderTargetScreenRatio(World.Instance.GraphicsDevice, 1, iDownSampleScale);
				m_renderRect = new Rectangle(0, 0, World.Instance.GraphicsDevice.PresentationParameters.BackBufferWidth, World.Instance.GraphicsDevice.PresentationParameters.BackBufferHeight);
			}
		}
		//-----------------------------------------------------------
		// PrepareRenderTarget()
		//-----------------------------------------------------------
		public void PrepareRenderTarget(Camera aCamera, GraphicsDevice aDevice, SpriteBatch aBatch)
		{
			if ((m_selectedTarget == null) || (m_renderTarget == null))
			{
				return;
			}
			
			// make camera unscaled
			aCamera.Resize(m_renderTarget.Width, m_renderTarget.Height);
			
			aDevice.SetRenderTarget(m_renderTarget);
			aDevice.Clear(ClearOptions.Target, Color.Transparent, 1, 0);
			m_selectedTarget.Render(aCamera, aDevice);
			Unit u = m_selectedTarget as Unit;
			// A unit's flag is drawn into the texture as well, but only while the flag is in its
			// death state.
			if (u != null && u.Flag != null && u.Flag.FlagState == UnitFlag.State.Death)
				u.Flag.Render(aCamera, aDevice);
			
			// restore
			aCamera.Resize(aDevice.PresentationParameters.BackBufferWidth, aDevice.PresentationParameters.BackBufferHeight);
		}
		//-----------------------------------------------------------
		// Update()
		//-----------------------------------------------------------
		public override void Update(GameTime aTime)
		{
			base.Update(aTime);
			m_curUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Nothing is outlined when there is no selected unit, the unit is not choosing a
			// target, or the spell selection dialog is open.
			if (m_curUnit == null || m_curUnit.GetTargetModeAction() == UnitAction.Types.NONE || World.Instance.GameManager.GetCurrentDialog() is DialogSpellSelect)
			{
				m_selectedTarget = null;
				return;
			}
			
			Actor rawTarget = m_curUnit.GetRawTarget() as Actor;
			if (rawTarget != m_selectedTarget && rawTarget != null)
			{
				// On a new target the actor moves into the target's layer and marks its sort order
				// dirty, since SortOrder depends on the target.
				World.Instance.UpdateLayer(this, rawTarget.LayerName);
				if (Layer != null)
				{
					Layer.DirtySortOrder();
				}
			}
			m_selectedTarget = rawTarget;
		}
		//-----------------------------------------------------------
		// Render()
		//-----------------------------------------------------------
		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{
			if (m_selectedTarget == null || m_curUnit == null || m_renderTarget == null ||
				Shaders.OutlineColor == null)
			{
				return;
			}
			
			PIXTools.BeginEvent(Color.Red, "SelectedTarget::Render");
			
			// The shader's outline color is saved here and restored after drawing.
			Vector4 baseColor = Shaders.OutlineColor.GetValueVector4();
			
			// Pulse value between 0 and 1, repeating about every 0.42 seconds (2π / 15).
			float fTime = 0.5f+0.5f*(float)Math.Sin(15*World.Instance.GetElapsedSeconds());
			
			int nMissPercent = m_curUnit.GetMissPercent(m_selectedTarget as Unit);
			// An attack with any chance to miss flashes between white and dark orange and marks
			// the target missable.
			if (m_curUnit.GetTargetModeAction() == UnitAction.Types.ATTACK && nMissPercent > 0)
			{
				Shaders.OutlineColor.SetValue(fTime*Color.White.ToVector4() + (1 - fTime)*Color.DarkOrange.ToVector4());
				Shaders.OutlineUnMissable.SetValue(false);
			}
			else
			{
				// Other actions blend white with the base outline color for the unit's action;
				// OutlineUnMissable keeps the true value set at the end of the previous draw.
				Shaders.OutlineColor.SetValue(fTime*Color.White.ToVector4() + (1 - fTime)*Unit.GetBaseTargetOutlineColor(m_curUnit.GetAction()).ToVector4());
			}
			// At zoom 1 scaleCamera is 2, so the throb swings between 0 and 4.
			float scaleCamera = 1.5f * World.Instance.Camera.ZoomLevel + 0.5f;
			Shaders.OutlineThrob.SetValue(1*scaleCamera + scaleCamera*(float)Math.Sin(15*World.Instance.GetElapsedSeconds()));
			
			Texture2D t = m_renderTarget;
			aDevice.Textures[0] = t;
			
			World.Instance.RenderStateManager.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, Shaders.Outline);
			World.Instance.RenderStateManager.Draw(t, m_renderRect, Color.White);
			
			// Shader parameters go back to their resting values: throb 0, the saved color, and
			// unmissable true.
			aDevice.Textures[0] = null;
			Shaders.OutlineThrob.SetValue(0.0f);
			Shaders.OutlineColor.SetValue(baseColor);
			Shaders.OutlineUnMissable.SetValue(true);
			
			PIXTools.EndEvent();
		}
	}
}
