/*
 * Tutorial tip that adds no text of its own and applies when the selected unit has the FoxMonk
 * archetype and exactly two skulls.
 */
using AngelXNA;

namespace TBS
{
    public class TT_FoxMonk_Bind : TBSTutorialTip
    {
        public TT_FoxMonk_Bind()
        {
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            // One skull or three skulls do not qualify.
            if (selectedUnit != null && selectedUnit.GetArchetype() is UnitArchetype_FoxMonk && selectedUnit.NumSkulls == 2)
                return true;

            return false;
        }
    }
}
