/*
 * Dims units and their consumed skulls by multiplying colors by a fixed RGBA factor over 0.3
 * seconds, and keeps the originals for restoring. m_units and m_unitColorInfos are parallel lists
 * that share one index. RestoreAll fades every unit and skull back and empties both lists at once,
 * so no per-frame pass is needed, while Remove restores a single unit instantly.
 */
using System;
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class UnitColorManager
    {
        /// <summary>
        /// Saved colors for one unit; Add fills m_color and m_skullColor.
        /// </summary>
        public class UnitColorInfo
        {
            public Color m_color;
            public Color m_flagColor;
            public Color m_glowColor;
            public Color m_skullColor;
        }

        private List<UnitColorInfo> m_unitColorInfos = new List<UnitColorInfo>();
        private List<Unit> m_units = new List<Unit>();

        private Vector4 m_colorModulation = new Vector4();

        public UnitColorManager(float r, float g, float b, float a)
        {
            m_colorModulation = new Vector4(r, g, b, a);
        }

        public virtual void RestoreAll()
        {
            if (m_units.Count == 0)
                return;

            for (int i = 0; i < m_units.Count; ++i)
            {
                m_units[i].ChangeColorTo(m_unitColorInfos[i].m_color, 0.3f, true);

                // Every skull of the unit returns to the one stored skull color.
                for (int j = 0; j < m_units[i].ConsumedSkulls.Count; ++j)
                    m_units[i].ConsumedSkulls[j].ChangeColorTo(m_unitColorInfos[i].m_skullColor, 0.3f, true);
            }

            m_unitColorInfos.Clear();
            // The lists are emptied while the fades still run, and Add rejects units in
            // transition, so a unit can be dimmed again only after its fade back ends.
            m_units.Clear();
        }

        public int Count => m_units.Count;

        public bool Contains(Unit u) { return m_units.Contains(u); }

        // Instantly restore a unit that is in the list to its original color, returns if successful
        public bool Remove(Unit u)
        {
            int index = m_units.IndexOf(u);
            if (index >= 0)
            {
                // Instantly restore its color.
                m_units[index].Color = m_unitColorInfos[index].m_color;

                for (int i = 0; i < m_units[index].ConsumedSkulls.Count; ++i)
                    m_units[index].ConsumedSkulls[i].Color = m_unitColorInfos[index].m_skullColor;

                // Remove it from the lists.
                m_units.RemoveAt(index);
                m_unitColorInfos.RemoveAt(index);

                return true;
            }
            else
                return false;
        }

        public virtual void Add(Unit u)
        {
            if (!m_units.Contains(u) && !u.InChangeColorTo())
            {
                m_units.Add(u);
                m_unitColorInfos.Add(new UnitColorInfo());

                int index = m_unitColorInfos.Count - 1;
                m_unitColorInfos[index].m_color = u.Color;

                // Only the first skull's color is recorded and later used for all skulls; with no
                // skulls m_skullColor keeps its default.
                if (u.ConsumedSkulls.Count > 0)
                    m_unitColorInfos[index].m_skullColor = u.ConsumedSkulls[0].Color;

                // With a factor of (0.5, 0.5, 0.5, 1), a unit colored (0.8, 0.4, 1, 1) fades to
                // (0.4, 0.2, 0.5, 1).
                u.ChangeColorTo(new Color(u.Color.ToVector4() * m_colorModulation), 0.3f, true);

                for (int i = 0; i < u.ConsumedSkulls.Count; ++i)
                    u.ConsumedSkulls[i].ChangeColorTo(new Color(u.ConsumedSkulls[i].Color.ToVector4() * m_colorModulation), 0.3f, true);
            }
        }
    }
}
