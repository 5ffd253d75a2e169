/*
 * Extends the A* graph with a world position for each node, nearest-node lookup, node reservation
 * by ushort flag and group, and line-of-sight tests between positions or between nodes.
 */
using Microsoft.Xna.Framework;

namespace AngelXNA.AI
{
	public interface INavigationSearchSpace : IAStarSearchSpace
	{
		Vector2 GetNodePosition(int nodeID);
		int GetNodeID(Vector2 pos);

		int FindNearestNode(Vector2 pos);
		int FindNearestUnreservedNode(Vector2 pos, ushort ignoreReserveFlag, ushort ignoreReserveGroup);

		bool IsNodeReserved(int nodeID, ushort ignoreReservedFlag);
		/// <summary>
		/// This overload also passes back a reserve group through an out parameter.
		/// </summary>
		bool IsNodeReserved(int nodeID, ushort ignoreReservedFlag, out ushort reserveGroup);
		void ReserveNode(int nodeID, ushort reserveFlag);
		void UnreserveNode(int nodeID, ushort reserveFlag);

		bool CanSee(Vector2 startPos, Vector2 endPos, ushort ignoreReserveFlag);		
		bool CanSee(int nodeID0, int nodeID1, ushort ignoreReserveFlag);

		void DebugDisplay();
	}
}
