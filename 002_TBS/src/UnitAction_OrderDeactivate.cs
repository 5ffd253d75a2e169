/*
 * Stops the order the instigating unit is executing and reports itself complete as soon as Enter
 * returns. It takes no target and is offered only while a unit is executing an order.
 */
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Ends the order the unit is carrying out; what it did stands.
    /// </summary>
    public class UnitAction_OrderDeactivate : UnitAction
    {
        private bool m_bDone;

        public UnitAction_OrderDeactivate()
        {
            // The type selects this action, and the name is the HUD hint text shown for it.
            m_type = UnitAction.Types.ORDER_DEACTIVATE;
            m_name = AllResources.HUD_BTNHINT_DEACTIVATE;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.NONE; } }

        public override bool FrameActors { get { return false; } }

        protected override void Enter()
        {
            m_bDone = false;
            // The flag is raised only after OrderExecuteStop has returned.
            Instigator.OrderExecuteStop();
            m_bDone = true;
        }

        protected override void Exit()
        {
            Instigator.ActionStop(ActionType);
        }

        public override bool IsComplete()
        {
            return m_bDone;
        }

        public override bool IsValid(Unit u)
        {
            // A null unit, or one that is not executing an order, cannot take this action.
            return u != null && u.IsExecutingOrder;
        }
    }
}
