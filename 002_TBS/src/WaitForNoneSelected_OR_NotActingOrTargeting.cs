/*
 * Script command that completes once no unit is selected or the selected unit is in neither ACTION
 * nor TARGET_SELECT mode, and returns true for DisallowCaching.
 */
using AngelXNA;

namespace TBS
{
    public class WaitForNoneSelected_OR_NotActingOrTargeting : Command
    {
        #region Overrides

        public override bool DisallowCaching => true;

        public override bool IsComplete()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            // Any mode other than these two, such as MOVING, counts as done.
            if (selectedUnit == null || (selectedUnit.GetMode() != Unit.Modes.ACTION && selectedUnit.GetMode() != Unit.Modes.TARGET_SELECT))
                return true;
            else
                return false;
        }

        #endregion
    }
}
