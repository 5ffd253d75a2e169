using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// A named list of renderables drawn together. The World draws layers from the lowest
    /// DrawOrder to the highest; inside a sorted layer renderables draw from the highest
    /// SortOrder to the lowest, and equal values keep the order they were added in. The sorted
    /// order is cached until DirtySortOrder is called.
    /// </summary>
    public class RenderLayer
    {
        /// <summary>
        /// Set by World.UpdateLayerBatchable when every renderable of the layer can share one batch.
        /// </summary>
        public bool m_bCanBatchRender;

        /// <summary>
        /// Debug switch read by the developer overlay.
        /// </summary>
        public static bool s_showProfileStats;

        private List<Renderable> m_renderables = new List<Renderable>();
        private bool m_bSort = true;
        private bool m_bSortDirty = true;

        public RenderLayer(int drawOrder, string name)
        {
            DrawOrder = drawOrder;
            Name = name != null ? name : "";
            Visible = true;
        }

        public string Name { get; set; }

        public int DrawOrder { get; internal set; }

        public bool Visible { get; set; }

        public bool Sort
        {
            get { return m_bSort; }
            set { m_bSort = value; }
        }

        public List<Renderable> Renderables
        {
            get { return m_renderables; }
        }

        /// <summary>
        /// The type renderables are counted under in profiling views.
        /// </summary>
        public static Type GetProfileType(Renderable r)
        {
            return r != null ? r.GetType() : null;
        }

        /// <summary>
        /// The order is kept until something marks it stale: a renderable joining the layer, an
        /// actor moving, or a caller whose SortOrder changed for another reason.
        /// </summary>
        public void DirtySortOrder()
        {
            m_bSortDirty = true;
        }

        internal void SortRenderables()
        {
            if (!m_bSort || !m_bSortDirty)
                return;
            m_bSortDirty = false;

            // Insertion sort is stable and cheap on a list that is already nearly in order.
            for (int i = 1; i < m_renderables.Count; ++i)
            {
                Renderable r = m_renderables[i];
                float key = r.SortOrder;
                int j = i - 1;
                while (j >= 0 && m_renderables[j].SortOrder < key)
                {
                    m_renderables[j + 1] = m_renderables[j];
                    --j;
                }
                m_renderables[j + 1] = r;
            }
        }
    }
}
