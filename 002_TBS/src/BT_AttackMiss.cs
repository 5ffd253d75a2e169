/*
 * Tutorial bubble over the unit the player's selected unit is aiming at, shown while that unit is
 * in target-select mode and has some chance of missing. HasRequirements both checks this and
 * points the bubble at the target.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Bubble over an aimed-at target that the attack may miss.
    /// </summary>
    public class BT_AttackMiss : BubbleTip
    {
        public BT_AttackMiss()
        {
            m_text = AllResources.TT_ATTACKMISS_BUBBLE;
            m_preferredDir = TBS.ScriptCommands.SpeechBubbleActor.TailDir.UP;
            m_bAllowOtherTutorialTipsToTrigger = true;
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u != null && u.GetMode() == Unit.Modes.TARGET_SELECT)
            {
                Unit target = u.GetTarget();
                // A miss percent of 0 means a sure hit, so no bubble is shown.
                if (target != null && u.GetMissPercent(target) > 0)
                {
                    m_targetActor = target;
                    return true;
                }
            }
            return false;
        }
    }
}
