/*
 * Tutorial tip with the same trigger as TT_MoveAfterAttack, an out-of-actions unit still in MOVING
 * mode with at least 3 move left, but it highlights the selected actor and keeps the base delay
 * before the next tip. Start moves the unit's move-radius preview onto the TutorialTip layer and
 * Stop restores its saved draw order, with no button press and the screen left enabled.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class TT_MoveAfterAttack2 : TBSTutorialTip
    {
        private int m_moveLayer;
        private Actor m_moveActor;

        public TT_MoveAfterAttack2()
        {
            // The selected unit is highlighted here while its target is not.
            HighlightSelectedActor = true;
            HighlightTargetActor = false;
            AddText(Properties.AllResources.TT_MOVEAFTERATTACK2);
            RequireButtonPress = false;
            DisableScreen = false;
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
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
                // Saved before the layer change, because Stop needs the old draw order to put the
                // preview back.
                m_moveLayer = m_moveActor.Layer.DrawOrder;
                World.Instance.UpdateLayer(m_moveActor, "TutorialTip");
            }
        }

        public override void Stop()
        {
            // A Start that found no selected unit leaves this null, so nothing is moved back.
            if (m_moveActor != null)
            {
                World.Instance.UpdateLayer(m_moveActor, m_moveLayer);
                m_moveActor = null;
            }

            base.Stop();
        }
    }
}
