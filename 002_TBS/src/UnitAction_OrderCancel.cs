using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Takes back the order the unit was given, while it has not acted: it walks back to where it started and the order is returned.
    /// </summary>
    public class UnitAction_OrderCancel : UnitAction
    {
        private bool m_bDone;

        public UnitAction_OrderCancel()
        {
            m_type = UnitAction.Types.ORDER_CANCEL;
            m_name = AllResources.HUD_BTNHINT_CANCELORDER;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.NONE; } }

        public override bool FrameActors { get { return false; } }

        protected override void Enter()
        {
            m_bDone = false;
            Instigator.CancelMove();
            Instigator.OrderExecuteStop();
            ScreenPlayLevel.CancelOrders(Instigator);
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
            return u != null && (u.CanCancelMove || u.CanCancelOrder);
        }
    }
}
