/*
 * Plays out a shrine's damage turn. It selects and frames the shrine, shows an attack radius, then
 * zaps enemies one at a time for one damage each, with a lightning sprite drawn from the shrine to
 * each victim. A small state machine in Update goes from Enter to Damage once the camera settles,
 * hits the next enemy every half second, and switches to Exit when the list is empty; the action
 * completes half a second later. Enemies come from the shrine's own list, or from the list
 * OverrideEnemies built from packet targets. Exit restores the camera, the selection and the
 * shrine animation, and clears both lists.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
	public class UnitAction_CleansingShrineDmg : UnitActionDamaging
	{
		private enum StateType { Enter, Damage, Exit };
		private const float ENTER_TIME = 0.25f;
		private const float DAMAGE_ENEMY_TIME = 0.5f;
		private const float EXIT_TIME = 0.5f;

		private StateType m_state;
		public CleansingShrine Shrine;
		private RadiusActor m_radiusActor;
		private SpriteActor m_dmgFXActor;
		private float m_timer;
		/// <summary>
		/// Holds the selection from before the shrine was selected; Exit restores it.
		/// </summary>
		private ISelectable m_oldSel;
		/// <summary>
		/// Set by OverrideEnemies and cleared in Exit, so an override lasts for one run only.
		/// </summary>
		private bool m_bOverrideEnemies;
		List<Unit> m_overrideEnemies = new List<Unit>();
		/// <summary>
		/// Refers to the list being consumed, not a copy, so TargetEnemy empties Shrine.Enemies or
		/// m_overrideEnemies itself.
		/// </summary>
		private List<Unit> m_useEnemies;

		public override UnitAction.Targets TargetType { get { return UnitAction.Targets.NONE; } }

		public override bool FrameActors { get { return false; } }
		public override bool CheckForOrders { get { return false; } }

		public UnitAction_CleansingShrineDmg()
			: base()
		{
			m_type = UnitAction.Types.CLEANSINGSHRINE_DAMAGE;
			m_name = "";
			m_desc = "";
			m_riceCost = 0;
			m_actionCost = 0;

			// The radius and lightning actors are built only outside the editor.
			if (!World.Instance.IsEditor)
			{
				m_radiusActor = new RadiusActor(Unit.GetActionRadiusColor(UnitAction.Types.ATTACK), "Units\\radiusedge", "white", 0.0f, 1.0f);
				m_radiusActor.RotateSpeed = -0.7f;
				m_radiusActor.Size = new Vector2(60.0f, 60.0f);
				m_dmgFXActor = new SpriteActor();
				m_dmgFXActor.ContentSlot = 0;
				m_dmgFXActor.LoadASEFile("Anims\\EFX\\lightning.ase", true);
				if (m_dmgFXActor.SpriteObject != null)
				{
					m_dmgFXActor.SpriteObject.BlendEnable = false;
				}
			}
		}

		protected override void Enter()
		{
			// deliberately acting before checking enemies list (we need to instantiate timer etc even for the no target case)

			m_oldSel = SelectedActor.Instance.GetSelection();
			SelectedActor.Instance.SetSelection(Shrine, true, false);

			World.Instance.Camera.ZoomLevel = 0;
			World.Instance.Camera.Frame(Shrine.BoundingBox, 30.0f);

			(Shrine as SpriteActor).AnimSM.GoToState("attack");
			World.Instance.SoundManager.PlayInGameSound("CleansingShrine_Roar", this);

			m_radiusActor.Position = Shrine.Position;
			World.Instance.Add(m_radiusActor, "TargetHighlights");
			World.Instance.Add(m_dmgFXActor, "Flames");
			m_dmgFXActor.Visible = false;

			m_state = StateType.Enter;
			m_timer = 0.0f;

			m_useEnemies = null;
			if (m_bOverrideEnemies)
				m_useEnemies = m_overrideEnemies;
			else
				m_useEnemies = Shrine.Enemies;
		}

		protected override void Update(float dt)
		{
			base.Update(dt);

			m_timer += dt;
			// Leaving Enter also waits for the camera to stop moving, so the first hit lands after
			// framing. In Damage, each further hit comes once more than 0.5 s have passed since
			// the last.
			if ((m_state == StateType.Enter && m_timer > ENTER_TIME && !World.Instance.Camera.IsMoving) ||
				(m_state == StateType.Damage && m_timer > DAMAGE_ENEMY_TIME))
			{
				m_state = StateType.Damage;
				TargetEnemy();
				m_timer = 0.0f;

				// This is checked after TargetEnemy has removed one entry. With three enemies, the
				// third hit moves straight to Exit and starts the 0.5 s exit timer; with none, the
				// first pass goes to Exit without any damage.
				if (m_useEnemies.Count <= 0)
				{
					m_state = StateType.Exit;
				}
			}
		}

		protected override void Exit()
		{
			Shrine.DamageThisTurn = false;

			m_useEnemies = null;

			World.Instance.Remove(m_radiusActor);
			World.Instance.Remove(m_dmgFXActor);
			(Shrine as SpriteActor).AnimSM.GoToState("haunted_idle");

			m_overrideEnemies.Clear();
			m_bOverrideEnemies = false;

			Shrine.Enemies.Clear();
			World.Instance.Camera.ClearTargetPosition();
			World.Instance.Camera.ZoomLevel = m_oldCamZoom;
			World.Instance.Camera.ClearOffset();
			World.Instance.Camera.AddOffset(m_oldCamOffset);

			SelectedActor.Instance.SetSelection(m_oldSel, true, true);
		}

		public override bool IsFailed()
		{
			return false;
		}

		public override bool IsComplete()
		{
			return (m_state == StateType.Exit && m_timer > EXIT_TIME);
		}

		private void PlayFX(Unit u)
		{
			if (m_dmgFXActor == null || u == null)
			{
				return;
			}

			// The bolt is centred midway between the shrine's lightning point and the unit, and
			// rotated by the atan2 angle minus 90 degrees so its length runs along that line. It
			// is sized len/3 wide and len long, so a distance of 30 gives a 10 by 30 sprite.
			Vector2 diff = u.Position - Shrine.GetLightningAttackPos();
			float len = diff.Length();

			m_dmgFXActor.Position = (u.Position + Shrine.GetLightningAttackPos()) / 2.0f;
			// A zero distance skips normalising, which avoids a division by zero and keeps the
			// previous rotation.
			if (len > 0.0f)
			{
				diff /= len;
				m_dmgFXActor.Rotation = MathHelper.ToDegrees((float)System.Math.Atan2(diff.Y, diff.X)) - 90.0f;
			}
			m_dmgFXActor.Visible = true;
			m_dmgFXActor.PlayAnim("Attack1", false);
			m_dmgFXActor.Size = new Vector2(len / 3.0f, len);

			World.Instance.SoundManager.PlayInGameSound("Zap", SoundManager.SoundBankType.ANY);
		}

		public void OverrideEnemies(List<NetPkt_UnitAction.AncillaryTargetState> aoeTargets)
		{
			if (aoeTargets == null)
			{
				return;
			}

			m_bOverrideEnemies = true;
			m_overrideEnemies.Clear();
			for (int i = 0; i < aoeTargets.Count; i++)
			{
				// Designators that do not resolve to a unit are dropped.
				Unit enemy = TBSAsyncPacket.FindAsyncObjByDesignator(aoeTargets[i].Target) as Unit;
				if (enemy != null)
				{
					m_overrideEnemies.Add(enemy);
				}
			}
		}

		private void TargetEnemy()
		{
			if (m_useEnemies.Count > 0)
			{
				// Always takes the head of the list and removes it, even when it is null or
				// already dead, so each pass advances by exactly one.
				Unit targetThisTime = m_useEnemies[0];
				if (targetThisTime != null && !targetThisTime.IsDead())
				{
					targetThisTime.Damage(1, Shrine);
					PlayFX(targetThisTime);

					// Kill stats go to the shrine's owner, with an extra general-kill count when
					// the victim's archetype is a shogun.
					if (targetThisTime.IsDead() && Shrine.GetOwner() != null)
					{
						Shrine.GetOwner().StatManager.Add("Kills");
						if (targetThisTime.GetArchetype() is UnitArchetype_Shogun)
						{
							Shrine.GetOwner().StatManager.Add("GeneralKills");
						}
					}
				}

				m_useEnemies.RemoveAt(0);
			}
		}

		public override TBSNetPacket CreateNetPacket()
		{
			TBSNetPacket pkt = base.CreateNetPacket();

			NetPkt_UnitAction ua = pkt as NetPkt_UnitAction;
			if (ua != null && Shrine != null)
			{
				ua.m_target = new TBSAsyncPacket.NetObjDesignator(Shrine);

				if (ua.m_aoeTargets == null)
				{
					ua.m_aoeTargets = new List<NetPkt_UnitAction.AncillaryTargetState>();
				}
				ua.m_aoeTargets.Clear();
				// The packet names the shrine as its target and carries the cancel-position marker
				// for this action. Each non-null enemy is added as an area target with its
				// designator, position and health stored as a byte.
				ua.m_instigatorCancelMovePos = NetPkt_UnitAction.INVALID_CLEANSINGSHRINE_CANCELPOS;
				for (int i = 0; i < Shrine.Enemies.Count; i++)
				{
					if (Shrine.Enemies[i] != null)
					{
						NetPkt_UnitAction.AncillaryTargetState s = new NetPkt_UnitAction.AncillaryTargetState();
						s.Target = new TBSAsyncPacket.NetObjDesignator(Shrine.Enemies[i]);
						s.Health = (byte)(Shrine.Enemies[i].Health);
						s.Position = Shrine.Enemies[i].Position;
						ua.m_aoeTargets.Add(s);
					}
				}
			}

			return pkt;
		}
	}
}
