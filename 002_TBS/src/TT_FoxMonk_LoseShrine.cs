using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Warns that a fox monk whose team lost its fox shrine no longer has the shrine behind it.
    /// </summary>
    public class TT_FoxMonk_LoseShrine : TBSTutorialTip
    {
        public TT_FoxMonk_LoseShrine()
        {
            HighlightTargetActor = false;
            AddText(AllResources.TT_FOXMONKLOSESHRINE);
        }

        public override bool HasRequirements()
        {
            return TT_FoxMonk.FindPlayerFoxMonk() != null && !TT_FoxMonk.PlayerOwnsFoxShrine();
        }
    }
}
