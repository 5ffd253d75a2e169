/*
 * Bubble tip with its tail up that explains the defense rating, pointing at the player scroll's
 * defense widget while the scroll is visible and a unit is selected, and repositioning the bubble
 * every frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using TBS.ScriptCommands;

namespace TBS
{
    public class BT_UnitStatDefend : BubbleTip
    {
        public BT_UnitStatDefend()
        {
            // Text.
            m_text =
                Properties.AllResources.TT_DEFENSERATING;


            // Preferred tail dir.
            m_preferredDir = SpeechBubbleActor.TailDir.UP;
        }

        public override void Update(GameTime aTime)
        {
            if (m_targetActor != null)
                m_speechBubble.Offset = World.Instance.Camera.ScreenSizeToWorldSize(new Vector2(0, -30)) + 0.5f * Vector2.UnitX * m_targetActor.Size.X;

            base.Update(aTime);
        }

        public override bool HasRequirements()
        {
            if (!PlayerScroll.Instance.Visible)
                return false;
            
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u != null)
            {
                // Unlike the attack tip, this one targets DefenseWidget.
                m_targetActor = PlayerScroll.Instance.DefenseWidget;
                return true;
            }

            return false;
        }
    }
}
