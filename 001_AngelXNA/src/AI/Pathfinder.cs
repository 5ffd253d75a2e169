using System;
using System.Collections.Generic;

namespace AngelXNA.AI
{
    /// <summary>
    /// Runs A* searches for paths and for heuristics that only look (like a target survey that
    /// never reaches a goal). A request is searched to its end at once, with at most
    /// MAX_SEARCH_NODES nodes examined; a search that needs more fails. The pending list holds a
    /// request only while it runs.
    /// </summary>
    public class Pathfinder
    {
        private const int MAX_SEARCH_NODES = 4000;

        private static Pathfinder s_instance = new Pathfinder();

        private class Request
        {
            public INavigationSearchSpace m_space;
            public IAStarHeuristic m_heuristic;
            public Path m_path;
        }

        private AStar m_aStar = new AStar();
        private List<Request> m_pending = new List<Request>();
        private List<int> m_solution = new List<int>();

        public static Pathfinder Instance
        {
            get { return s_instance; }
        }

        public void RequestPath(INavigationSearchSpace space, IAStarHeuristic heuristic)
        {
            RequestPath(space, heuristic, null);
        }

        /// <summary>
        /// Searches space with heuristic. A given path is filled with the route and marked found
        /// (then smoothed with the heuristic's IgnoreReserveFlag) or failed.
        /// </summary>
        public void RequestPath(INavigationSearchSpace space, IAStarHeuristic heuristic, Path path)
        {
            if (path != null)
            {
                CancelPath(path);
                path.SetMap(space);
                path.InitSearch();
            }
            if (space == null || heuristic == null)
            {
                if (path != null)
                {
                    path.Failed();
                }
                return;
            }

            Request request = new Request();
            request.m_space = space;
            request.m_heuristic = heuristic;
            request.m_path = path;
            m_pending.Add(request);
            try
            {
                Run(request);
            }
            finally
            {
                m_pending.Remove(request);
            }
        }

        private void Run(Request request)
        {
            request.m_heuristic.InitSearch();
            int startNodeID = request.m_heuristic.GetStartNodeID();
            if (startNodeID < 0)
            {
                if (request.m_path != null)
                {
                    request.m_path.Failed();
                }
                return;
            }

            m_solution.Clear();
            m_aStar.InitSearch(request.m_space, startNodeID);
            AStar.Status status = m_aStar.RunSearch(request.m_heuristic, MAX_SEARCH_NODES, request.m_path != null ? m_solution : null);
            if (request.m_path == null)
            {
                return;
            }

            if (status == AStar.Status.SUCCESSFUL)
            {
                request.m_path.SetSolution(startNodeID, m_solution);
                request.m_path.Found();
                PathHeuristic ph = request.m_heuristic as PathHeuristic;
                request.m_path.Smooth(ph != null ? ph.IgnoreReserveFlag : (ushort)0);
            }
            else
            {
                request.m_path.Failed();
            }
        }

        public bool IsPending(IAStarHeuristic heuristic)
        {
            for (int i = 0; i < m_pending.Count; ++i)
            {
                if (m_pending[i].m_heuristic == heuristic)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops a pending request for path; the path is left as it was.
        /// </summary>
        public void CancelPath(Path path)
        {
            for (int i = m_pending.Count - 1; i >= 0; --i)
            {
                if (m_pending[i].m_path == path)
                {
                    m_pending.RemoveAt(i);
                }
            }
        }

        public void CancelAll()
        {
            m_pending.Clear();
        }
    }
}
