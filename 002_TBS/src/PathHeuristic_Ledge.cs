/*
 * Finds a tile inside the unit's remaining move that is within range of a target, away from other
 * enemies and on high terrain damage. The constructor matches the near-target variant: it
 * re-reserves a stationary target's nav graph, then records the nearest unreserved start and goal
 * nodes, the reduced range and MoveLeft. GetCost confines the search to MoveLeft of the move
 * start. GetEstimate favours high-damage tiles and penalises tiles near other enemies, outside
 * target range or far from the unit. Here CanFormWall checks opponents rather than allies.
 */
using Microsoft.Xna.Framework;
using AngelXNA.AI;
using AngelXNA.Util;

namespace TBS
{
    public class PathHeuristic_Ledge : PathHeuristic, IAStarHeuristic
    {
        /// <summary>
        /// The squared wall distance is 6.4 squared, about 41, which is wider than the 5.15 used by
        /// the ally checks.
        /// </summary>
        const float WALL_DIST_SQR = 6.4f * 6.4f;

        public Unit m_unit;
        public Unit m_target;
        public int m_goalNodeID;
        public ushort m_goalReserveGroup;
        public Vector2 m_goalPos;

        public Vector2 m_moveOrigin;
        public float m_maxRadiusSqr;
        public float m_moveLeftSqr;

        public PathHeuristic_Ledge(INavigationSearchSpace space, Unit u, Unit target, float maxRange)
        {
            if (!target.IsDead() && target.IsInWall && !target.Boid.IsMoving)
            {
                target.UnreserveNavGraph();
                target.ReserveNavGraph(true);
            }

            m_moveOrigin = u.StartMovePosition;
            m_space = space;
            m_startPos = u.Position + u.CollisionOffset;
            m_startNodeID = m_space.FindNearestUnreservedNode(m_startPos, 0, 0);

            m_unit = u;
            m_target = target;
            m_goalPos = target.Position + target.CollisionOffset;
            m_goalNodeID = m_space.FindNearestUnreservedNode(m_goalPos, 0, 0);
            m_maxRadiusSqr = (maxRange - 1.5f) * (maxRange - 1.5f);
            m_moveLeftSqr = u.MoveLeft * u.MoveLeft;

            m_goalReserveGroup = 0;
            m_space.IsNodeReserved(m_goalNodeID, 0, out m_goalReserveGroup);
        }

     #region IAStarHeuristic Members

        public bool IsGoal(int nodeID, float travelDist)
        {
            Vector2 nodePos = m_space.GetNodePosition(nodeID);

            float distSqr = (nodePos - m_moveOrigin).LengthSquared();
            // A node beyond MoveLeft of the move start counts as a goal at once, before the range,
            // enemy and damage tests run.
            if (distSqr > m_moveLeftSqr)
            {
                return true;
            }

            // Inside the move radius, a goal must be within the reduced range of the target's
            // position, have no other enemy within 6.4, and have terrain damage of at least 38.
            float dist2Sqr = (nodePos - m_target.Position).LengthSquared();
            if (dist2Sqr > m_maxRadiusSqr)
            {
                return false;
            }

            if (CanFormWall(ref nodePos))
            {
                return false;
            }

            int terrainDmg = InfluenceMapManager.Instance.GetTerrainDamageValue(nodeID);
            if (terrainDmg >= 38)
            {
                return true;
            }

          
            return false;
        }
        
        public float GetEstimate(int nodeID)
        {
            int cliffDamage = InfluenceMapManager.Instance.GetTerrainDamageValue(nodeID);
            // Higher damage gives a lower weight: damage 1 or less gives (25 + 0.5) * 2 = 51,
            // damage 25 gives 3, and damage 50 or more gives 2.
            float weight = (1 / ((MathUtil.Clamp(cliffDamage, 1, 50) / 25f)) + .5f) * 2;
          
            Vector2 nodePos = m_space.GetNodePosition(nodeID);
            if (CanFormWall(ref nodePos))
            {
                // Nodes within 6.4 units of any enemy but the target are penalised 5x and skip the range checks
                // below.
                return weight *= 5f;
            }

            
            // The two doublings stack: a tile that is both outside target range and beyond
            // MoveLeft scores 4 times its base, for example 12 at damage 25.
            float distSqr = (m_target.Position - nodePos).LengthSquared();
            if (distSqr > m_maxRadiusSqr)
            {
                weight *= 2f;
            }

            // This distance is measured from the unit's current position, while GetCost and IsGoal
            // measure from StartMovePosition.
            float startDist = (m_unit.Position - nodePos).LengthSquared();
            if (startDist > m_moveLeftSqr)
            {
                weight *= 2f;
            }

            return weight;
        }

        public float GetCost(int nodeID1, int nodeID2)
        {
            ushort reserveGroup = 0;

            if (m_space.IsNodeReserved(nodeID2, IgnoreReserveFlag, out reserveGroup))
            {
                if (m_bStartReserved == false || m_startReserveGroup != reserveGroup)
                {
                    // A reserved node outside the start's own reservation group returns -1 in
                    // place of a cost.
                    return -1.0f;
                }
            }

            Vector2 nodePos = m_space.GetNodePosition(nodeID2);

            float distSqr = (nodePos - m_moveOrigin).LengthSquared();
            // There is no range exception here: every step must stay within MoveLeft of the move
            // start.
            if (distSqr > m_moveLeftSqr)
            {
                return -1.0f;
            }



            return m_space.GetCost(nodeID1, nodeID2);
        }

        /////////////////////////////////////////////////////////////////////////////
        private bool CanFormWall(ref Vector2 pos)
        {
            // Checks every living unit of every opponent except the target; true if any is within 6.4 units.
            for (int i = 0; i < m_unit.GetOwner().Opponents.Count; ++i)
            {
                UnitOwner opponent = m_unit.GetOwner().Opponents[i];
                for (int j = 0; j < opponent.AliveUnits.Count; ++j )
                {
                    Unit unit = opponent.AliveUnits[j];
                    if (unit == m_target)
                    {
                        continue;
                    }

                    float distSqr = (unit.CollisionPosition - pos).LengthSquared();
                    if (distSqr <= WALL_DIST_SQR)
                    {
                        return true;
                    }
                }
                
            }

            return false;
        }

        /////////////////////////////////////////////////////////////////////////////
        #endregion
    }
}
