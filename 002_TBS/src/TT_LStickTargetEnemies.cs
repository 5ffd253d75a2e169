using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// While a gamepad player aims an action, shows that the left stick moves between the
    /// targets; done when the aiming ends.
    /// </summary>
    public class TT_LStickTargetEnemies : TBSTutorialTip
    {
        public TT_LStickTargetEnemies()
        {
            InitActionRequired();
            AddText(AllResources.TT_STICKTARGET);
        }

        public override bool HasRequirements()
        {
            if (!InputManager.Instance.IsGamePadConnected())
                return false;
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            return u != null && u.GetMode() == Unit.Modes.TARGET_SELECT;
        }

        public override bool HasPerformed()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            return u == null || u.GetMode() != Unit.Modes.TARGET_SELECT;
        }
    }
}
