/*
 * Script command that completes once no unit is selected or the selected unit is not executing an
 * order, and returns true for DisallowCaching.
 */
using AngelXNA;

namespace TBS
{
    public class WaitForNoneSelected_OR_NotExecuting : Command
    {
        #region Overrides

        public override bool DisallowCaching => true;

        public override bool IsComplete()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (selectedUnit == null || !selectedUnit.IsExecutingOrder)
                return true;
            else
                return false;
        }

        #endregion
    }
}
