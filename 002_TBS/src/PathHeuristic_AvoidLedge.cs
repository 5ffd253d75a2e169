/*
 * Steers a unit's A* search toward ground with low terrain damage, or else to the edge of its
 * remaining move. IsGoal accepts a node with terrain damage at most 5, or one lying beyond
 * MoveLeft of the move start. GetCost lets the search run 3 units past that radius. GetEstimate
 * returns a terrain-damage weight that is halved next to another friendly unit.
 */
using Microsoft.Xna.Framework;
using AngelXNA.AI;
using AngelXNA.Util;

namespace TBS
{
    public class PathHeuristic_AvoidLedge : PathHeuristic, IAStarHeuristic
    {
        /// <summary>
        /// Squared radius, about 26.5, within which another friendly unit's collision position
        /// makes a node wall-capable.
        /// </summary>
        const float WALL_DIST_SQR = 5.15f * 5.15f;
        const float MOVE_RADIUS_BOOST = 3.0f;
        public Vector2 m_limitPos;
        float m_limitRadiusStartSqr;
        float m_limitRadiusEndSqr;

        Unit m_unit;

        public PathHeuristic_AvoidLedge(INavigationSearchSpace space, Unit myUnit) : base(space, myUnit.Position + myUnit.CollisionOffset)
        {
            m_unit = myUnit;
            m_space = space;

            // Both radii are centred on where the move began, not on the unit's current position.
            m_limitPos = myUnit.StartMovePosition;
            m_limitRadiusStartSqr = myUnit.MoveLeft * myUnit.MoveLeft;
            // The outer radius allows paths 3 units beyond the goal radius; with MoveLeft 4 the
            // squared values are 16 and 49.
            m_limitRadiusEndSqr = (myUnit.MoveLeft + MOVE_RADIUS_BOOST) * (myUnit.MoveLeft + MOVE_RADIUS_BOOST);
        }


     #region IAStarHeuristic Members

        public bool IsGoal(int nodeID, float travelDist)
        {
            int terrainDmg = InfluenceMapManager.Instance.GetTerrainDamageValue(nodeID);
            if (terrainDmg <= 5)
            {
                return true;
            }

            Vector2 nodePos = m_space.GetNodePosition(nodeID);
            if ((nodePos - m_limitPos).LengthSquared() > m_limitRadiusStartSqr)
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
                // A reserved node is passable only when the start node was reserved by the same
                // group; otherwise -1 is returned in place of a cost.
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
            int terrainDmg = InfluenceMapManager.Instance.GetTerrainDamageValue(nodeID);
            // Damage 0 gives weight 1, damage 25 gives 2, and damage 50 or more gives 3; the
            // halving below turns 2 into 1.
            float weight = (MathUtil.Clamp(terrainDmg, 0, 50) / 25f) + 1;

            Vector2 nodePos = m_space.GetNodePosition(nodeID);
            if (CanFormWall(ref nodePos))
            {
                return weight *= 0.5f;
            }

            return weight;
        }

        /////////////////////////////////////////////////////////////////////////////
        private bool CanFormWall(ref Vector2 pos)
        {
            // Scans the owner's living units, skipping this unit, and stops at the first one that
            // is close enough.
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
