using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.AI;

namespace TBS
{
    /// <summary>
    /// Path that shortens itself by dropping waypoints it can see past, but only inside the owning
    /// unit's remaining move range.
    /// </summary>
    public class TBSPath : Path
    {
        private Unit m_unit = null;

        public TBSPath(Unit u)
        {
            m_unit = u;
        }

        /// <summary>
        /// With no unit, or while a script runs, the base smoothing is used instead of the
        /// move-range check.
        /// </summary>
        public override void Smooth(UInt16 ignoreReserveFlag)
        {
            if(m_unit == null || ScreenPlayLevel.IsRunningScript)
            {
                base.Smooth(ignoreReserveFlag);
                return;
            }

            // Smoothing only runs on a finished search, so waypoint lists still being built are
            // never changed.
            if(Status != AngelXNA.AI.Path.StatusType.FINISHED)
            {
                return;
            }

            
            // For each pair of waypoints, check if we can just go straight
            // to next one. When we turn, we probably don't need the corner.
            for(int i = 0; i < m_waypointIndices.Count; i++)
            {
                // The index stays at i+1, so each removal pulls the next waypoint into slot j and
                // it is tested next. The last waypoint is never removed.
                for(int j = i+1; j < m_waypointIndices.Count-1; j--, j++)
                {
                    Vector2 cameFromVector = m_waypointPositions[i] - m_unit.StartMovePosition;
                    float dist = cameFromVector.Length();
                    // Stops dropping waypoints once waypoint i is farther from the move start than
                    // MoveLeft, or once j is out of sight.
                    if(dist > m_unit.MoveLeft || m_space.CanSee(m_waypointIndices[i], m_waypointIndices[j], ignoreReserveFlag) == false)
                    {
                        break;
                    }

                    // See if we don't really need waypoint at j
                    m_waypointIndices.RemoveAt(j);
                    m_waypointPositions.RemoveAt(j);
                }
            }
        }
    }
}
