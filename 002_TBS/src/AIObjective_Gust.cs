/*
 * Plans a gust by one monk. The target is an enemy standing where the influence map reports
 * terrain damage or, outside Normal difficulty, an opponent's shrine. EvalRank picks the
 * lowest-ranked target, UpdateUnitInit records the terrain damage direction at that target, and
 * UpdateUnitMoveTo keeps requesting a path until the unit lines up with that direction, is in
 * range and passes the gust collision test, then starts the action. PostAction asks the AI's
 * objective list to refresh its target search when a gusted unit survives.
 */
using System;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class AIObjective_Gust : AIObjective_Target
    {
        /// <summary>
        /// Cosines of 15 and 45 degrees (about 0.966 and 0.707), compared with the dot product of
        /// the unit-to-target direction and the damage direction in UpdateUnitMoveTo.
        /// </summary>
        public static readonly float GOAL_DOT = (float)Math.Cos(MathHelper.ToRadians(15));
        public static readonly float MIN_DOT = (float)Math.Cos(MathHelper.ToRadians(45));

        protected ITargetable m_target;
        protected Unit m_monk;
        /// <summary>
        /// Damage direction at the target, set in UpdateUnitInit; it is zero for building targets.
        /// </summary>
        protected Vector2 m_dir;

        public override Vector2 TargetPosition
        {
            get
            {
                if (m_target == null)
                {
                    return Vector2.Zero;
                }
                return m_target.GetPos();
            }
        }

        public override ITargetable Target
        {
            get { return m_target; }
        }

        public override UnitAction.Types Action
        {
            get { return UnitAction.Types.GUST; }
        }

        public override int DesiredUnitCount
        {
            get { return 1; }
        }

        public override bool ReassignOnComplete
        {
            get { return true; }
        }

        public override AIObjectiveList.ObjectiveType ObjectiveType
        {
            get { return AIObjectiveList.ObjectiveType.Offense; }
        }

        public override string DebugName { get { return "Gust"; } }

        public override Unit AssociatedUnit
        {
            get { return m_monk; }
        }

        public AIObjective_Gust(UnitOwner_AI ai, Unit u) : base(ai)
        {
            m_monk = u;
        }

        /// <summary>
        /// Within this scan the lower rank wins: an enemy qualifies when terrain damage at its
        /// collision point is at least 15, and its rank is the threat there plus 1, doubled when it
        /// lies beyond the monk's available range from its start position; threat 4 gives 5 in
        /// range and 10 out of range.
        /// </summary>
        public override void EvalRank()
        {
            float availRange = GetAvailableRange(m_monk);

            m_rank = 0;
            m_target = null;

            for (int i = 0; i < m_ai.Opponents.Count; i++)
            {
                for (int j = 0; j < m_ai.Opponents[i].AliveUnits.Count; j++)
                {
                    Unit enemy = m_ai.Opponents[i].AliveUnits[j];
                    int terrainDamageValue = InfluenceMapManager.Instance.GetTerrainDamageValue(enemy.Position + enemy.CollisionOffset);
                    if (terrainDamageValue >= 15)
                    {
                        float rank = InfluenceMapManager.Instance.GetThreatValue(enemy.Position + enemy.CollisionOffset) + 1;
                        float dist = (m_monk.StartMovePosition - enemy.Position).Length();
                        if (dist > availRange)
                        {
                            rank *= 2;
                        }
                        if (m_target == null || rank < m_rank)
                        {
                            m_rank = rank;
                            m_target = enemy;
                        }
                    }
                }

                // Outside Normal difficulty this opponent's shrines compete too, if they have a
                // summoned monk or are cleansing shrines; with threat 4 in range a summoning
                // shrine ranks 5 × 0.8 = 4 and a cleansing shrine 5 × 1.5 = 7.5.
                if (TBSOptionsCampaign.Instance.Difficulty != TBSOptionsCampaign.DifficultyType.Normal)
                {
                    for (int j = 0; j < m_ai.Opponents[i].Buildings.Count; j++)
                    {
                        Shrine shrine = m_ai.Opponents[i].Buildings[j] as Shrine;
                        if (shrine != null)
                        {
                            bool shrineCanSummon = shrine.HasSummonedMonk();
                            bool isCleansingShrine = shrine is CleansingShrine;
                            if ((shrineCanSummon) || (isCleansingShrine))
                            {

                                float rank = InfluenceMapManager.Instance.GetThreatValue(shrine.GetHauntPosition()) + 1;
                                float dist = (m_monk.StartMovePosition - shrine.GetHauntPosition()).Length();
                                if (dist > availRange)
                                {
                                    rank *= 2;
                                }

                                if (shrineCanSummon)
                                {
                                    rank *= 0.8f;
                                }
                                else
                                {
                                    rank *= 1.5f;
                                }

                                if (m_target == null || rank < m_rank)
                                {
                                    m_rank = rank;
                                    m_target = shrine;
                                }
                            }
                        }
                    }
                }
            }

            if (!IsValid())
            {
                m_rank = 0;
            }
        }

        /// <summary>
        /// Nearer units score lower: 1 plus the distance, so a unit 4 away scores 5.
        /// </summary>
        public override float EvalAvailableUnitScore(Unit u)
        {
            if (m_target == null)
            {
                return 0;
            }
            float distToTarget = (u.Position - m_target.GetPos()).Length();
            float score = 1 + distToTarget;
            return score;
        }

        public override bool IsValid()
        {
            if ((m_monk == null) || (m_target == null))
            {
                return false;
            }

            if (m_target is Unit)
            {
                if (((Unit)m_target).IsDead())
                {
                    return false;
                }
            }
            // A building target stays valid only while its owning team color matches some
            // opponent.
            if (m_target is Building)
            {
                bool targetingOpponent = false;
                UnitArchetype.TeamColor targetColor = ((Building)m_target).OwningTeam;
                for (int i = 0; i < m_ai.Opponents.Count; i++)
                {
                    if (m_ai.Opponents[i] != null)
                    {
                        if (m_ai.Opponents[i].TeamColor == targetColor)
                        {
                            targetingOpponent = true;
                            break;
                        }
                    }
                }
                if (!targetingOpponent)
                {
                    return false;
                }
            }

            return base.IsValid();
        }

        /// <summary>
        /// Units not in AvailableUnits approach the enemy as if to attack, available units move to
        /// a gusting position, and buildings are walked to directly.
        /// </summary>
        protected override void RequestPath(Unit u)
        {
            if (m_target is Unit)
            {
                if (!AvailableUnits.Contains(u))
                {
                    u.AIMoveToAttack((Unit)m_target, true);
                }
                else
                {
                    u.AIMoveToGust((Unit)m_target);
                }
            }
            else
            {
                u.AIMoveTo(m_target.GetPos());
            }
        }

        /// <summary>
        /// The direction is captured once at the start; for a building it is zero, so the dot below
        /// is always 0 and the action can only start from the path-finished branch.
        /// </summary>
        public override bool UpdateUnitInit(Unit u, float dt)
        {
            if (m_target is Unit)
            {
                m_dir = InfluenceMapManager.Instance.GetTerrainDamageDirection(m_target.GetPos());
            }
            else
            {
                m_dir = Vector2.Zero;
            }

            return base.UpdateUnitInit(u, dt);
        }

        public override bool UpdateUnitMoveTo(Unit u, float dt)
        {
            Vector2 dToTarget = TargetPosition - u.Position;
            float lToTarget = dToTarget.Length();
            float distToMove;

            // The path counts as done when little movement remains, the path has ended, or no path
            // distance to the target can be found.
            bool pathFinished = ((u.GetMoveRemaining() < MOVE_REMAIN_THRESHOLD) || u.IsPathFinished() || !GetTargetPathDist(u, out distToMove));

            // Normalising only a positive length avoids dividing by zero when the unit stands on
            // the target.
            if (lToTarget > 0)
            {
                dToTarget /= lToTarget;
            }

            bool isTargetCollided = (m_target is Unit) ? Unit.TestGustCollision(u.Position + u.CollisionOffset, u, (Unit)m_target) : true;

            float dot = Vector2.Dot(dToTarget, m_dir);

            bool nearTarget = (lToTarget < 3.75f);
            // Mid-path the unit must face within 15 degrees of the damage direction; once the path
            // is done, or within 3.75 units, 45 degrees suffices, so a dot of 0.8 is rejected 5
            // units away mid-path but accepted at 3.
            bool directionGood =
                ((dot >= GOAL_DOT) && !pathFinished) ||
                ((dot >= MIN_DOT) && ((pathFinished) ? true : nearTarget));

            bool inAttackRange = (lToTarget <= u.GetActionRangeMax(Action));

            if ((isTargetCollided) && (inAttackRange) && directionGood)
            {
                MarkAsExecuted();
                ActionStart(u, Action, Target);
                return false;
            }

            // A failed path or an unreachable target returns true; starting the action or
            // requesting the path again returns false.
            if (u.IsPathFailed())
            {
                OnPathFailed(u);
                return true;
            } // end if (u.IsPathFailed)

            // At the path's end direction no longer matters: range and collision alone decide
            // between acting and marking the target unavailable for this unit.
            if (u.IsPathFinished())
            {
                if ((inAttackRange) && (isTargetCollided))
                {
                    MarkAsExecuted();
                    ActionStart(u, Action, Target);
                    return false;
                }
                else
                {
                    MarkTargetUnavailable(u, Target);
                    return true;
                }
            } // end if (u.IsPathFinished)


            RequestPath(u);
            return false;
        }

        protected override void PostAction()
        {
            Unit target = m_target as Unit;
            if (target != null)
            {
                if (!target.IsDead())
                {
                    m_ai.AIObjectives.TargetSearchUpdate(target);
                }
            }
        }
    }
}
