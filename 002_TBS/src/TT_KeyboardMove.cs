using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Shows how to walk the unit whose order has begun with the keyboard; done once it has moved.
    /// </summary>
    public class TT_KeyboardMove : TBSTutorialTip
    {
        public TT_KeyboardMove()
        {
            InitActionRequired();
            AddText(AllResources.TT_KEYBOARDMOVE);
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
