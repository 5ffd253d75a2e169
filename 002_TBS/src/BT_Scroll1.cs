/*
 * Bubble tip with its tail to the right that points at the player scroll's offense widget whenever
 * the scroll is visible and a unit is selected.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Actors;
using TBS.ScriptCommands;

namespace TBS
{
    public class BT_Scroll1 : BubbleTip
    {
        public BT_Scroll1()
        {
            // Text.
            m_text =
                Properties.AllResources.TT_SCROLL1A +
                Properties.AllResources.TT_SCROLL1B;

            m_preferredDir = SpeechBubbleActor.TailDir.RIGHT;
        }

        public override bool HasRequirements()
        {
            // A hidden scroll rules the tip out before the selection is looked at.
            if (!PlayerScroll.Instance.Visible)
                return false;

            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u != null)
            {
                m_targetActor = PlayerScroll.Instance.OffenseWidget;
                return true;
            }

            return false;
        }
    }
}
