/*
 * Runs A* to one fixed goal node while favouring paths that stay inside a limit circle.
 * GetEstimate is the distance to the goal scaled by 1.0001 inside the radius, 2 within 5 units
 * beyond it, and 5 further out. It is further scaled by terrain damage when the goal lies beyond
 * that band. GetCost scales each step's length the same way and checks reservations only inside
 * the inner radius.
 */
using Microsoft.Xna.Framework;
using AngelXNA.AI;
using AngelXNA.Util;

namespace TBS
{
    public class PathHeuristic_ToGoalMoveRadius : PathHeuristic, IAStarHeuristic
    {
        const float OUTSIDE_RADIUS_WEIGHT1 = 2f;
        const float OUTSIDE_RADIUS_WEIGHT2 = 5f;

        public int m_goalNodeID;
        public ushort m_goalReserveGroup;
        public Vector2 m_goalPos;

        public Vector2 m_limitPos;
        float m_limitRadiusSqr1;
        float m_limitRadiusSqr2;

        private bool m_bTestTerrainDamage;
        public PathHeuristic_ToGoalMoveRadius(INavigationSearchSpace space, Vector2 startPos, Vector2 goalPos, Vector2 limitPos, float limitRadius) : base(space, startPos)
        {
            m_space = space;

            // The goal snaps to its nearest node, and m_goalPos to that node's position, so IsGoal
            // can compare node IDs.
            m_goalNodeID = m_space.FindNearestNode(goalPos);
            m_goalPos = m_space.GetNodePosition(m_goalNodeID);

            m_limitPos = limitPos;
            m_limitRadiusSqr1 = limitRadius * limitRadius;
            m_limitRadiusSqr2 = (limitRadius + 5) * (limitRadius + 5);

            m_goalReserveGroup = 0;
            m_space.IsNodeReserved(m_goalNodeID, 0, out m_goalReserveGroup);

            // Terrain damage affects estimates only when the goal lies more than limitRadius plus
            // 5 from the limit centre; radius 4 with the goal 10 away turns it on.
            m_bTestTerrainDamage = (limitPos - goalPos).Length() > (limitRadius + 5);

        }


     #region IAStarHeuristic Members

        public bool IsGoal(int nodeID, float travelDist)
        {
            return nodeID == m_goalNodeID;
        }

        public float GetEstimate(int nodeID)
        {
            Vector2 nodePos = m_space.GetNodePosition(nodeID);

            float weight = 1.0001f;

            float distSqr = (m_limitPos - nodePos).LengthSquared();
            // With limitRadius 4, a node 6 from the centre has 36 > 16 but not > 81, so its weight
            // is 2.
            if (distSqr > m_limitRadiusSqr2)
            {
                weight = OUTSIDE_RADIUS_WEIGHT2;
            }
            else if (distSqr > m_limitRadiusSqr1)
            {
                weight = OUTSIDE_RADIUS_WEIGHT1;
            }

            if (m_bTestTerrainDamage)
            {
                int terrainDmg = InfluenceMapManager.Instance.GetTerrainDamageValue(nodeID);
                // Damage 25 doubles the weight, so an inner-radius node scores about 2 times its
                // distance to the goal.
                weight *= (MathUtil.Clamp(terrainDmg, 0, 50) / 25f) + 1;
            }

            return (nodePos - m_goalPos).Length() * weight;
        }

        public float GetCost(int nodeID1, int nodeID2)
        {
            ushort reserveGroup = 0;
            
            float weight = 1.0001f;

            Vector2 nodePos = m_space.GetNodePosition(nodeID2);
            float distSqr = (m_limitPos - nodePos).LengthSquared();
            if (distSqr <= m_limitRadiusSqr1)
            {
                // Inside the inner radius, a reserved node is passable if it shares the start's
                // group or the goal's non-zero group; otherwise -1 is returned instead of a cost.
                if (m_space.IsNodeReserved(nodeID2, IgnoreReserveFlag, out reserveGroup))
                {
                    if (m_bStartReserved == false || m_startReserveGroup != reserveGroup)
                    {
                        if (m_goalReserveGroup == 0 || m_goalReserveGroup != reserveGroup)
                        {
                            return -1.0f;
                        }
                    }

                    if (m_bStartReserved && m_startReserveGroup == reserveGroup)
                    {
                        // Steps through the start's own reservation cost 3 times their length
                        // rather than about 1 times.
                        weight = 3.0f;
                    }
                }
            }
            else if (distSqr <= m_limitRadiusSqr2)
            {
                weight *= 2; 
            }
            else
            {
                weight *= 5;
            }

            // Step cost is the Euclidean length between the two nodes times the weight; outside
            // the inner radius, reservations are not checked at all.
            Vector2 nodePos1 = m_space.GetNodePosition(nodeID1);
            return (nodePos1 - nodePos).Length() * weight;
        }
        #endregion
    }
}
