using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// A fox monk brings a fallen ally back, as long as its skull was not eaten: the ally stands
    /// up with at least 3 health (Unit.Resurrect) and its skull is gone. Uses one action.
    /// </summary>
    public class UnitAction_Resurrect : UnitAction
    {
        const float RESURRECT_TIME = 0.5f;

        private float m_timer;

        public UnitAction_Resurrect()
        {
            m_type = UnitAction.Types.RESURRECT;
            m_name = AllResources.ACTION_RESURRECT;
            m_actionCost = 1;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.ALLIES_DEAD; } }

        protected override void Enter()
        {
            m_timer = 0.0f;
            Unit ally = TargetUnit;
            if (ally == null)
                return;
            Skull.Destroy(ally);
            ally.Resurrect();
            ally.GetOwner().ResurrectUnit(ally);
            Instigator.ActionCount += 1;
            Instigator.PlayAnim("HEAL", false);
        }

        protected override void Update(float dt)
        {
            m_timer += dt;
        }

        protected override void Exit()
        {
            Instigator.ActionStop(ActionType);
        }

        public override bool IsFailed()
        {
            return TargetUnit == null;
        }

        public override bool IsComplete()
        {
            return m_timer >= RESURRECT_TIME;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            Unit ally = target as Unit;
            return ally != null && ally.IsDead() && !ally.SkullConsumed && ally.GetOwner() == instigator.GetOwner();
        }
    }
}
