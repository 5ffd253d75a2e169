/*
 * Bubble tip, shown for four seconds with its tail to the left, that points at the selected unit's
 * attack target when that attack cannot miss and the target can counter-attack.
 */
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TBS.ScriptCommands;

namespace TBS
{
    public class BT_TargetEnemyCounterAttack : BubbleTip
    {
        public BT_TargetEnemyCounterAttack()
        {
            m_text = Properties.AllResources.TT_TARGETENEMYCOUNTERATTACK;

            // Preferred tail dir.
            m_preferredDir = SpeechBubbleActor.TailDir.LEFT;
            DisplayDuration = 4f;
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            // Every part must hold: a selected unit, ATTACK as its action, a target, and a miss
            // chance of exactly 0; the null check on the target comes before GetMissPercent uses
            // it.
            if (u != null && u.GetAction() == UnitAction.Types.ATTACK && u.GetTarget() != null && u.GetMissPercent(u.GetTarget()) == 0)
            {
                // A sure hit on a target without counter-attacks still shows nothing.
                if (u.GetTarget().CounterEnabled)
                {
                    m_targetActor = u.GetTarget();
                    return true;
                }
            }

            return false;
        }
    }
}
