/*
 * Issues this turn's order to the instigating unit through the level screen and starts the unit
 * executing it. It takes no target and completes as soon as Enter returns.
 */
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Gives the unit the order for this turn: it uses one of the turn's orders and may then move and act.
    /// </summary>
    public class UnitAction_OrderIssue : UnitAction
    {
        private bool m_bDone;

        public UnitAction_OrderIssue()
        {
            m_type = UnitAction.Types.ORDER_ISSUE;
            m_name = AllResources.HUD_BTNHINT_ACTIVATE;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.NONE; } }

        public override bool FrameActors { get { return false; } }

        protected override void Enter()
        {
            m_bDone = false;
            // The check is made again here, not only in IsValid. If it fails at this point, the
            // action still completes with m_bDone set but issues nothing and starts no order.
            if (ScreenPlayLevel.CanBeIssuedOrders(Instigator))
            {
                ScreenPlayLevel.IssueOrders(Instigator);
                Instigator.OrderExecuteStart();
            }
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
            // Refused for a null unit, for a unit already executing an order, and when the level
            // allows it no orders.
            return u != null && !u.IsExecutingOrder && ScreenPlayLevel.CanBeIssuedOrders(u);
        }
    }
}
