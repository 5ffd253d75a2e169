using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Shows how to attack once the unit carrying out its order has an enemy in reach; done when
    /// the attack is aimed or made.
    /// </summary>
    public class TT_Attack_New : TBSTutorialTip
    {
        public TT_Attack_New()
        {
            InitActionRequired();
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u == null || !u.IsExecutingOrder || !u.CanAct())
                return false;
            UnitAction attack = u.GetAction(UnitAction.Types.ATTACK);
            return attack != null && attack.IsValid(u) && attack.ValidTargets.Count > 0;
        }

        public override bool HasPerformed()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            return u == null || u.GetMode() == Unit.Modes.TARGET_SELECT || u.GetMode() == Unit.Modes.ACTION;
        }

        public override void Start()
        {
            // The text follows the input device in use when the tip shows.
            Clear();
            if (InputManager.Instance.IsTouchConnected() && !InputManager.Instance.IsGamePadConnected())
            {
                AddText(AllResources.TT_ATTACK_TOUCH);
            }
            else
            {
                AddText(AllResources.TT_ATTACK1);
                AddText(AllResources.TT_ATTACK2);
            }
            base.Start();
        }
    }
}
