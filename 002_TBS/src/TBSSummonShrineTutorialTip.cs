/*
 * Base for tutorial tips about the player's summon shrine. A tip is eligible only once the player
 * owns a SummonShrine building. While shown, it lifts the actor named SummonShrine1 onto the
 * TutorialTip layer and has the camera follow it. Stop puts the actor back on the Units layer,
 * stops the base tip, then points the camera at the current selection.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Level;
using AngelXNA.UI;
using TBS;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class TBSSummonShrineTutorialTip : TBSTutorialTip
    {
        private Actor m_bldgActor;

        /// <summary>
        /// Shrine tips spotlight the building themselves, so the base highlighting of the selected
        /// and target actors is turned off.
        /// </summary>
        public TBSSummonShrineTutorialTip() :
            base()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
        }

        /// <summary>
        /// Returns the first SummonShrine among the player's buildings, or null if there is none or
        /// the player is not a UnitOwner_Player.
        /// </summary>
        private SummonShrine GetShrine()
        {
            UnitOwner_Player player = ScreenPlayLevel.GetPlayer() as UnitOwner_Player;

            if (player != null)
            {
                for (int i = 0; i < player.Buildings.Count; i++)
                {
                    if (player.Buildings[i] is SummonShrine)
                    {
                        return player.Buildings[i] as SummonShrine;
                    }
                }
            }

            return null;
        }

        public override bool HasRequirements()
        {
            return GetShrine() != null;
        }

        public override void Start()
        {
            m_bldgActor = Actor.GetNamed("SummonShrine1");

            if (m_bldgActor != null)
            {
                // If this ends up coming after the player already has a shrine, move it to the top layer so it shows up.
                World.Instance.UpdateLayer(m_bldgActor, "TutorialTip");

                World.Instance.Camera.SetFollowActor(m_bldgActor, ScreenPlayLevel.CAM_FOLLOW_OFFSET, true);
            }

            base.Start();
        }

        public override void Stop()
        {
            if (m_bldgActor != null)
            {
                World.Instance.UpdateLayer(m_bldgActor, "Units");
                m_bldgActor = null;
            }

            base.Stop();

            World.Instance.Camera.ClearTargetPosition();
            World.Instance.Camera.SetFollowActor(SelectedActor.Instance.CurrentSelection as Actor, ScreenPlayLevel.CAM_FOLLOW_OFFSET, true);
        }
    }
}
