using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Util;

namespace AngelXNA.AI
{
    /// <summary>
    /// A rectangular grid of navigation nodes over a map page, one node per cell, numbered row by
    /// row from the bottom-left cell: nodeID = row * NumColumns + column. A cell is blocked when
    /// the page reports a path collision in it or, where the page has a collision image, when the
    /// archetype cannot move through the colour under its centre. Blocked cells are nobody's
    /// neighbour. Units reserve cells with one bit per team; every reservation made by
    /// ReserveNodes gets its own group number so a search can tell whose cells it meets.
    /// </summary>
    public class NavigationGrid : INavigationSearchSpace
    {
        private const int NUM_RESERVE_FLAGS = 16;

        protected int m_numColumns;
        protected int m_numRows;
        protected float m_cellWidth;
        protected float m_cellHeight;
        protected Vector2 m_origin;
        protected Vector2 m_minCorner;

        protected bool[] m_blocked;
        protected bool[] m_onOpenList;
        protected int[][] m_neighbors;

        protected ushort[] m_reserveFlags;
        protected ushort[] m_reserveGroups;
        protected byte[] m_reserveCounts;
        protected ushort m_nextReserveGroup = 1;

        /// <summary>
        /// The grid is centred on origin and spans numColumns by numRows cells of cellSize.
        /// </summary>
        public NavigationGrid(Map.Page map, ActorArchetype archetype, int numColumns, int numRows, Vector2 cellSize, Vector2 origin)
        {
            m_numColumns = Math.Max(1, numColumns);
            m_numRows = Math.Max(1, numRows);
            m_cellWidth = cellSize.X;
            m_cellHeight = cellSize.Y;
            m_origin = origin;
            m_minCorner = origin - new Vector2(GridWidth, GridHeight) * 0.5f;

            int numNodes = m_numColumns * m_numRows;
            m_blocked = new bool[numNodes];
            m_onOpenList = new bool[numNodes];
            m_reserveFlags = new ushort[numNodes];
            m_reserveGroups = new ushort[numNodes];
            m_reserveCounts = new byte[numNodes * NUM_RESERVE_FLAGS];

            Vector2 halfCell = new Vector2(m_cellWidth, m_cellHeight) * 0.5f;
            for (int i = 0; i < numNodes; ++i)
            {
                if (map == null)
                {
                    continue;
                }
                Vector2 pos = GetNodePosition(i);
                bool bBlocked = map.TestPathCollision(new BoundingBox2D(pos - halfCell, pos + halfCell));
                if (!bBlocked && archetype != null && map.ImageWidth > 0)
                {
                    bBlocked = !archetype.CanMoveThroughCollisionColor(map.GetColorData(pos - map.Position));
                }
                m_blocked[i] = bBlocked;
            }

            BuildNeighbors();
        }

        public int NumColumns
        {
            get { return m_numColumns; }
        }

        public int NumRows
        {
            get { return m_numRows; }
        }

        public float CellWidth
        {
            get { return m_cellWidth; }
        }

        public float CellHeight
        {
            get { return m_cellHeight; }
        }

        public float GridWidth
        {
            get { return m_numColumns * m_cellWidth; }
        }

        public float GridHeight
        {
            get { return m_numRows * m_cellHeight; }
        }

        /// <summary>
        /// Eight-way links between open cells; a diagonal link needs both cells beside it open,
        /// so paths never cut a blocked corner.
        /// </summary>
        protected void BuildNeighbors()
        {
            m_neighbors = new int[m_blocked.Length][];
            List<int> list = new List<int>(8);
            for (int id = 0; id < m_blocked.Length; ++id)
            {
                list.Clear();
                if (!m_blocked[id])
                {
                    int row, col;
                    GetGridCoordinates(id, out row, out col);
                    for (int dr = -1; dr <= 1; ++dr)
                    {
                        for (int dc = -1; dc <= 1; ++dc)
                        {
                            if ((dr == 0 && dc == 0) || !IsOpen(row + dr, col + dc))
                            {
                                continue;
                            }
                            if (dr != 0 && dc != 0 && (!IsOpen(row + dr, col) || !IsOpen(row, col + dc)))
                            {
                                continue;
                            }
                            list.Add((row + dr) * m_numColumns + col + dc);
                        }
                    }
                }
                m_neighbors[id] = list.ToArray();
            }
        }

        private bool IsOpen(int row, int col)
        {
            return row >= 0 && row < m_numRows && col >= 0 && col < m_numColumns && !m_blocked[row * m_numColumns + col];
        }

        public void GetGridCoordinates(int nodeID, out int row, out int column)
        {
            row = nodeID / m_numColumns;
            column = nodeID % m_numColumns;
        }

        public Vector2 GetNodePosition(int nodeID)
        {
            int row, col;
            GetGridCoordinates(nodeID, out row, out col);
            return m_minCorner + new Vector2((col + 0.5f) * m_cellWidth, (row + 0.5f) * m_cellHeight);
        }

        private int GetColumn(float x)
        {
            return MathHelper.Clamp((int)Math.Floor((x - m_minCorner.X) / m_cellWidth), 0, m_numColumns - 1);
        }

