/*
 * Defense blessing on a living ally for one action and 75 rice. It applies a defense bless effect,
 * plays the caster's heal animation and shows the god sprite shared with UnitAction_Heal, which
 * Exit removes again. The action completes when that sprite stops playing.
 */
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.UI;
using TBS.Properties;

namespace TBS
{
	public class UnitAction_DefenseBless : UnitAction
	{
		public const int RICE_COST = 75;

		public override UnitAction.Targets TargetType { get { return UnitAction.Targets.ALLIES_ALIVE; } }

		public UnitAction_DefenseBless()
			: base()
		{
			m_type = Types.BLESS_DEFENSE;
			m_name = AllResources.ACTION_BLESS;
			m_desc = AllResources.DLG_SPELLINFO_DEFBLESS;
			m_riceCost = RICE_COST;
			m_actionCost = 1;
		}

		protected override void Enter()
		{
			// Without a target unit, nothing happens.
			if (TargetUnit == null)
			{
				return;
			}

			UnitFX.AddEffect(TargetUnit, new UnitFX_BlessDefense(TargetUnit));
			Instigator.ActionCount++;
			Instigator.PlayAnim("HEAL", false);
			UnitAction_Heal.s_godActor.PlayAnim("Magic_1_2_3", false);
			// Places the shared god sprite relative to the caster before adding it to the Flames
			// layer.
			UnitAction_Heal.SetGodActorPosition(Instigator);
			World.Instance.Add(UnitAction_Heal.s_godActor, "Flames");
			
			// sfx
			World.Instance.SoundManager.PlayInGameSound("Spell_Fox_DefBless", Instigator);
		}

		protected override void Exit()
		{
			World.Instance.Remove(UnitAction_Heal.s_godActor);
			Instigator.ActionStop(ActionType);
		}

		public override bool IsFailed()
		{
			return false;
		}

		public override bool IsComplete()
		{
			return (!UnitAction_Heal.s_godActor.SpriteObject.IsPlaying);
		}

		public override bool IsTargetValid(Unit instigator, ITargetable target)
		{
			Unit targetUnit = target as Unit;
			if (targetUnit == null || targetUnit.IsDead())
			{
				return false;
			}
			else
			{
				// Units that already carry a bless effect are refused, so blessings do not stack.
				return (!UnitFX.HasFX(UnitFX.FXType.Bless, targetUnit));
			}
		}
	}
}
