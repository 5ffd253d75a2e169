using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Points out the fox shrine while the player does not hold one; done once he does.
    /// </summary>
    public class TT_HauntFoxShrine : TBSTutorialTip
    {
        public TT_HauntFoxShrine()
        {
            InitActionRequired();
            AddText(AllResources.TT_HAUNTFOXSHRINE);
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            return u != null && u.IsExecutingOrder && !TT_FoxMonk.PlayerOwnsFoxShrine();
        }

        public override bool HasPerformed()
        {
            return TT_FoxMonk.PlayerOwnsFoxShrine();
        }
    }
}
