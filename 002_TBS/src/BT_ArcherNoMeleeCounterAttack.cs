/*
 * Tip shown for 4.5 seconds with a left tail, raised while the player's archer is choosing an
 * attack target that is not an archer and that UnitAction_Attack.TestCounter says will not
 * counter.
 */
namespace TBS
{
	public class BT_ArcherNoMeleeCounterAttack : BubbleTip
	{
		public BT_ArcherNoMeleeCounterAttack()
		{
			m_text = Properties.AllResources.TT_ARCHERNOMELEECOUNTER;
			m_preferredDir = ScriptCommands.SpeechBubbleActor.TailDir.LEFT;
			DisplayDuration = 4.5f;
		}

		public override bool HasRequirements()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();

			if( selectedUnit != null
				&& selectedUnit.GetArchetype() is UnitArchetype_Archer
				&& selectedUnit.IsExecutingOrder
				&& selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT
			    && selectedUnit.GetAction() == UnitAction.Types.ATTACK
			    && selectedUnit.GetTarget() != null
			    && !( selectedUnit.GetTarget().GetArchetype() is UnitArchetype_Archer )
				&& !UnitAction_Attack.TestCounter( selectedUnit, selectedUnit.GetTarget()) )
			{
				// The bubble is placed on the target, not the archer.
				m_targetActor = selectedUnit.GetTarget();
				return true;
			}
			return false;
		}
	}
}
