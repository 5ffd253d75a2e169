/*
 * Shrine tutorial tip that shows the order-cost text with the orders image.
 */
using AngelXNA;
using TBS.Properties;


namespace TBS
{
    public class TT_BuyOrderCost : TBSSummonShrineTutorialTip
    {
        public TT_BuyOrderCost() :
            base()
        {
            AddText(AllResources.TT_BUYORDERCOST);
            AddImage("UI/orders");
        }
    }
}
