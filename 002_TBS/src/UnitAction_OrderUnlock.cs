using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Party games: a player who ended his last turn in time gets his full number of orders back; the order row shows them again.
    /// </summary>
    public class UnitAction_OrderUnlock : UnitAction
    {
        private bool m_bDone;

        public UnitAction_OrderUnlock()
        {
            m_type = UnitAction.Types.ORDER_UNLOCK;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.NONE; } }

        public override bool FrameActors { get { return false; } }

        protected override void Enter()
        {
            m_bDone = false;
            if (Instigator != null && Instigator.GetOwner() != null)
                OrdersHUD.Instance.MaxOrders = Instigator.GetOwner().OrdersPerTurn;
            m_bDone = true;
        }

        protected override void Exit()
        {
        }

        public override bool IsComplete()
        {
            return m_bDone;
        }

        private static UnitAction_OrderUnlock s_instance = new UnitAction_OrderUnlock();
        public static UnitAction_OrderUnlock Instance
        {
            get { return s_instance; }
        }

        public override bool AutoSendNetPacket { get { return false; } }
    }
}
