/*
 * Builds a coarse A* search space on top of a NavigationGrid and keeps it tied to that grid.
 * UpdateBlocking recursively splits the grid into blocks, records which block owns each cell, then
 * links each block to the blocks around it. Position lookups, nearest-node searches, reservations
 * and line-of-sight calls all go to the grid's cells and are mapped back to blocks through the
 * cell-to-block table. Reservations change only the grid; a block's reserved mark and the block
 * layout stay as they were until the next UpdateBlocking.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA.Util;

namespace AngelXNA.AI
{
    /// <summary>
    /// A coarse search space over a NavigationGrid: the grid is split into square blocks, halving
    /// each block until all its cells are alike (open, reserved or blocked). Every open or
    /// reserved block is one node, placed at the centre of its cells; blocks that share an edge or
    /// a corner are neighbours. UpdateBlocking rebuilds the blocks from the grid's current
    /// reservations, so node IDs change with it.
    /// </summary>
    public class NavigationQuadTree : INavigationSearchSpace
    {
        /// <summary>
        /// The three kinds of cell Split compares; a block becomes a leaf only when every cell in
        /// it has the same state.
        /// </summary>
        private const int STATE_OPEN = 0;
        private const int STATE_RESERVED = 1;
        private const int STATE_BLOCKED = 2;

        /// <summary>
        /// A block of cells starting at m_row, m_column, clipped at the grid edge, so it may be
        /// narrower than its power-of-two size. m_bReserved is set when the block is built and is
        /// not updated afterwards.
        /// </summary>
        private class Leaf
        {
            public int m_row;
            public int m_column;
            public int m_numRows;
            public int m_numColumns;
            public bool m_bReserved;
            public Vector2 m_position;
            public int[] m_neighbors;
        }

        private NavigationGrid m_grid;
        private List<Leaf> m_leaves = new List<Leaf>();
        /// <summary>
        /// Leaf index for each grid cell; blocked cells keep -1 because blocked blocks never become
        /// leaves.
        /// </summary>
        private int[] m_cellToLeaf;
        private bool[] m_onOpenList;
        /// <summary>
        /// The ignore flag of the last rebuild; IsNodeReserved relies on it for its quick answer.
        /// </summary>
        private ushort m_blockingIgnoreFlag;

        public NavigationQuadTree(NavigationGrid grid)
        {
            m_grid = grid;
            // Building with 0 ignores no reservation bits, so any reserved cell counts as
            // reserved.
            UpdateBlocking(0);
        }

        /// <summary>
        /// Rebuilds the blocks; cells reserved by bits outside ignoreReserveFlag count as reserved.
        /// </summary>
        public void UpdateBlocking(ushort ignoreReserveFlag)
        {
            m_blockingIgnoreFlag = ignoreReserveFlag;
            m_leaves.Clear();
            m_cellToLeaf = new int[m_grid.NumRows * m_grid.NumColumns];
            for (int i = 0; i < m_cellToLeaf.Length; ++i)
            {
                m_cellToLeaf[i] = -1;
            }

            // Smallest power of two covering both sides, so halving always gives whole blocks. For
            // a 5-column by 3-row grid, size becomes 8 and Split clips the first block to 3 rows
            // by 5 columns.
            int size = 1;
            while (size < m_grid.NumRows || size < m_grid.NumColumns)
            {
                size *= 2;
            }
            Split(0, 0, size);

            for (int i = 0; i < m_leaves.Count; ++i)
            {
                m_leaves[i].m_neighbors = FindNeighbors(i);
            }
            m_onOpenList = new bool[m_leaves.Count];
        }

        private int GetCellState(int row, int column)
        {
            int id = row * m_grid.NumColumns + column;
            if (m_grid.IsNodeBlocked(id))
            {
                return STATE_BLOCKED;
            }
            return m_grid.IsNodeReserved(id, m_blockingIgnoreFlag) ? STATE_RESERVED : STATE_OPEN;
        }

        private void Split(int row, int column, int size)
        {
            // Clips the block at the grid edge. A quadrant lying wholly past the edge gets a count
            // of 0 or less and adds nothing; in the 5 by 3 example, Split(4, 0, 4) gets 3 - 4 = -1
            // rows.
            int numRows = Math.Min(size, m_grid.NumRows - row);
            int numColumns = Math.Min(size, m_grid.NumColumns - column);
            if (numRows <= 0 || numColumns <= 0)
            {
                return;
            }

            // Every cell is compared with the block's first cell. The inner break leaves only the
            // column loop; the outer loop stops because it tests bUniform.
            int state = GetCellState(row, column);
            bool bUniform = true;
            for (int r = row; r < row + numRows && bUniform; ++r)
            {
                for (int c = column; c < column + numColumns; ++c)
                {
                    if (GetCellState(r, c) != state)
                    {
                        bUniform = false;
                        break;
                    }
                }
            }

            if (!bUniform)
            {
                // A one-cell block is always uniform, so recursion ends before half could reach 0.
                int half = size / 2;
                Split(row, column, half);
                Split(row, column + half, half);
                Split(row + half, column, half);
                Split(row + half, column + half, half);
                return;
            }
            // Blocked blocks produce no leaf, so the search never visits their cells.
            if (state == STATE_BLOCKED)
            {
                return;
            }

            Leaf leaf = new Leaf();
            leaf.m_row = row;
            leaf.m_column = column;
            leaf.m_numRows = numRows;
            leaf.m_numColumns = numColumns;
            leaf.m_bReserved = state == STATE_RESERVED;
            // The midpoint of the first and last cell centres is the centre of the block's cells.
            Vector2 first = m_grid.GetNodePosition(row * m_grid.NumColumns + column);
            Vector2 last = m_grid.GetNodePosition((row + numRows - 1) * m_grid.NumColumns + column + numColumns - 1);
            leaf.m_position = (first + last) * 0.5f;

            // The leaf's ID is its index in m_leaves, and every cell it covers points to that
            // index.
            int leafID = m_leaves.Count;
            m_leaves.Add(leaf);
            for (int r = row; r < row + numRows; ++r)
            {
                for (int c = column; c < column + numColumns; ++c)
                {
                    m_cellToLeaf[r * m_grid.NumColumns + c] = leafID;
                }
            }
        }

        /// <summary>
        /// Scans the ring of cells one step outside the block, corners included, so blocks that
        /// only touch diagonally are linked too. Cells inside the block, off the grid or blocked
        /// are skipped.
        /// </summary>
        private int[] FindNeighbors(int leafID)
        {
            Leaf leaf = m_leaves[leafID];
            List<int> neighbors = new List<int>();
            for (int r = leaf.m_row - 1; r <= leaf.m_row + leaf.m_numRows; ++r)
            {
                for (int c = leaf.m_column - 1; c <= leaf.m_column + leaf.m_numColumns; ++c)
                {
                    bool bInside = r >= leaf.m_row && r < leaf.m_row + leaf.m_numRows && c >= leaf.m_column && c < leaf.m_column + leaf.m_numColumns;
                    if (bInside || r < 0 || c < 0 || r >= m_grid.NumRows || c >= m_grid.NumColumns)
                    {
                        continue;
                    }
                    int other = m_cellToLeaf[r * m_grid.NumColumns + c];
                    // A large neighbour borders many ring cells, so Contains keeps each block ID
                    // once.
                    if (other >= 0 && !neighbors.Contains(other))
                    {
                        neighbors.Add(other);
                    }
                }
            }
            return neighbors.ToArray();
        }

        private int LeafOfCell(int cellID)
        {
            // Passes on the grid's -1, which means no open cell was found, instead of using it as
            // an index.
            return cellID >= 0 ? m_cellToLeaf[cellID] : -1;
        }

        public Vector2 GetNodePosition(int nodeID)
        {
            return m_leaves[nodeID].m_position;
        }

        /// <summary>
        /// The block holding pos, or -1 when pos is on a blocked cell.
        /// </summary>
        public int GetNodeID(Vector2 pos)
        {
            // The grid clamps off-grid positions to an edge cell, so such a position returns that
            // edge cell's block, or -1 if that cell is blocked.
            return LeafOfCell(m_grid.GetNodeID(pos));
        }

        public int FindNearestNode(Vector2 pos)
        {
            return LeafOfCell(m_grid.FindNearestNode(pos));
        }

        public int FindNearestUnreservedNode(Vector2 pos, ushort ignoreReserveFlag, ushort ignoreReserveGroup)
        {
            return LeafOfCell(m_grid.FindNearestUnreservedNode(pos, ignoreReserveFlag, ignoreReserveGroup));
        }

        public bool IsNodeReserved(int nodeID, ushort ignoreReservedFlag)
        {
            ushort group;
            return IsNodeReserved(nodeID, ignoreReservedFlag, out group);
        }

        /// <summary>
        /// True when any cell of the block is reserved by a bit outside ignoreReservedFlag; the
        /// group is that cell's.
        /// </summary>
        public bool IsNodeReserved(int nodeID, ushort ignoreReservedFlag, out ushort reserveGroup)
        {
            reserveGroup = 0;
            Leaf leaf = m_leaves[nodeID];
            // When the flag matches the last rebuild and the block was open then, this returns
            // false without scanning cells. Reservations made since that rebuild are therefore not
            // seen in this case.
            if (ignoreReservedFlag == m_blockingIgnoreFlag && !leaf.m_bReserved)
            {
                return false;
            }
            for (int r = leaf.m_row; r < leaf.m_row + leaf.m_numRows; ++r)
            {
                for (int c = leaf.m_column; c < leaf.m_column + leaf.m_numColumns; ++c)
                {
                    // Each call overwrites reserveGroup, so the value returned comes from the
                    // first reserved cell found.
                    if (m_grid.IsNodeReserved(r * m_grid.NumColumns + c, ignoreReservedFlag, out reserveGroup))
                    {
                        return true;
                    }
                }
            }
            // Cleared because an unreserved cell scanned in the loop may still have left a group
            // number in reserveGroup.
            reserveGroup = 0;
            return false;
        }

        /// <summary>
        /// Reserves every cell the block covers. The block's m_bReserved and the quadtree layout
        /// stay as they were until UpdateBlocking.
        /// </summary>
        public void ReserveNode(int nodeID, ushort reserveFlag)
        {
            Leaf leaf = m_leaves[nodeID];
            for (int r = leaf.m_row; r < leaf.m_row + leaf.m_numRows; ++r)
            {
                for (int c = leaf.m_column; c < leaf.m_column + leaf.m_numColumns; ++c)
                {
                    m_grid.ReserveNode(r * m_grid.NumColumns + c, reserveFlag);
                }
            }
        }

        public void UnreserveNode(int nodeID, ushort reserveFlag)
        {
            Leaf leaf = m_leaves[nodeID];
            for (int r = leaf.m_row; r < leaf.m_row + leaf.m_numRows; ++r)
            {
                for (int c = leaf.m_column; c < leaf.m_column + leaf.m_numColumns; ++c)
                {
                    m_grid.UnreserveNode(r * m_grid.NumColumns + c, reserveFlag);
                }
            }
        }

        /// <summary>
        /// Line of sight is tested on the grid's cells, not on blocks, so it is as fine as the
        /// grid.
        /// </summary>
        public bool CanSee(Vector2 startPos, Vector2 endPos, ushort ignoreReserveFlag)
        {
            return m_grid.CanSee(startPos, endPos, ignoreReserveFlag);
        }

        public bool CanSee(int nodeID0, int nodeID1, ushort ignoreReserveFlag)
        {
            return m_grid.CanSee(GetNodePosition(nodeID0), GetNodePosition(nodeID1), ignoreReserveFlag);
        }

        #region IAStarSearchSpace

        /// <summary>
        /// The flags are sized to the leaf count at the last rebuild, so a search must not run
        /// across an UpdateBlocking call.
        /// </summary>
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
            return m_leaves[nodeID].m_neighbors.Length;
        }

        public int GetNeighbor(int nodeID, int neighborIndex)
        {
            return m_leaves[nodeID].m_neighbors[neighborIndex];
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
        /// Outlines every block, reserved ones in blue.
        /// </summary>
        public void DebugDisplay()
        {
            float halfW = m_grid.CellWidth * 0.5f;
            float halfH = m_grid.CellHeight * 0.5f;
            for (int i = 0; i < m_leaves.Count; ++i)
            {
                Leaf leaf = m_leaves[i];
                // Centre of the first cell minus half a cell, up to centre of the last cell plus
                // half a cell, gives the block's outer edges.
                Vector2 min = m_grid.GetNodePosition(leaf.m_row * m_grid.NumColumns + leaf.m_column) - new Vector2(halfW, halfH);
                Vector2 max = m_grid.GetNodePosition((leaf.m_row + leaf.m_numRows - 1) * m_grid.NumColumns + leaf.m_column + leaf.m_numColumns - 1) + new Vector2(halfW, halfH);
                Color c = leaf.m_bReserved ? Color.Blue : Color.Green;
                Overlay.Instance.DrawLine(min, new Vector2(max.X, min.Y), c);
                Overlay.Instance.DrawLine(new Vector2(max.X, min.Y), max, c);
                Overlay.Instance.DrawLine(max, new Vector2(min.X, max.Y), c);
                Overlay.Instance.DrawLine(new Vector2(min.X, max.Y), min, c);
            }
        }
    }
}
