using Microsoft.Xna.Framework;

namespace AngelXNA.AI
{
    /// <summary>
    /// Shared state of the A* heuristics that search an INavigationSearchSpace. A subclass adds
    /// IsGoal, GetEstimate and GetCost and implements IAStarHeuristic with the members here.
    /// IgnoreReserveFlag holds the reservation bits the searching unit may pass through.
    /// </summary>
    public abstract class PathHeuristic
    {
        protected INavigationSearchSpace m_space;
        protected int m_startNodeID = -1;
        protected Vector2 m_startPos;
        protected bool m_bStartReserved;
        protected ushort m_startReserveGroup;

        public ushort IgnoreReserveFlag { get; set; }

        /// <summary>
        /// For subclasses that set the space, start position and start node themselves.
        /// </summary>
        protected PathHeuristic()
        {
        }

        /// <summary>
        /// The search starts at the free node nearest startPos, one no unit has reserved.
        /// </summary>
        protected PathHeuristic(INavigationSearchSpace space, Vector2 startPos)
        {
            m_space = space;
            m_startPos = startPos;
            m_startNodeID = space.FindNearestUnreservedNode(startPos, 0, 0);
        }

        /// <summary>
        /// Notes whether the unit stands in cells another group reserved (bits outside
        /// IgnoreReserveFlag), and which group, so costs can let it walk out of them.
        /// </summary>
        public void InitSearch()
        {
            m_bStartReserved = false;
            m_startReserveGroup = 0;
            int startCell = m_space.GetNodeID(m_startPos);
            if (startCell >= 0)
            {
                m_bStartReserved = m_space.IsNodeReserved(startCell, IgnoreReserveFlag, out m_startReserveGroup);
            }
        }

        public int GetStartNodeID()
        {
            return m_startNodeID;
        }

        public bool UseFirstPath()
        {
            return false;
        }
    }
}
