/*
 * Tutorial tip about found items. It qualifies when the current TerritoryMap page holds any
 * discovered item. While shown, it lifts the first such item onto the TutorialTip layer and
 * returns it to Units on Stop.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.UI;
using TBS.Properties;

namespace TBS
{
    public class TT_ItemDiscovered : TBSTutorialTip
    {
        private Actor m_itemActor;

        public static bool ItemDiscovered 
        {
            get;
            set;
        }

        public TT_ItemDiscovered()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            AddText(AllResources.TT_ITEMDISCOVERED);
            AddImage("UI\\scroll_attack");
        }

        public override bool HasRequirements()
        {
            UnitItem item = FindDiscoveredItem();

            return item != null;
        }

        /// <summary>
        /// Scans AllItems in order, skips null entries, and returns the first item with
        /// IsDiscovered set. Returns null if the page is not a TerritoryMap or no item qualifies.
        /// </summary>
        private UnitItem FindDiscoveredItem()
        {
            TerritoryMap page = Map.Instance.CurrentPage as TerritoryMap;

            if (page == null)
            {
                return null;
            }

            for (int i = 0; i < page.AllItems.Count; i++)
            {
                if (page.AllItems[i] != null && page.AllItems[i].IsDiscovered)
                {
                    return page.AllItems[i];
                }
            }

            return null;
        }

        public override void Start()
        {
            // The item is searched again here, so the one shown can differ from the one
            // HasRequirements found if discovery changed in between.
            m_itemActor = FindDiscoveredItem();

            if (m_itemActor != null)
            {
                World.Instance.UpdateLayer(m_itemActor, "TutorialTip");
            }

            base.Start();
        }

        public override void Stop()
        {
            if (m_itemActor != null)
            {
                World.Instance.UpdateLayer(m_itemActor, "Units");
                m_itemActor = null;
            }

            base.Stop();
        }
    }
}
