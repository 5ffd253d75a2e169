using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Shows how to walk the unit whose order has begun with the left stick; done once the unit
    /// has moved.
    /// </summary>
    public class TT_LStickMove : TBSTutorialTip
    {
        public TT_LStickMove()
        {
            InitActionRequired();
            AddText(AllResources.TT_LSTICKMOVE1);
            AddText(AllResources.TT_LSTICKMOVE2);
        }

        public override bool HasRequirements()
        {
            return IsWaitingToMove();
        }

        public override bool HasPerformed()
        {
            return HasMoved();
        }

        /// <summary>
        /// The player's selected unit carries out its order and has not walked yet.
        /// </summary>
        public static bool IsWaitingToMove()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            return u != null && u.IsExecutingOrder && !u.HasMovedIntentionally;
        }

        public static bool HasMoved()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            return u == null || u.HasMovedIntentionally;
        }
    }
}
