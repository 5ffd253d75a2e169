/*
 * Moves the building that Building.FindHauntableBuilding picks for the player's selected unit into
 * the "TutorialTip" layer while the tip shows, then puts it back. Start saves the building's
 * current draw order before switching layers, and Stop uses that saved value. Stop only restores a
 * layer if Start found a building.
 */
using TBS.ScriptCommands;
using TBS.Properties;

using Microsoft.Xna.Framework;

using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA.Actors;


namespace TBS
{
    public class TBSBuildingTutorialTip : TBSTutorialTip
    {
        int m_bldgLayer;
        Actor m_bldgActor;

        public TBSBuildingTutorialTip()
            : base()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;

        }

        public override void Start()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit)
            {
                m_bldgActor = Building.FindHauntableBuilding(selectedUnit);
                if (null != m_bldgActor)
                {
                    // The draw order is saved before UpdateLayer, because after the call the
                    // actor's layer is "TutorialTip" and the old value would be gone.
                    m_bldgLayer = m_bldgActor.Layer.DrawOrder;
                    World.Instance.UpdateLayer(m_bldgActor, "TutorialTip");
                }
            }

            base.Start();
        }

        public override void Stop()
        {
            if (null != m_bldgActor)
            {
                World.Instance.UpdateLayer(m_bldgActor, m_bldgLayer);
                m_bldgActor = null;
            }

            base.Stop();
        }
    }
}
