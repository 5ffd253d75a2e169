/*
 * Declares an A* search graph over integer node IDs: pairwise costs, indexed neighbors and
 * open-list flags.
 */
namespace AngelXNA.AI
{
	public interface IAStarSearchSpace
	{
		void InitSearch();

		float GetCost(int nodeID1, int nodeID2);

		int GetNumNeighbors(int nodeID);
		int GetNeighbor(int nodeID, int neighborIndex);

		bool GetNodeOnOpenList(int nodeId);
		void SetNodeOnOpenList(int nodeId, bool bOpen);
	}
}
