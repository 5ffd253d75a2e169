/*
 * Tutorial tip for an infantry or cavalry unit about to attack a target that stands in a wall,
 * highlighting both units. Update keeps raising whatever the selected unit currently targets onto
 * the TutorialTip layer. Stop sends the highlighted units and their flags back to the Units layer
 * and then runs the base stop.
 */
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class TT_WallPreventsKnockback : TBSTutorialTip
    {
        public TT_WallPreventsKnockback()
        {
            HighlightSelectedActor = true;
            HighlightTargetActor = true;
            AddText(Properties.AllResources.TT_WALLPREVENTSKNOCKBACK);
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u != null)
                if (u.GetArchetype() is UnitArchetype_Infantry || u.GetArchetype() is UnitArchetype_Cavalry )
                    if (u.GetTargetModeAction() == UnitAction.Types.ATTACK && u.GetTarget() != null && u.GetTarget().IsInWall == true )
                        return true;

            return false;
        }

        public override void Update(GameTime aTime)
        {
            if (HighlightTargetActor)
            {
                Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
                if (u != null)
                    m_trgActor = u.GetRawTarget() as Actor;
                // The layer name check means an actor already on TutorialTip is not moved again
                // each frame, and an actor with no layer is left alone.
                if (m_trgActor != null && m_trgActor.Layer != null && m_trgActor.Layer.Name != "TutorialTip" )
                    World.Instance.UpdateLayer(m_trgActor, "TutorialTip");
            }

            base.Update(aTime);
        }

        public override void Stop()
        {
            if (HighlightSelectedActor && m_selActor != null)
            {
                // Only Unit actors are moved back, and each unit's flag goes with it to the Units
                // layer.
                if (m_selActor is Unit)
                {
                    World.Instance.UpdateLayer(m_selActor, "Units");
                    World.Instance.UpdateLayer(((Unit)m_selActor).Flag, "Units");
                    m_selActor = null;
                }
            }

            if (HighlightTargetActor && m_trgActor != null)
            {
                if (m_trgActor is Unit)
                {
                    World.Instance.UpdateLayer(m_trgActor, "Units");
                    World.Instance.UpdateLayer(((Unit)m_trgActor).Flag, "Units");
                    m_trgActor = null;
                }
            }

            base.Stop();
        }
    }
}
