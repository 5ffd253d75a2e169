/*
 * Bubble tip with its tail up that explains the attack rating, pointing at the player scroll's
 * offense widget while the scroll is visible and a unit is selected. Its Update moves the bubble
 * every frame before the base update runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using TBS.ScriptCommands;

namespace TBS
{
    public class BT_UnitStatAttack : BubbleTip
    {
        public BT_UnitStatAttack()
        {
            // Text.
            m_text =
                Properties.AllResources.TT_ATTACKRATING;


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
            // A hidden scroll means no tip, whatever the selection.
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
