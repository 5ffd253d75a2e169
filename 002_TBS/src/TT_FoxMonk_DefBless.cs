using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Shows a selected fox monk that it can bless an ally's defense; done once it has acted.
    /// </summary>
    public class TT_FoxMonk_DefBless : TBSTutorialTip
    {
        public TT_FoxMonk_DefBless()
        {
            InitActionRequired();
            AddText(AllResources.TT_FOXMONK_DEFBLESS1);
            AddText(AllResources.TT_FOXMONK_DEFBLESS2);
        }

        public override bool HasRequirements()
        {
            return TT_FoxMonk.SelectedFoxMonkWithAction(UnitAction.Types.BLESS_DEFENSE) != null;
        }

        public override bool HasPerformed()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            return u == null || u.ActionCount > 0;
        }
    }
}
