using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA.Util;

namespace AngelXNA.AI
{
    /// <summary>
    /// A route through a navigation space: the node IDs and positions of its waypoints, start
    /// excluded, goal last. Its status runs NONE, then SEARCHING while the Pathfinder works,
    /// FINISHED when a route was found (FAILED when not), FOLLOW while a follow behaviour walks it,
    /// and CAN_SKIP once it is no longer needed: the goal was reached or the path was stopped.
    /// </summary>
    public class Path
    {
        public enum StatusType
        {
            NONE,
            SEARCHING,
            FINISHED,
            FOLLOW,
            CAN_SKIP,
            FAILED,
        }

        protected INavigationSearchSpace m_space;
        protected List<int> m_waypointIndices = new List<int>();
        protected List<Vector2> m_waypointPositions = new List<Vector2>();
        protected StatusType m_status = StatusType.NONE;
        protected Vector2 m_startPos;
        protected Vector2 m_goal;
        protected bool m_bHasGoal;

        public StatusType Status
        {
            get { return m_status; }
            internal set { m_status = value; }
        }

        public List<Vector2> Waypoints
        {
            get { return m_waypointPositions; }
        }

        public void SetMap(INavigationSearchSpace space)
        {
            m_space = space;
        }

        /// <summary>
        /// The exact point to end on; the next route found ends there instead of on the centre of
        /// the goal's node when that node holds the point.
        /// </summary>
        public void SetGoal(Vector2 goal)
        {
            m_goal = goal;
            m_bHasGoal = true;
        }

        public void InitSearch()
        {
            m_waypointIndices.Clear();
            m_waypointPositions.Clear();
            m_status = StatusType.SEARCHING;
        }

        public void Found()
        {
            m_status = StatusType.FINISHED;
        }

        public void Failed()
        {
            m_status = StatusType.FAILED;
        }

        /// <summary>
        /// Marks the path as no longer needed; the waypoints stay readable.
        /// </summary>
        public void Stop()
        {
            m_status = StatusType.CAN_SKIP;
        }

        public void Reset()
        {
            m_waypointIndices.Clear();
            m_waypointPositions.Clear();
            m_bHasGoal = false;
            m_status = StatusType.NONE;
        }

        /// <summary>
        /// Fills the waypoints from a search result, given in order from the node after the start
        /// to the goal.
        /// </summary>
        internal void SetSolution(int startNodeID, List<int> nodeIDs)
        {
            m_waypointIndices.Clear();
            m_waypointPositions.Clear();
            m_startPos = m_space.GetNodePosition(startNodeID);
            for (int i = 0; i < nodeIDs.Count; ++i)
            {
                m_waypointIndices.Add(nodeIDs[i]);
                m_waypointPositions.Add(m_space.GetNodePosition(nodeIDs[i]));
            }
            int last = m_waypointIndices.Count - 1;
            if (m_bHasGoal && last >= 0 && m_space.GetNodeID(m_goal) == m_waypointIndices[last])
            {
                m_waypointPositions[last] = m_goal;
            }
            m_bHasGoal = false;
        }

        /// <summary>
        /// Distance along the path from the start node through every waypoint.
        /// </summary>
        public float Length()
        {
            float length = 0;
            Vector2 prev = m_startPos;
            for (int i = 0; i < m_waypointPositions.Count; ++i)
            {
                length += (m_waypointPositions[i] - prev).Length();
                prev = m_waypointPositions[i];
            }
            return length;
        }

        /// <summary>
        /// Drops every waypoint that lies on a straight, clear line between its neighbours, as
        /// the space sees it with reservations of ignoreReserveFlag's bits ignored. Only a found
        /// path is smoothed.
        /// </summary>
        public virtual void Smooth(UInt16 ignoreReserveFlag)
        {
            if (m_status != StatusType.FINISHED || m_space == null)
            {
                return;
            }
            for (int i = 0; i + 2 < m_waypointIndices.Count; )
            {
                if (m_space.CanSee(m_waypointIndices[i], m_waypointIndices[i + 2], ignoreReserveFlag))
                {
                    m_waypointIndices.RemoveAt(i + 1);
                    m_waypointPositions.RemoveAt(i + 1);
                }
                else
                {
                    ++i;
                }
            }
        }

        public void DebugDisplay()
        {
            Vector2 prev = m_startPos;
            for (int i = 0; i < m_waypointPositions.Count; ++i)
            {
                Overlay.Instance.DrawLine(prev, m_waypointPositions[i], Color.Yellow);
                prev = m_waypointPositions[i];
            }
        }
    }
}
