using Microsoft.Xna.Framework;

namespace AngelXNA.AI
{
    /// <summary>
    /// Plain A* toward the node nearest a goal position: straight-line estimate, distance cost.
    /// Cells reserved by others are closed, except those of the group the unit starts in and of
    /// the goal's own group.
    /// </summary>
    public class PathHeuristic_ToGoal : PathHeuristic, IAStarHeuristic
    {
        protected int m_goalNodeID;
        protected Vector2 m_goalPos;
        protected ushort m_goalReserveGroup;

        public PathHeuristic_ToGoal(INavigationSearchSpace space, Vector2 startPos, Vector2 goalPos) : base(space, startPos)
        {
            m_goalNodeID = m_space.FindNearestNode(goalPos);
            if (m_goalNodeID >= 0)
            {
                m_goalPos = m_space.GetNodePosition(m_goalNodeID);
                m_space.IsNodeReserved(m_goalNodeID, 0, out m_goalReserveGroup);
            }
        }

        public bool IsGoal(int nodeID, float travelDist)
        {
            return nodeID == m_goalNodeID;
        }

        public float GetEstimate(int nodeID)
        {
            return (m_space.GetNodePosition(nodeID) - m_goalPos).Length();
        }

        public float GetCost(int nodeID1, int nodeID2)
        {
            ushort reserveGroup;
            if (m_space.IsNodeReserved(nodeID2, IgnoreReserveFlag, out reserveGroup))
            {
                bool bOwnGroup = m_bStartReserved && reserveGroup == m_startReserveGroup;
                bool bGoalGroup = m_goalReserveGroup != 0 && reserveGroup == m_goalReserveGroup;
                if (!bOwnGroup && !bGoalGroup)
                {
                    return -1.0f;
                }
            }
            return m_space.GetCost(nodeID1, nodeID2);
        }
    }
}
