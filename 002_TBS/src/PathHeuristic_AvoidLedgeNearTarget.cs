/*
 * Searches for a tile that lies within the unit's remaining move and within range of a target,
 * while avoiding high terrain damage. The constructor re-reserves a stationary target's nav graph,
 * then finds the nearest unreserved start and goal nodes and the goal's reserve group. IsGoal
 * needs low damage, a position within MoveLeft of the move start, and a distance within maxRange
 * minus 1.5 of the target. GetCost allows any node that meets either radius. GetEstimate weighs
 * terrain damage and halves the weight next to a friendly unit.
 */
using Microsoft.Xna.Framework;
using AngelXNA.AI;
using AngelXNA.Util;

namespace TBS
{
    public class PathHeuristic_AvoidLedgeNearTarget : PathHeuristic, IAStarHeuristic
    {
        const float WALL_DIST_SQR = 5.15f * 5.15f;
        public Unit m_unit;
        public Unit m_target;
        public int m_goalNodeID;
        public ushort m_goalReserveGroup;
        public Vector2 m_goalPos;
        public Vector2 m_moveOrigin;
        public float m_maxRadiusSqr;
        public float m_moveLeftSqr;

        public PathHeuristic_AvoidLedgeNearTarget(INavigationSearchSpace space, Unit myUnit, Unit target, float maxRange) : base(space, myUnit.Position + myUnit.CollisionOffset)
        {
            // Releasing and then re-reserving with true happens before the goal node is looked up
            // below, so FindNearestUnreservedNode sees the target's refreshed reservation.
            if (!target.IsDead() && target.IsInWall && !target.Boid.IsMoving)
            {
                target.UnreserveNavGraph();
                target.ReserveNavGraph(true);
            }

            m_moveOrigin = myUnit.StartMovePosition;
            m_space = space;
            m_startPos = myUnit.Position + myUnit.CollisionOffset;
            // The start node is assigned as the nearest unreserved node to the collision-offset
            // start position.
            m_startNodeID = m_space.FindNearestUnreservedNode(m_startPos, 0, 0);

            m_unit = myUnit;
            m_target = target;
            m_goalPos = target.Position + target.CollisionOffset;
            m_goalNodeID = m_space.FindNearestUnreservedNode(m_goalPos, 0, 0);
            // The 1.5 margin keeps goal tiles inside range: maxRange 5 gives a radius of 3.5,
            // stored squared as 12.25.
            m_maxRadiusSqr = (maxRange - 1.5f) * (maxRange - 1.5f);
            m_moveLeftSqr = myUnit.MoveLeft * myUnit.MoveLeft;

            m_goalReserveGroup = 0;
            // Only the reserve group written to the out parameter is kept; the call's return value
            // is discarded.
            m_space.IsNodeReserved(m_goalNodeID, 0, out m_goalReserveGroup);
        }


        #region IAStarHeuristic Members

        public bool IsGoal(int nodeID, float travelDist)
        {
            int terrainDmg = InfluenceMapManager.Instance.GetTerrainDamageValue(nodeID);
            // Terrain damage above 5 rules a node out as a goal whatever its position.
            if (terrainDmg > 5)
            {
                return false;
            }

            // Dest node is close to me and close to the target
            Vector2 nodePos = m_space.GetNodePosition(nodeID);
            Vector2 distMe = nodePos - m_moveOrigin;
            if (distMe.LengthSquared() <= m_moveLeftSqr)
            {
                if ((nodePos - m_goalPos).LengthSquared() <= m_maxRadiusSqr)
                {
                    return true;
                }
            }
            
            return false;
        }

        public float GetCost(int nodeID1, int nodeID2)
        {
            ushort reserveGroup = 0;

            if (m_space.IsNodeReserved(nodeID2, IgnoreReserveFlag, out reserveGroup))
            {
                // A reserved node is usable only when it belongs to the same group that reserved
                // the start node.
                if (m_bStartReserved == false || m_startReserveGroup != reserveGroup)
                {
                    return -1.0f;
                }
            }

            Vector2 nodePos = m_space.GetNodePosition(nodeID2);
            Vector2 distMe = nodePos - m_moveOrigin;
            // A node is reachable if it lies within MoveLeft of the move start or within the
            // reduced range of the target. Only failing both checks yields -1, so the search may
            // leave the move radius near the target.
            if (distMe.LengthSquared() > m_moveLeftSqr)
            {
                if ((nodePos - m_goalPos).LengthSquared() > m_maxRadiusSqr)
                {
                    return -1.0f;
                }
            }
            
            return m_space.GetCost(nodeID1, nodeID2);
        }

        public float GetEstimate(int nodeID)
        {
            int terrainDmg = InfluenceMapManager.Instance.GetTerrainDamageValue(nodeID);
            // Damage 0 gives weight 1, damage 25 gives 2, and damage 50 or more gives 3, before
            // any halving.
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

        #endregion
    }
}
