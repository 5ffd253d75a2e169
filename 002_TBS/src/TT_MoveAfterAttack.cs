/*
 * Tutorial tip for a unit that has used all its actions this round but is still in MOVING mode
 * with at least 3 move left. Start raises that unit's move-radius preview actor onto the
 * TutorialTip layer, saving its old draw order, and Stop puts it back. No actor is highlighted,
 * the screen stays usable, no button press is needed, and the next tip follows with no delay.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class TT_MoveAfterAttack : TBSTutorialTip
    {
        private int m_moveLayer;
        private Actor m_moveActor;

        public TT_MoveAfterAttack()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            NextTipDelay = 0f;
            AddText(Properties.AllResources.TT_MOVEAFTERATTACK);
            RequireButtonPress = false;
            DisableScreen = false;
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            // Uses >= on the action count, so a count above ActionsPerRound also qualifies;
            // exactly 3.0 move left is enough.
            if (u != null && u.ActionCount >= u.ActionsPerRound && u.GetMode() == Unit.Modes.MOVING && u.MoveLeft >= 3.0f)
                return true;

            return false;
        }

        public override void Start()
        {
            base.Start();

            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u != null)
            {
                m_moveActor = u.MoveRadiusPreviewActor;
                // The draw order is saved before the move so that Stop can put the actor back on
                // its old layer.
                m_moveLayer = m_moveActor.Layer.DrawOrder;
                World.Instance.UpdateLayer(m_moveActor, "TutorialTip");
            }
        }

        public override void Stop()
        {
            // Null when Start found no selected unit, in which case Stop only runs the base stop.
            if (m_moveActor != null)
            {
                World.Instance.UpdateLayer(m_moveActor, m_moveLayer);
                m_moveActor = null;
            }

            base.Stop();
        }
    }
}
