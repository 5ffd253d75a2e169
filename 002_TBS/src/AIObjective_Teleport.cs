/*
 * Chooses a unit for the monk to teleport, from two pools that compete for one lowest score. The
 * first pool is opponents on safe ground, considered only while the monk itself stands on damaging
 * terrain. The second is the AI's own units that cannot take orders on strongly damaging terrain.
 * Movement uses its own path requests and range check. Reaching range starts the action, and a
 * failed path or an out-of-range finish gives the unit back. After the action, a surviving target
 * is passed to the objective list's target search.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;

namespace TBS
{
    public class AIObjective_Teleport : AIObjective_Target
    {
        protected Unit m_targetUnit; // best unit
        protected Unit m_monk;

        public override Vector2 TargetPosition { get { return m_targetUnit == null ? Vector2.Zero : m_targetUnit.Position; } }
        public override ITargetable Target { get { return m_targetUnit; } }
        public override UnitAction.Types Action { get { return UnitAction.Types.TELEPORT; } }
        public override int DesiredUnitCount { get { return 1; } }
        public override bool ReassignOnComplete { get { return true; } }
        public override bool ResortOnComplete { get { return true; } }
        public override AIObjectiveList.ObjectiveType ObjectiveType { get { return AIObjectiveList.ObjectiveType.Offense; } }
        public override string DebugName { get { return "Teleport"; } }
        public override Unit AssociatedUnit { get { return m_monk; } }

        public AIObjective_Teleport(UnitOwner_AI ai, Unit u)
            : base(ai)
        {
            m_monk = u;
        }

        // at least for this one it might be better to evaluate targets and 
        //  rank from the backline forwards. also, YOU CANNOT TELEPORT 
        //  UNITS OFF LEDGES
        public override void EvalRank()
        {
            float rangeMax = GetAvailableRange(m_monk);
            
            m_rank = 0.0f;
            m_targetUnit = null;

            // The monk's own terrain damage, sampled at its collision point, decides whether
            // opponents are considered at all.
            int myTerrainDamage = InfluenceMapManager.Instance.GetTerrainDamageValue(m_monk.Position + m_monk.CollisionOffset);

            // protect units from ledges. taunt becomes more viable to this effect
            if (myTerrainDamage > 0)
            {
                // Entered only when the monk's terrain damage is above 0. Otherwise only own units
                // can become the target.
                for (int i = 0; i < m_ai.Opponents.Count; ++i)
                {
                    for (int j = 0; j < m_ai.Opponents[i].AliveUnits.Count; ++j)
                    {
                        Unit u = m_ai.Opponents[i].AliveUnits[j];

                        int terrainDamage = InfluenceMapManager.Instance.GetTerrainDamageValue(u.Position + u.CollisionOffset);
                        // Opponents qualify on terrain damage of 20 or less, and only when they
                        // are not haunting a building.
                        if (terrainDamage <= 20 && u.HauntingBuilding == null)
                        {
                            float rankMod = InfluenceMapManager.Instance.GetThreatValue(u.Position + u.CollisionOffset) + 1.0f;

                            // extra weight if the target is too far away - added again here because we may not be using
                            //  an already calced path like we normally do
                            float delta = (m_monk.StartMovePosition - u.Position).Length();
                            if (delta > rangeMax)
                            {
                                // Out of range triples the score. Only when the unit is in range
                                // can the 0.7 discount for a damaged unit inside its own team's
                                // building apply.
                                rankMod *= 3;
                            }
                            else if (u.InsideBuilding != null && u.GetOwner() != null && u.InsideBuilding.OwningTeam == u.GetOwner().TeamColor &&
                                    u.Health < u.HealthMax)
                            {
                                rankMod *= 0.7f;
                            }

                            // Both loops write the same m_rank and m_targetUnit, so an own unit
                            // below replaces an opponent only with a strictly lower score.
                            if (m_targetUnit == null || rankMod < m_rank)
                            {
                                m_rank = rankMod;
                                m_targetUnit = u;
                            }
                        }
                    }
                }
            }

            // also look for own units standing in bad terrain
            for (int i = 0; i < m_ai.AliveUnits.Count; ++i)
            {
                Unit u = m_ai.AliveUnits[i];
                int terrainDamage = InfluenceMapManager.Instance.GetTerrainDamageValue(u.Position + u.CollisionOffset);
                // Own units qualify on terrain damage of 30 or more, when they are not haunting a
                // building, cannot be issued orders and are not inside a wall.
                if (terrainDamage >= 30 && u.HauntingBuilding == null && !ScreenPlayLevel.CanBeIssuedOrders(u) && !u.IsInWall)
                {
                    float rankMod = InfluenceMapManager.Instance.GetThreatValue(u.Position + u.CollisionOffset) + 1.0f;

                    // extra weight if the target is too far away - added again here because we may not be using
                    //  an already calced path like we normally do
                    float delta = (m_monk.StartMovePosition - u.Position).Length();

                    // Example: threat 1 gives 2, which doubles to 4. Terrain damage 50 halves it
                    // to 2, and being out of range triples it to 6.
                    rankMod *= 2;
                    if (terrainDamage > 41) { rankMod *= .5f;} // favor units not in immediate danger
                    if (delta > rangeMax)
                    {
                        rankMod *= 3;
                    }

                    if (m_targetUnit == null || rankMod < m_rank)
                    {
                        m_rank = rankMod;
                        m_targetUnit = u;
                    }
                }
            }

            // Resets the rank to 0 when no candidate from either loop is still alive.
            if (!IsValid())
            {
                m_rank = 0.0f;
            }
        }

        public override float EvalAvailableUnitScore(Unit u)
        {
            if (m_targetUnit == null) { return 0; }
            // Example: a unit 7 away from the target scores 8.
            float lenMod = (u.Position - m_targetUnit.Position).Length(); // score less with less dist
            float retVal = 1 + lenMod;
            return retVal;
        }

        public override bool IsValid()
        {
            if (m_monk == null) { return false; }
            if (m_targetUnit == null || m_targetUnit.IsDead()) { return false; }
            return base.IsValid();
        }

        protected override void RequestPath(Unit u)
        {
            // Units outside AvailableUnits are sent toward the target as an attack move. Available
            // units take a ledge path instead, chosen by whether the target is friendly to the
            // moving unit.
            if (!AvailableUnits.Contains(u))
            {
                u.AIMoveToAttack(m_targetUnit, true);
            }
            else
            {
                if (m_targetUnit != null && u != null && u.IsFriendly(m_targetUnit))
                {
                    u.AIAvoidLedgeNearTarget(m_targetUnit);
                }
                else
                {
                    u.AIMoveToLedge(m_targetUnit);
                }
            }
        }

        public override bool UpdateUnitMoveTo(Unit u, float dt)
        {
            Vector2 dir = TargetPosition - u.Position;
            // The straight-line distance to the target position is what the range check uses. The
            // zero-length guard avoids dividing by zero when the unit stands exactly on the
            // target.
            float dirLength = dir.Length();
            if (dirLength > 0)
            {
                dir = dir / dirLength;
            }

            // Example: a distance of 5 against a teleport range of 6 counts as in range.
            bool inRange = dirLength <= u.GetActionRangeMax(Action);
            // A failed path is checked before a finished one and ends this unit's move by
            // returning true.
            if (u.IsPathFailed())
            {
                OnPathFailed(u);
                return true;
            }

            if (u.IsPathFinished())
            {
                // Marks the objective executed before starting the action. Returning false keeps
                // the unit on this objective while the action runs.
                if (inRange)
                {
                    MarkAsExecuted();
                    ActionStart(u, Action, Target);
                    return false;
                }
                else
                {
                    // A path that ends out of range marks this target unavailable for the unit and
                    // returns true.
                    MarkTargetUnavailable(u, Target);
                    return true;
                }
            }

            // path update
            RequestPath(u);
            return false;
        }

        protected override void PostAction()
        {
            // Only a target that survived the action is passed to TargetSearchUpdate.
            if (m_targetUnit != null && ! m_targetUnit.IsDead())
            {
                m_ai.AIObjectives.TargetSearchUpdate(m_targetUnit);
            }
        }
    }
}
