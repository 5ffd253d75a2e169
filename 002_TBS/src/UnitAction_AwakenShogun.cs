/*
 * Awakens a unit as shogun. A local human player's unit first gets a confirmation dialog, which
 * Update polls; any other unit runs Awaken at once. Awaken starts order execution, shows a shared
 * lightning sprite stretched up to the top of the view, plays a sound, logs the action in async
 * games and sends the net packet itself, because automatic sending is off. Exit issues orders,
 * removes the lightning and activates the shogun only if no dialog was used or the dialog was
 * confirmed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Level;

namespace TBS
{
	public class UnitAction_AwakenShogun : UnitAction
	{
		/// <summary>
		/// Created once, by the first constructor, and shared by every instance.
		/// </summary>
		public static SpriteActor s_fxActor;
		/// <summary>
		/// Enter resets it to false every time, so it skips confirmation for one awakening only;
		/// while it is set, IsValid also accepts the unit.
		/// </summary>
		public static bool DisableConfirmation; // allows the player confirm dialog to be skipped

		public override bool ConsumeMovement	{ get { return false; } }
		public override bool AutoSendNetPacket	{ get { return false; } }
		public override bool CheckForOrders		{ get { return false; } }
		
		private DialogAwakenShogun m_confirmDlg;

		public UnitAction_AwakenShogun() : base()
		{
			m_type = Types.AWAKEN_SHOGUN;
			m_name = TBS.Properties.AllResources.ACTION_AWAKEN;

			if (s_fxActor == null)
			{
				s_fxActor = new SpriteActor();
				s_fxActor.ContentSlot = 0;
				s_fxActor.LoadASEFile("Anims\\EFX\\lightning.ase", true);
				if (s_fxActor.SpriteObject != null)
				{
					s_fxActor.SpriteObject.BlendEnable = false;
				}
			}
		}

		protected override void Enter()
		{
			if (Instigator.IsRemote)
			{
				Awaken();
			}
			else
			{
				bool owner_is_player = (Instigator.GetOwner() is UnitOwner_Player);
				if (owner_is_player && !Instigator.GetOwner().IsRemote && !DisableConfirmation)
				{
					m_confirmDlg = DialogAwakenShogun.Create(Instigator.GetOwner());
					World.Instance.GameManager.AddDialog(m_confirmDlg);
				}
				else
				{
					Awaken();
				}
			}

			DisableConfirmation = false;
		}

		private void Awaken()
		{
			Instigator.OrderExecuteStart();
			StartLightning(Instigator);
			World.Instance.SoundManager.PlayInGameSound("2D_Shogun_Awaken", this);

			if (ScreenPlayLevel.IsAsyncGame)
			{
				AsyncTurnLog.Instance.StartAction(this);
			}

			SendNetPacket();
		}

		public static void StartLightning(Unit instigator)
		{
			s_fxActor.PlayAnim(0, false);
			s_fxActor.Position = instigator.Position;
			
			// (extend from the instigator up to the top of the visible region)
			Vector2 page_size = Map.Instance.CurrentPage.Size;
			Vector2 page_pos = Map.Instance.CurrentPage.Position;
			System.Nullable<BoundingBox2D> box = World.Instance.Camera.GetExtents();
			// visible extent can exceed page extent when zooming out beyond default camera (happens w/ some small maps)
			if (box != null)
			{
				page_pos = box.Value.Centroid();
				page_size = box.Value.Max - box.Value.Min;
			}
			// This is the distance from the unit up to the view's top edge: centre Y plus half the
			// height, minus the unit's Y. For example, a view centred at Y 0 with height 60 and a
			// unit at Y -10 gives 0 + 30 + 10 = 40, and the sprite height becomes 40 / 15 ≈ 2.67
			// with width 1.
			float vspan = page_pos.Y + page_size.Y * 0.5f - instigator.Position.Y;

			s_fxActor.Size = new Vector2(1.0f, vspan / 15.0f);

            World.Instance.Add(s_fxActor, "Flames");
		}

		public static void StopLightning()
		{
			World.Instance.Remove(s_fxActor);
		}

		protected override void Update(float dt)
		{
			// Check for dialog
			if (m_confirmDlg != null && m_confirmDlg.Confirmed)
			{
				// Awakening starts on the first Update after confirmation. Clearing the field
				// stops it from running again, and Exit then treats the action as confirmed.
				Awaken();
				m_confirmDlg = null;
			}
		}

		protected override void Exit()
		{
			Instigator.ActionStop(m_type);
			if (m_confirmDlg == null || m_confirmDlg.Confirmed)
			{
				ScreenPlayLevel.IssueOrders(Instigator);
				World.Instance.SoundManager.PlayInGameSound("2D_IssueOrder", Instigator);

				StopLightning();
				Instigator.ActivateShogun(Unit.AwakenPurpose.NORMAL);
			}
		}

		public override bool IsComplete()
		{
			// Check for dialog
			bool result = (m_confirmDlg != null && !m_confirmDlg.IsDone());

			return !result && !s_fxActor.SpriteObject.IsPlaying;
		}

		public override bool IsValid(Unit u)
		{
			return DisableConfirmation || ScreenPlayLevel.CanBeIssuedOrders(u);
		}
	}
}
