/*
 * Bind spell for one action and 80 rice against living enemies. On entry it attaches a bind effect
 * to the target unit, plays a shared heal-style sprite there and moves the caster into its heal
 * state. The action completes when that sprite stops, and Exit removes the sprite.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
	public class UnitAction_Bind : UnitAction
	{
		private static SpriteActor s_fxActor;

		public override UnitAction.Targets TargetType { get { return UnitAction.Targets.ENEMIES_ALIVE; } }
		public override bool NeedsGleam { get { return true; } }

		public UnitAction_Bind()
			: base()
		{
			m_type = UnitAction.Types.BIND;
			m_name = "Bind";
			m_actionCost = 1;
			m_riceCost = 80;

			if (s_fxActor == null)
			{
				s_fxActor = new SpriteActor();
				s_fxActor.ContentSlot = 0;
				s_fxActor.LoadASEFile("Anims/Units/Heal.ase", true);
			}
		}

		protected override void Enter()
		{
			// If neither a unit nor a skull is targeted, nothing is started.
			if (TargetUnit == null && TargetSkull == null)
			{
				return;
			}

			if (TargetUnit != null)
			{
				s_fxActor.Position = TargetUnit.Position;
				UnitFX.AddEffect(TargetUnit, new UnitFX_Bind(TargetUnit));
			}
			// Matches the sprite's playback speed to the caster's animation speed.
			s_fxActor.AnimTimeScale = Instigator.AnimTimeScale;
			s_fxActor.PlayAnim(0, false);
			World.Instance.Add(s_fxActor, "Flames");

			Instigator.ActionCount++;
			Instigator.AnimSM.GoToState("heal");
		}

		protected override void Exit()
		{
			Instigator.ActionStop(ActionType);
			World.Instance.Remove(s_fxActor);
		}

		public override bool IsFailed()
		{
			return false;
		}

		public override bool IsComplete()
		{
			return (!s_fxActor.SpriteObject.IsPlaying);
		}

		public override bool IsTargetValid(Unit instigator, ITargetable target)
		{
			if ((instigator == null) || (target == null))
			{
				return false;
			}
			else
			{
				// Targeting reuses the attack rule, so a bind is allowed wherever an attack on
				// that target would be.
				return target.IsPossibleTarget(UnitAction.Types.ATTACK, instigator);
			}
		}
	}
}