        private int GetRow(float y)
        {
            return MathHelper.Clamp((int)Math.Floor((y - m_minCorner.Y) / m_cellHeight), 0, m_numRows - 1);
        }

        /// <summary>
        /// The cell holding pos; positions off the grid give the nearest edge cell.
        /// </summary>
        public int GetNodeID(Vector2 pos)
        {
            return GetRow(pos.Y) * m_numColumns + GetColumn(pos.X);
        }

        public bool IsNodeBlocked(int nodeID)
        {
            return m_blocked[nodeID];
        }

        /// <summary>
        /// True when any cell within width cells of the node, in a square, is blocked or off the
        /// grid.
        /// </summary>
        public bool IsNodeBlockedWidth(int nodeID, int width)
        {
            int row, col;
            GetGridCoordinates(nodeID, out row, out col);
            for (int r = row - width; r <= row + width; ++r)
            {
                for (int c = col - width; c <= col + width; ++c)
                {
                    if (!IsOpen(r, c))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The open cell nearest pos, searched in growing rings around pos's cell; -1 when every
        /// cell is blocked.
        /// </summary>
        public int FindNearestNode(Vector2 pos)
        {
            return FindNearest(pos, 0xFFFF, 0, false);
        }

        /// <summary>
        /// The nearest open cell that holds no reservation other than those of ignoreReserveFlag's
        /// bits or of group ignoreReserveGroup (when that is not 0).
        /// </summary>
        public int FindNearestUnreservedNode(Vector2 pos, ushort ignoreReserveFlag, ushort ignoreReserveGroup)
        {
            return FindNearest(pos, ignoreReserveFlag, ignoreReserveGroup, true);
        }

        private int FindNearest(Vector2 pos, ushort ignoreReserveFlag, ushort ignoreReserveGroup, bool bTestReserved)
        {
            int row = GetRow(pos.Y);
            int col = GetColumn(pos.X);
            int maxRadius = Math.Max(m_numRows, m_numColumns);
            for (int radius = 0; radius <= maxRadius; ++radius)
            {
                int best = -1;
                float bestDistSqr = float.MaxValue;
                for (int r = row - radius; r <= row + radius; ++r)
                {
                    for (int c = col - radius; c <= col + radius; ++c)
                    {
                        // Only the ring at this radius; the inside was searched already.
                        if (Math.Abs(r - row) != radius && Math.Abs(c - col) != radius)
                        {
                            continue;
                        }
                        if (!IsOpen(r, c))
                        {
                            continue;
                        }
                        int id = r * m_numColumns + c;
                        if (bTestReserved && IsReservedFor(id, ignoreReserveFlag, ignoreReserveGroup))
                        {
                            continue;
                        }
                        float distSqr = (GetNodePosition(id) - pos).LengthSquared();
                        if (distSqr < bestDistSqr)
                        {
                            bestDistSqr = distSqr;
                            best = id;
                        }
                    }
                }
                if (best >= 0)
                {
                    return best;
                }
            }
            return -1;
        }

        private bool IsReservedFor(int nodeID, ushort ignoreReserveFlag, ushort ignoreReserveGroup)
        {
            if ((m_reserveFlags[nodeID] & ~ignoreReserveFlag) == 0)
            {
                return false;
            }
            return ignoreReserveGroup == 0 || m_reserveGroups[nodeID] != ignoreReserveGroup;
        }

        public bool IsNodeReserved(int nodeID, ushort ignoreReservedFlag)
        {
            return (m_reserveFlags[nodeID] & ~ignoreReservedFlag) != 0;
        }

        public bool IsNodeReserved(int nodeID, ushort ignoreReservedFlag, out ushort reserveGroup)
        {
            reserveGroup = m_reserveGroups[nodeID];
            return (m_reserveFlags[nodeID] & ~ignoreReservedFlag) != 0;
        }

        /// <summary>
        /// Adds one reservation for each bit of reserveFlag; a bit stays set until every
        /// reservation of it is released.
        /// </summary>
        public void ReserveNode(int nodeID, ushort reserveFlag)
        {
            for (int bit = 0; bit < NUM_RESERVE_FLAGS; ++bit)
            {
                if ((reserveFlag & (1 << bit)) != 0)
                {
                    int index = nodeID * NUM_RESERVE_FLAGS + bit;
                    if (m_reserveCounts[index] < byte.MaxValue)
                    {
                        ++m_reserveCounts[index];
                    }
                    m_reserveFlags[nodeID] |= (ushort)(1 << bit);
                }
            }
        }

        public void UnreserveNode(int nodeID, ushort reserveFlag)
        {
            for (int bit = 0; bit < NUM_RESERVE_FLAGS; ++bit)
            {
                if ((reserveFlag & (1 << bit)) != 0)
                {
                    int index = nodeID * NUM_RESERVE_FLAGS + bit;
                    if (m_reserveCounts[index] > 0)
                    {
                        --m_reserveCounts[index];
                    }
                    if (m_reserveCounts[index] == 0)
                    {
                        m_reserveFlags[nodeID] &= (ushort)~(1 << bit);
                    }
                }
            }
            if (m_reserveFlags[nodeID] == 0)
            {
                m_reserveGroups[nodeID] = 0;
            }
        }

        /// <summary>
        /// Reserves every cell whose centre lies in the width by height box around pos and hands
        /// back the new reservation's group number (never 0).
        /// </summary>
        public void ReserveNodes(Vector2 pos, float width, float height, ushort reserveFlag, out ushort reserveGroup)
        {
            reserveGroup = m_nextReserveGroup;
            m_nextReserveGroup = (ushort)(m_nextReserveGroup == ushort.MaxValue ? 1 : m_nextReserveGroup + 1);

            int rowMin, rowMax, colMin, colMax;
            GetBoxCells(pos, width, height, out rowMin, out rowMax, out colMin, out colMax);
            for (int r = rowMin; r <= rowMax; ++r)
            {
                for (int c = colMin; c <= colMax; ++c)
                {
                    int id = r * m_numColumns + c;
                    ReserveNode(id, reserveFlag);
                    m_reserveGroups[id] = reserveGroup;
                }
            }
        }

        public void UnreserveNodes(Vector2 pos, float width, float height, ushort reserveFlag)
        {
            int rowMin, rowMax, colMin, colMax;
            GetBoxCells(pos, width, height, out rowMin, out rowMax, out colMin, out colMax);
            for (int r = rowMin; r <= rowMax; ++r)
            {
                for (int c = colMin; c <= colMax; ++c)
                {
                    UnreserveNode(r * m_numColumns + c, reserveFlag);
                }
            }
        }

        private void GetBoxCells(Vector2 pos, float width, float height, out int rowMin, out int rowMax, out int colMin, out int colMax)
        {
            Vector2 min = pos - new Vector2(width, height) * 0.5f - m_minCorner;
            Vector2 max = pos + new Vector2(width, height) * 0.5f - m_minCorner;
            colMin = Math.Max(0, (int)Math.Ceiling(min.X / m_cellWidth - 0.5f));
            colMax = Math.Min(m_numColumns - 1, (int)Math.Floor(max.X / m_cellWidth - 0.5f));
            rowMin = Math.Max(0, (int)Math.Ceiling(min.Y / m_cellHeight - 0.5f));
            rowMax = Math.Min(m_numRows - 1, (int)Math.Floor(max.Y / m_cellHeight - 0.5f));
        }

        /// <summary>
        /// True when the straight line between the points crosses no blocked cell and no cell
        /// reserved by a bit outside ignoreReserveFlag.
        /// </summary>
        public bool CanSee(Vector2 startPos, Vector2 endPos, ushort ignoreReserveFlag)
        {
            Vector2 d = endPos - startPos;
            float step = Math.Min(m_cellWidth, m_cellHeight) * 0.25f;
            int numSteps = Math.Max(1, (int)Math.Ceiling(d.Length() / step));
            int lastID = -1;
            for (int i = 0; i <= numSteps; ++i)
            {
                int id = GetNodeID(startPos + d * ((float)i / numSteps));
                if (id == lastID)
                {
                    continue;
                }
                lastID = id;
                if (m_blocked[id] || IsNodeReserved(id, ignoreReserveFlag))
                {
                    return false;
                }
            }
            return true;
        }

        public bool CanSee(int nodeID0, int nodeID1, ushort ignoreReserveFlag)
        {
            return CanSee(GetNodePosition(nodeID0), GetNodePosition(nodeID1), ignoreReserveFlag);
        }

        #region IAStarSearchSpace

        public void InitSearch()
        {
            Array.Clear(m_onOpenList, 0, m_onOpenList.Length);
        }

        public float GetCost(int nodeID1, int nodeID2)
        {
            return (GetNodePosition(nodeID1) - GetNodePosition(nodeID2)).Length();
        }

        public int GetNumNeighbors(int nodeID)
        {
            return m_neighbors[nodeID].Length;
        }

        public int GetNeighbor(int nodeID, int neighborIndex)
        {
            return m_neighbors[nodeID][neighborIndex];
        }

        public bool GetNodeOnOpenList(int nodeId)
        {
            return m_onOpenList[nodeId];
        }

        public void SetNodeOnOpenList(int nodeId, bool bOpen)
        {
            m_onOpenList[nodeId] = bOpen;
        }

        #endregion

        /// <summary>
        /// Shades blocked cells red and reserved cells blue.
        /// </summary>
        public void DebugDisplay()
        {
            Vector2 halfCell = new Vector2(m_cellWidth, m_cellHeight) * 0.5f;
            for (int i = 0; i < m_blocked.Length; ++i)
            {
                if (m_blocked[i] || m_reserveFlags[i] != 0)
                {
                    Vector2 pos = GetNodePosition(i);
                    Color c = m_blocked[i] ? new Color(128, 0, 0, 96) : new Color(0, 0, 128, 96);
                    Overlay.Instance.DrawBox2D(pos - halfCell, pos + halfCell, c);
                }
            }
        }
    }
}
