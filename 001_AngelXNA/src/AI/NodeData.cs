namespace AngelXNA.AI
{
    /// <summary>
    /// One A* search entry: a node, the node it was reached from, the cost so far and cost plus
    /// estimate.
    /// </summary>
    public struct NodeData
    {
        public int nodeID;
        public int searchParentNodeID;
        public float cost;
        public float total;

        public NodeData(int nodeID, int parentID, float cost, float heuristic)
        {
            this.nodeID = nodeID;
            this.searchParentNodeID = parentID;
            this.cost = cost;
            this.total = cost + heuristic;
        }
    }
}
