using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Bubble over the player's unit when it walks into another unit: units block each other.
    /// </summary>
    public class BT_Collision : BubbleTip
    {
        public BT_Collision()
        {
            m_text = AllResources.TT_ATTACKCOLLISION;
            m_bAllowOtherTutorialTipsToTrigger = true;
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u != null && u.IsExecutingOrder && u.IsInContactWithUnitAndOverlapsAny())
            {
                m_targetActor = u;
                return true;
            }
            return false;
        }
    }
}
