/*
 * Gives a living allied unit the miss-chance effect if it lacks one. It costs 50 rice and one
 * action. Enter attaches the effect, plays the sound and refreshes the unit's miss bubble.
 * IsComplete returns true at once, so Exit then ends the caster's action.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class UnitAction_MissChance : UnitAction
    {
        public const int RICE_COST = 50;

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.ALLIES_ALIVE; } }

        public UnitAction_MissChance()
        {
            m_type = UnitAction.Types.MISSCHANCE;
            m_name = Properties.AllResources.ACTION_MISSCHANCE;
            m_desc = Properties.AllResources.DLG_SPELLINFO_MISSCHANCE;
            m_riceCost = RICE_COST;
            m_actionCost = 1;
        }

        protected override void Enter()
        {
            if (TargetUnit == null)
                return;

            UnitFX.AddEffect(TargetUnit, new UnitFX_MissChance(TargetUnit));

            Instigator.ActionCount += 1;
            World.Instance.SoundManager.PlayInGameSound("Spell_Crow_MissChance", Instigator);
            // Refreshes the bubble right after the effect is added, so the display matches the new
            // state.
            TargetUnit.UpdateMissBubble(null);
        }

        protected override void Exit()
        {
            Instigator.ActionStop(ActionType);
        }

        public override bool IsFailed() { return false; }
        public override bool IsComplete() { return true; }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            Unit u = target as Unit;
            if (u == null || u.IsDead())
                return false;

            // A unit that already has the effect is not a valid target, so the effect never
            // stacks.
            return !UnitFX.HasFX(UnitFX.FXType.MissChance, u);
        }
    }
}
