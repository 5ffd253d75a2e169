/*
 * Dims buildings that are drawn in front of the current unit and overlap it, and restores them
 * when they stop doing so. StartGame fills the list of candidate buildings: those on the "Units"
 * layer that can obscure units. Update then runs against that list on each call, but only during
 * round play, keeping the dimmed subset in m_obscuringBuildings. Leaving round play, running a
 * game script or a unit entering action mode calls RestoreAll, which undoes all dimming at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class ObscuredObjectManager
    {
        /// <summary>
        /// An overlap counts only when its area is strictly greater than this value.
        /// </summary>
        private const float overlapAreaThreshold = 4.0f;

        /// <summary>
        /// Unit checked on the last call; when both it and the incoming unit are null, Update
        /// returns at once.
        /// </summary>
        private Unit m_maybeObscured = null;

        private UnitColorManager m_unitColorMgr = new UnitColorManager(0.4f, 0.4f, 0.4f, 0.4f);
        /// <summary>
        /// Buildings currently dimmed, always a subset of m_allBuildings; the Contains check in
        /// Update keeps each one listed only once.
        /// </summary>
        private List<Building> m_obscuringBuildings = new List<Building>();
        private List<Building> m_allBuildings = new List<Building>(50);
        /// <summary>
        /// Lets Update restore only once when the mode changes away from ROUND_PLAY, instead of on
        /// every call.
        /// </summary>
        private ScreenPlayLevel.Mode m_lastMode;

        public void StartGame()
        {
            if (Map.Instance == null || Map.Instance.CurrentPage == null)
                return;

            TerritoryMap territoryMap = (TerritoryMap)Map.Instance.CurrentPage;

            ReadOnlyCollection<Building> biuldings = territoryMap.AllBuildings;
            for (int ii = 0; ii < biuldings.Count; ii++)
            {
                if (biuldings[ii].CanObscureUnits() == true &&
                    ((Renderable)biuldings[ii]).LayerName == "Units")
                {
                    m_allBuildings.Add(biuldings[ii]);
                }
            }
        }

        /// <summary>
        /// Clears both lists so the next StartGame rebuilds candidates from the new page.
        /// </summary>
        public void EndGame()
        {
            m_obscuringBuildings.Clear();
            m_allBuildings.Clear();
        }

        public virtual void RestoreAll()
        {
            if (m_obscuringBuildings.Count == 0 && m_unitColorMgr.Count == 0)
            {
                return;
            }

            m_unitColorMgr.RestoreAll();

            for (int ii = 0; ii < m_obscuringBuildings.Count; ii++)
            {
                m_obscuringBuildings[ii].ChangeColorTo(m_obscuringBuildings[ii].OriginalColor, 0.3f, true);
            }

            m_obscuringBuildings.Clear();
        }

        /// <summary>
        /// The test unit obscures the selected unit when the selected unit has the higher sort
        /// order and its box overlaps either the test unit's box or its flag's box by more than the
        /// threshold.
        /// </summary>
        public static bool IsObscuredBy(Unit selected, Unit testUnit)
        {
            if (selected != testUnit
                && selected.SortOrder > testUnit.SortOrder)
            {
                BoundingBox2D testBB = testUnit.GetObscuringBB();
                BoundingBox2D flagBB = testUnit.Flag.GetObscuringBB();

                if ((overlapAreaThreshold < (selected.GetObscuringBB().CalculateOverlap(ref testBB)))
                    || (overlapAreaThreshold < (selected.GetObscuringBB().CalculateOverlap(ref flagBB))))
                {
                    return true;
                }
            }

            return false;
        }

        public virtual void Update(Unit currentUnit, Unit exemptUnit)
        {
            if (currentUnit == m_maybeObscured && m_maybeObscured == null)
                return;

            ScreenPlayLevel.Mode temp = ScreenPlayLevel.RoundMode();
            // Later calls in the same non-play mode fall through to the ROUND_PLAY check and
            // return without restoring again.
            if (m_lastMode != temp && temp != ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                RestoreAll();
                m_lastMode = temp;
                return;
            }

            if ((currentUnit != null && currentUnit.GetMode() == Unit.Modes.ACTION)
                || ScreenPlayLevel.IsRunningGameScript == true)
            {
                RestoreAll();
                m_lastMode = temp;
                return;
            }

            if (temp != ScreenPlayLevel.Mode.ROUND_PLAY)
                return;

            m_lastMode = temp;

            m_maybeObscured = currentUnit;
            if (m_maybeObscured == null)
            {
                RestoreAll();
                return;
            }

            int temp2 = -1;
            for (int ii = 0; ii < m_allBuildings.Count; ii++)
            {
                Building building = m_allBuildings[ii];

                BoundingBox2D bb = building.BoundingBox;

                // Only buildings with a lower sort order than the unit can dim, for example when
                // the overlap area is 5.0; an area of exactly 4.0 does not.
                if (m_maybeObscured != null && building.SortOrder < m_maybeObscured.SortOrder)
                {
                    BoundingBox2D testBB = m_maybeObscured.GetObscuringBB();
                    if (overlapAreaThreshold < testBB.CalculateOverlap(ref bb))
                    {
                        if (m_obscuringBuildings.Contains(building) == true)
                            continue;
                        
                        m_obscuringBuildings.Add(building);

                        Color temp3 = building.Color;
                        // Every channel, alpha included, is halved by integer division, so
                        // (200,100,51,255) fades to (100,50,25,127) over 0.3.
                        building.ChangeColorTo(new Color(temp3.R / 2, temp3.G / 2, temp3.B / 2, temp3.A / 2), 0.3f, true);
                        continue;
                    }
                }

                // Reached when a building no longer obscures the unit; if it was dimmed, it fades
                // back to its original color and leaves the list.
                if ((temp2 = m_obscuringBuildings.IndexOf(building)) > -1)
                {
                    m_obscuringBuildings[temp2].ChangeColorTo(m_obscuringBuildings[temp2].OriginalColor, 0.3f, true);
                    m_obscuringBuildings.RemoveAt(temp2);
                }
            }
        }
    }
}
