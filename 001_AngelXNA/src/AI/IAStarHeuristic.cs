namespace AngelXNA.AI
{
	public interface IAStarHeuristic
	{
		void InitSearch();

		/// <summary>
		/// The goal test also receives the distance travelled so far, so a goal may depend on path
		/// length.
		/// </summary>
		bool IsGoal(int nodeID, float travelDist);
		int GetStartNodeID();

		float GetEstimate(int nodeID);
		float GetCost(int nodeID1, int nodeID2);

		// for those times when different paths are prob. of equal cost
		bool UseFirstPath();
	}
}
