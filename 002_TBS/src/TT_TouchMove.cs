using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Shows how to walk the unit whose order has begun by dragging it; done once it has moved.
    /// </summary>
    public class TT_TouchMove : TBSTutorialTip
    {
        public TT_TouchMove()
        {
            InitActionRequired();
            AddText(AllResources.TT_TOUCHMOVE);
        }

        public override bool HasRequirements()
        {
            return TT_LStickMove.IsWaitingToMove();
        }

        public override bool HasPerformed()
        {
            return TT_LStickMove.HasMoved();
        }
    }
}
