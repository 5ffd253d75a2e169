/*
 * Puts a lightning-shield effect on a living allied unit that does not already have one. It costs
 * 25 rice and one action. The effect is attached and the sound played in Enter. IsComplete returns
 * true at once, so Exit immediately ends the caster's action.
 */
using AngelXNA.Infrastructure;

namespace TBS
{
    public class UnitAction_LightningShield : UnitAction
    {
        public const int RICE_COST = 25;
        private int m_amount;
        public UnitAction_LightningShield(int amount)
        {
            m_amount = amount;
            m_type = UnitAction.Types.LIGHTNING_SHIELD;
            m_name = Properties.AllResources.ACTION_LIGHTNINGSHIELD;
            m_desc = Properties.AllResources.DLG_SPELLINFO_LIGHTNINGSHIELD;
            m_riceCost = RICE_COST;
            m_actionCost = 1;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.ALLIES_ALIVE; } }

        protected override void Enter()
        {
            // With no target unit, Enter does nothing, so no effect is added and no action is
            // counted.
            if (TargetUnit == null)
                return;

            UnitFX.AddEffect(TargetUnit, new UnitFX_LightningShield(TargetUnit));

            Instigator.ActionCount += 1;
            Instigator.PlayAnim("Magic", false);
            World.Instance.SoundManager.PlayInGameSound("Spell_Sal_LighningShield", Instigator);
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
            if( u == null || u.IsDead() )
                return false;
            // Refusing a unit that already has the shield keeps two shield effects from stacking
            // on one unit.
            return !UnitFX.HasFX(UnitFX.FXType.LightningShield, u);
        }
    }
}
