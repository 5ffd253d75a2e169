using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Bubble over the unit given the turn's first order: each order uses one of the turn's
    /// order flames.
    /// </summary>
    public class BT_OrdersHUDTip : BubbleTip
    {
        public BT_OrdersHUDTip()
        {
            m_text = AllResources.TT_ORDERSREMAINING;
            m_bAllowOtherTutorialTipsToTrigger = true;
        }

        public override bool HasRequirements()
        {
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (player != null && u != null && u.IsExecutingOrder &&
                ScreenPlayLevel.GetOrdersRemaining() < player.OrdersPerTurn)
            {
                m_targetActor = u;
                return true;
            }
            return false;
        }
    }
}
