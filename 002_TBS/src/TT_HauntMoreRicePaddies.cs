/*
 * Tutorial tip that, while shown, lifts every rice paddy whose OwningTeam is TeamColor.Max onto
 * the TutorialTip layer. When the tip stops, it returns those paddies to the RicePaddies layer.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.UI;
using TBS.Properties;
using System.Collections.Generic;

namespace TBS
{
    public class TT_HauntMoreRicePaddies : TBSTutorialTip
    {
        /// <summary>
        /// Holds the paddies that Start moved, so Stop restores exactly those actors.
        /// </summary>
        private List<Actor> m_paddies = new List<Actor>();

        public TT_HauntMoreRicePaddies()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            AddText(AllResources.TT_HAUNTMORERICEPADDIES);
        }

        public override void Start()
        {
            // Cleared first so that a repeated Start does not keep paddies from an earlier run.
            m_paddies.Clear();
            TerritoryMap page = Map.Instance.CurrentPage as TerritoryMap;

            // If the current page is not a TerritoryMap, no paddy is moved, but the tip still
            // starts.
            if (page != null)
            {
                for (int i = 0; i < page.AllBuildings.Count; i++)
                {
                    if (page.AllBuildings[i] is RicePaddy && page.AllBuildings[i].OwningTeam == UnitArchetype.TeamColor.Max)
                    {
                        m_paddies.Add(page.AllBuildings[i]);
                        World.Instance.UpdateLayer(page.AllBuildings[i], "TutorialTip");
                    }
                }
            }

            base.Start();
        }

        public override void Stop()
        {
            for (int i = 0; i < m_paddies.Count; i++)
            {
                World.Instance.UpdateLayer(m_paddies[i], "RicePaddies");
            }
            m_paddies.Clear();

            base.Stop();
        }
    }
}
