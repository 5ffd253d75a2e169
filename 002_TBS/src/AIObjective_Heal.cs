/*
 * Ranks healing for one damaged unit and picks a healer. EvalRank starts from the unit's current
 * health and scales it by archetype and difficulty, and EvalAvailableUnitScore favours the nearest
 * unit whose heal action accepts the target.
 */
using System;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class AIObjective_Heal : AIObjective_Target
    {
        protected Unit m_damagedUnit;

        public Unit DamagedUnit { get { return m_damagedUnit; } }

        public override Vector2 TargetPosition
        {
            get { return m_damagedUnit.Position; }
        }

        public override ITargetable Target
        {
            get { return m_damagedUnit; }
        }

        public override UnitAction.Types Action
        {
            get { return UnitAction.Types.HEAL; }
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
            get { return AIObjectiveList.ObjectiveType.Defense; }
        }

        public override string DebugName { get { return "Heal"; } }

        public override Unit AssociatedUnit
        {
            get { return m_damagedUnit; }
        }

        public AIObjective_Heal(UnitOwner_AI ai, Unit u) : base(ai)
        {
            m_damagedUnit = u;
        }

        /// <summary>
        /// On Normal difficulty crow monks are scaled by 1.5 and fox or salamander monks by 0.8; on
        /// other difficulties they keep their plain health.
        /// </summary>
        public override void EvalRank()
        {
            if (!IsValid())
            {
                m_rank = 0;
                return;
            }

            m_rank = m_damagedUnit.Health;

            if (m_damagedUnit.GetArchetype() is UnitArchetype_CrowMonk)
            {
                if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
                {
                    m_rank *= 1.5f;
                }
                else
                {
                    m_rank *= 1.0f;
                }
            }
            else if ((m_damagedUnit.GetArchetype() is UnitArchetype_FoxMonk) ||
                (m_damagedUnit.GetArchetype() is UnitArchetype_SalamanderMonk))
            {
                if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
                {
                    m_rank *= 0.8f;
                }
                else
                {
                    m_rank *= 1.0f;
                }
            }
            else if (m_damagedUnit.GetArchetype() is UnitArchetype_Shogun)
            {
                // A shogun's health is stepped down to 12 or 6 before scaling: 14 becomes 12,
                // giving 2.4 on Normal or 4.8 elsewhere; below 6 it is used as is, so 4 gives 0.8
                // or 1.6.
                if (m_damagedUnit.Health >= 12)
                {
                    m_rank = 12;
                }
                else if (m_damagedUnit.Health >= 6)
                {
                    m_rank = 6;
                }

                if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
                {
                    m_rank *= 0.2f;
                }
                else
                {
                    m_rank *= 0.4f;
                }
            }
        }

        /// <summary>
        /// Returns 0 for a missing unit, one without a heal action or one whose heal can't target
        /// the damaged unit; otherwise 1 plus the distance, so nearer healers score lower.
        /// </summary>
        public override float EvalAvailableUnitScore(Unit u)
        {
            if (u == null)
            {
                return 0;
            }
            UnitAction a = u.GetAction(UnitAction.Types.HEAL);
            if (a == null || !a.IsTargetValid(u, m_damagedUnit))
            {
                return 0;
            }

            float distToTarget = (u.Position - m_damagedUnit.Position).Length();
            float score = 1 + distToTarget;
            return score;
        }

        /// <summary>
        /// Only a living unit below its maximum health needs healing.
        /// </summary>
        public override bool IsValid()
        {
            if ((m_damagedUnit == null) || (m_damagedUnit.Health >= m_damagedUnit.HealthMax) || m_damagedUnit.IsDead())
            {
                return false;
            }

            return base.IsValid();
        }
    }
}
