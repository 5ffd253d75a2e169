/*
 * Runs an A* search over an IAStarSearchSpace in slices. InitSearch resets state and seeds the
 * open list with the start node. Each later RunSearch call then dequeues at most a given number of
 * nodes, stopping when the goal is found or the open list empties. The space holds a per-node
 * on-open-list flag that this class sets and clears, so most children are checked without scanning
 * the open list. Expanded nodes go to a closed list, and on success the path is rebuilt by
 * following parent IDs through both lists.
 */
using System;
using System.Collections.Generic;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace AngelXNA.AI
{
    // Implements A* and provides resource-limited solving:
    //  each call to RunSearch examines at most a given number of nodes.
    public class AStar
    {
        /// <summary>
        /// Result of the current search. PENDING means another RunSearch call can make progress;
        /// any other value is returned unchanged by later calls until InitSearch runs again.
        /// </summary>
        public enum Status
        {
            INVALID,
            FAILED,
            PENDING,
            SUCCESSFUL
        };

        private IAStarSearchSpace m_space;

        public class HeapCompare : PriorityQueue<NodeData>.IPriorityQueueComparer<NodeData>
        {
            static private HeapCompare s_instance;
            public static HeapCompare Instance
            {
                get
                {
                    if( s_instance == null )
                        s_instance = new HeapCompare();
                        
                    return s_instance;
                }
            }
            /// <summary>
            /// Orders by total alone, with the usual sign reversed: totals 5 and 3 give -1, and
            /// equal totals give 0 whatever the node IDs.
            /// </summary>
            public int Compare(ref NodeData x,ref NodeData y) 
            {
                if (x.total > y.total) return -1;
                if (x.total < y.total) return 1;
                return 0;
            }
        }
        public class HeapEqualityCompare : PriorityQueue<NodeData>.IPriorityQueueEqualityComparer<NodeData>
        {
            static private HeapEqualityCompare s_instance;
            public static HeapEqualityCompare Instance
            {
                get
                {
                    if (s_instance == null)
                        s_instance = new HeapEqualityCompare();

                    return s_instance;
                }
            }

            /// <summary>
            /// Matches on node ID only, so Remove finds an entry even when the caller's copy
            /// carries a different cost or parent.
            /// </summary>
            public bool Equals(ref NodeData x, ref NodeData y)
            {
                return x.nodeID == y.nodeID;
            }
        }

        PriorityQueue<NodeData>			m_openList = new PriorityQueue<NodeData>(1000, HeapCompare.Instance );
        /// <summary>
        /// The closed list reuses the priority queue type, but it is only scanned linearly and
        /// removed from by ID; nothing is dequeued from it.
        /// </summary>
        PriorityQueue<NodeData>			m_closedList = new PriorityQueue<NodeData>(1000, HeapCompare.Instance );
        int								m_startNodeID;

        /// <summary>
        /// Starts as INVALID, the enum's zero value, so RunSearch called before InitSearch returns
        /// INVALID without searching.
        /// </summary>
        Status							m_status;

        public AStar()
        {
        }

        public void InitSearch(IAStarSearchSpace space, int startNode)
        {
            m_startNodeID = startNode;

            m_closedList.Clear();
            m_openList.Clear();

            m_status = Status.PENDING;

            m_space = space;
            m_space.InitSearch();

            // The start node is its own parent with zero cost. Path rebuilding stops on reaching
            // the start ID, so the start never appears in the solution unless it is itself the
            // goal.
            OpenListAddNode(m_startNodeID, m_startNodeID, 0.0f, 0.0f);
        }

        public Status RunSearch(IAStarHeuristic heuristic, int numNodesToSearch, List<int> solutionList)
        {
            // Finished or failed searches return at once, so the solution list is filled only by
            // the call that reaches the goal.
            if (Status.PENDING != m_status)
                return m_status;

            int iterationsThisFrame = 0;

            NodeData? currentOpenNode = null;

            bool useFirstPath = heuristic.UseFirstPath();
            // The closed list is skipped only when first-path mode is on and no path is wanted,
            // because rebuilding a path needs the expanded nodes' parent links.
            bool useClosedList = (!useFirstPath || solutionList != null);

            // The budget counts dequeued nodes, not children examined; a budget of zero or less
            // returns PENDING without doing any work.
            while (Status.PENDING == m_status && iterationsThisFrame < numNodesToSearch)
            {
                // remove min from open list
                if (m_openList.Count <= 0)
                {
                    m_status = Status.FAILED;
                    break;
                }

                ++iterationsThisFrame;

                currentOpenNode = m_openList.Dequeue();
                // Clears the space's flag as soon as the node leaves the queue, so
                // GetNodeOnOpenList stays in step with the open list.
                m_space.SetNodeOnOpenList(currentOpenNode.Value.nodeID, false);

                // The goal test runs when a node is dequeued, not when it is generated, and the
                // goal node is never pushed to the closed list; the rebuild starts from
                // currentOpenNode itself.
                if ( heuristic.IsGoal(currentOpenNode.Value.nodeID, currentOpenNode.Value.total) )
                {
                    m_status = Status.SUCCESSFUL;
                }
                else
                {
                    // For each child
                    {
                        int childID;
                        float goalCost;
                        float heuristicCost;

                        int numChildren = m_space.GetNumNeighbors(currentOpenNode.Value.nodeID);
                        for (int iChild = 0; iChild < numChildren; ++iChild)
                        {
                            childID = m_space.GetNeighbor(currentOpenNode.Value.nodeID, iChild);

                            // Calc child goal
                            goalCost = heuristic.GetCost(currentOpenNode.Value.nodeID, childID);
                            // A negative edge cost marks the move as not allowed, and the child is
                            // ignored for this parent.
                            if (goalCost < 0.0f)		// skip if invalid
                                continue;

                            // Path cost accumulates: a parent cost of 4 plus an edge of 2 gives 6.
                            goalCost += currentOpenNode.Value.cost;

                            // Calc child heuristic
                            heuristicCost = heuristic.GetEstimate(childID);

                            // If child on open list
                            NodeData? openListNode = null;
                            if (m_space.GetNodeOnOpenList(childID))
                            {
                                // In first-path mode, the first route that reached a node is kept,
                                // which avoids the linear scan of the open list.
                                if (useFirstPath)
                                    continue;

                                openListNode = HeapFindNode(m_openList, childID);
                            }

                            // An existing open entry wins ties: it is kept when its total is at
                            // most the new goal plus estimate; otherwise it is replaced below.
                            if (openListNode.HasValue)
                            {
                                // If node on open list, compare goal values, and discard worst
                                if (openListNode.Value.total <= goalCost + heuristicCost)
                                    continue;
                                // else we'll be replacing the node on the list
                            }
                            else
                            {
                                // If child on closed list
                                if (useClosedList)
                                {
                                    // A closed node reached by a cheaper route is taken off the
                                    // closed list and reopened by the add to the open list below.
                                    NodeData? closedListNode = HeapFindNode(m_closedList, childID);
                                    if (closedListNode.HasValue)
                                    {
                                        // If node on closed list, compare goal values, and discard worst
                                        if (closedListNode.Value.total <= goalCost + heuristicCost)
                                            continue;
                                        else
                                            m_closedList.Remove(closedListNode.Value, HeapEqualityCompare.Instance);
                                    }
                                }
                            }

                            // A replaced open entry is removed and re-enqueued so the queue places
                            // it by its new total.
                            if (openListNode.HasValue)
                                OpenListAdjustNode(openListNode, currentOpenNode.Value.nodeID, goalCost, heuristicCost);
                            else
                                OpenListAddNode(childID, currentOpenNode.Value.nodeID, goalCost, heuristicCost);

                        }
                    }

                    // Push current node onto closed list
                    if (useClosedList)
                    {
                        NodeData cn = currentOpenNode.Value;
                        // Closed only after its children are handled; the path rebuild relies on
                        // finding this node's parent link here.
                        m_closedList.Enqueue(ref cn);
                    }
                }
            }

            if (Status.SUCCESSFUL == m_status && currentOpenNode.HasValue && solutionList != null)
            {
                // Each parent is looked up in the closed list first, then the open list. Every
                // lookup is a linear scan, so rebuilding costs about path length times list size.
                NodeData? currentNode = HeapFindNode(m_closedList, currentOpenNode.Value.searchParentNodeID);
                if (!currentNode.HasValue)
                    currentNode = HeapFindNode(m_openList, currentOpenNode.Value.searchParentNodeID);

                solutionList.Add(currentOpenNode.Value.nodeID);
                // The walk stops at the start ID or when a parent is missing from both lists.
                // Example: for S to A to B with B the goal, B and then A are added, and the
                // reverse gives A, B.
                while (currentNode.HasValue && currentNode.Value.nodeID != m_startNodeID)
                {
                    solutionList.Add(currentNode.Value.nodeID);

                    NodeData? lastNode = currentNode;
                    currentNode = HeapFindNode(m_closedList, currentNode.Value.searchParentNodeID);
                    if (!currentNode.HasValue)
                        currentNode = HeapFindNode(m_openList, lastNode.Value.searchParentNodeID);
                }

                // Reversing puts the path in start-to-goal order.
                solutionList.Reverse();
            }

            return m_status;
        }

        private void OpenListAddNode(int nodeID, int parentID, float goal, float heuristic)
        {
            NodeData node = new NodeData(nodeID, parentID, goal, heuristic);
            m_openList.Enqueue(ref node);

            m_space.SetNodeOnOpenList(nodeID, true);
        }

        /// <summary>
        /// Takes the stale entry out by ID and enqueues a fresh one with the new parent and costs,
        /// so the queue places it by its new total.
        /// </summary>
        private void OpenListAdjustNode(NodeData? node, int parentID, float newGoal, float newHeuristic)
        {
            // remove it from the tree and reinsert it
            m_openList.Remove(node.Value, HeapEqualityCompare.Instance);

            int nodeID = node.Value.nodeID;

            NodeData newNode = new NodeData(nodeID, parentID, newGoal, newHeuristic);
            m_openList.Enqueue(ref newNode);

            m_space.SetNodeOnOpenList(nodeID, true);
        }

        private NodeData? HeapFindNode(PriorityQueue<NodeData> heap, int nodeID)
        {
            // Scans the queue's storage by index. NodeData is a struct, so the result is a copy,
            // and changing it does not touch the queue.
            for (int i = 0; i < heap.Count; ++i)
            {
                if (heap[i].nodeID == nodeID)
                    return heap[i];
            }

            return null;
        }
    }
}
