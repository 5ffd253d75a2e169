using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Shows a selected fox monk that it can purify a skull; done once it has acted.
    /// </summary>
    public class TT_PurifySkull : TBSTutorialTip
    {
        public TT_PurifySkull()
        {
            InitActionRequired();
            AddText(AllResources.TT_FOXMONK_PURIFY);
        }

        public override bool HasRequirements()
        {
            return TT_FoxMonk.SelectedFoxMonkWithAction(UnitAction.Types.PURIFYSKULL) != null;
        }

        public override bool HasPerformed()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            return u == null || u.ActionCount > 0;
        }
    }
}
