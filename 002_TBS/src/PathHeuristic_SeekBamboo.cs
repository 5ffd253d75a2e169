/*
 * Guides a unit, within its remaining move, to a tile with high terrain defense and low terrain
 * damage. GetCost keeps the search within MoveLeft plus 3 of the move start and off nodes reserved
 * by other groups. IsGoal needs damage of at most 5, a position within MoveLeft, and a defense
 * value of at least 30. GetEstimate returns a weight that drops as terrain defense rises.
 */
using Microsoft.Xna.Framework;
using AngelXNA.AI;
using AngelXNA.Util;

namespace TBS
{
    public class PathHeuristic_SeekBamboo : PathHeuristic, IAStarHeuristic
    {
        const float WALL_DIST_SQR = 5.15f * 5.15f;
        const float MOVE_RADIUS_BOOST = 3.0f;
        public Vector2 m_limitPos;
        float m_limitRadiusStartSqr;
        float m_limitRadiusEndSqr;

        Unit m_unit;
        int m_startTerDmgVal;

        public PathHeuristic_SeekBamboo(INavigationSearchSpace space, Unit myUnit) : base(space, myUnit.Position + myUnit.CollisionOffset)
        {
            m_unit = myUnit;
            m_space = space;
            
            m_limitPos = myUnit.StartMovePosition;
            m_limitRadiusStartSqr = myUnit.MoveLeft * myUnit.MoveLeft;
            // With MoveLeft 4, the squared outer limit is (4 + 3)² = 49 against 16 for the goal
            // radius.
            m_limitRadiusEndSqr = (myUnit.MoveLeft + MOVE_RADIUS_BOOST) * (myUnit.MoveLeft + MOVE_RADIUS_BOOST);

            // Stores the terrain damage at m_startNodeID, which is read only after the base
            // constructor has run.
            m_startTerDmgVal = InfluenceMapManager.Instance.GetTerrainDamageValue(m_startNodeID);

        }


     #region IAStarHeuristic Members

        public bool IsGoal(int nodeID, float travelDist)
        {
            int terrainDmg = InfluenceMapManager.Instance.GetTerrainDamageValue(nodeID);
            if (terrainDmg > 5)
            {
                return false;
            }

            Vector2 pos = m_space.GetNodePosition(nodeID);
            // The goal radius is MoveLeft, tighter than the MoveLeft plus 3 that GetCost allows,
            // so the search may cross nodes that cannot end the move.
            if ((pos - m_limitPos).LengthSquared() > m_limitRadiusStartSqr)
            {
                return false;
            }

            
            int terrainDef = InfluenceMapManager.Instance.GetTerrainDefenseValue(nodeID);
            if (terrainDef >= 30) // ok dest is near bamboo
            {             
                return true;
            }

            return false;
        }

        public float GetCost(int nodeID1, int nodeID2)
        {
            ushort reserveGroup = 0;

            if (m_space.IsNodeReserved(nodeID2, IgnoreReserveFlag, out reserveGroup))
            {
                // A reserved node is passable only when it shares the group that reserved the
                // start node; otherwise -1 is returned.
                if (m_bStartReserved == false || m_startReserveGroup != reserveGroup)
                {
                    return -1.0f;
                }
            }

            Vector2 nodePos = m_space.GetNodePosition(nodeID2);
            if ((nodePos - m_limitPos).LengthSquared() > m_limitRadiusEndSqr)
            {
                return -1.0f;
            }

            return m_space.GetCost(nodeID1, nodeID2);
            
        }

        public float GetEstimate(int nodeID)
        {
            int bamboo = InfluenceMapManager.Instance.GetTerrainDefenseValue(nodeID);
            Vector2  nodePos = m_space.GetNodePosition(nodeID);

            float weight = 2f;
            if (bamboo > 0)
            {
                // Defense of 100 or more gives 1, 50 gives 0.5 and 10 gives 0.1. Zero or negative
                // defense leaves the weight at 2, so any positive defense lowers the estimate.
                weight *= (MathUtil.Clamp(bamboo, 0, 100) * .005f); 
            }        

            return weight;
        }

        /////////////////////////////////////////////////////////////////////////////
        private bool CanFormWall(ref Vector2 pos)
        {
            int maxOrders = ScreenPlayLevel.GetOrdersRemaining();
            // Returns true at the first other living ally within 5.15 units of the position.
            for (int i = 0; i < m_unit.GetOwner().AliveUnits.Count; ++i)
            {
                Unit unit = m_unit.GetOwner().AliveUnits[i];
                if (unit == m_unit)
                {
                    continue;
                }

                float distSqr = (unit.CollisionPosition - pos).LengthSquared();
                if (distSqr <= WALL_DIST_SQR)
                {
                    return true;
                }
            }

            return false;
        }

        /////////////////////////////////////////////////////////////////////////////
        #endregion
    }
}
