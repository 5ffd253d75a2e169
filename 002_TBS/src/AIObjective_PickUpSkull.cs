/*
 * Makes a pick-up objective from one skull and scores which of the AI's units should take it.
 * EvalRank falls back to 100 plus the threat at the skull when the best unit score is not
 * positive. IsValid and IsValidUnit filter skulls and units first. PostActionReassignObjectives
 * decides after the pick-up whether the unit should get a new objective.
 */
using System;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class AIObjective_PickUpSkull : AIObjective_Target
    {
        protected Skull m_skull;

        public Skull Skull { get { return m_skull; } }

        public override Vector2 TargetPosition
        {
            get { return m_skull.Position; }
        }

        public override ITargetable Target
        {
            get { return m_skull; }
        }

        public override UnitAction.Types Action
        {
            get { return UnitAction.Types.PICKUP_SKULL; }
        }

        public override AIObjectiveList.ObjectiveType ObjectiveType
        {
            get { return AIObjectiveList.ObjectiveType.Defense; }
        }

        public override string DebugName { get { return "Skull"; } }

        public AIObjective_PickUpSkull(UnitOwner_AI ai, Skull s) : base(ai)
        {
            m_skull = s;
        }

        public override void EvalRank()
        {
            if (!IsValid())
            {
                m_rank = 0;
                return;
            }

            m_rank = GetBestUnitScore(null);

            if (m_rank <= 0)
            {
                m_rank = 100 + InfluenceMapManager.Instance.GetThreatValue(m_skull.Position);
            }
        }

        public override float EvalAvailableUnitScore(Unit u)
        {
            if (!IsValid())
            {
                return 0;
            }

            bool isAmaterasu = u.GetArchetype() is UnitArchetype_Shogun;

            // The base score is health plus 6, doubled at full health.
            float score = u.Health + 6;

            if (u.Health == u.HealthMax)
            {
                score *= 2;
            }

            // Non-demons already holding 2 skulls are halved; demons missing 2 health or less
            // score 0, others ×1.5, so a demon at 3 of 10 health scores 9 × 1.5 = 13.5.
            if (!u.IsDemon())
            {
                if (u.NumSkulls == 2)
                {
                    score *= 0.5f;
                }
            }
            else
            {
                if (u.HealthMax - u.Health <= 2)
                {
                    score = 0;
                }
                else
                {
                    score *= 1.5f;
                }
            }

            // Shoguns are halved, crow monks get ×1.5 on Normal only, and a skull whose corpse
            // still carries items is scaled by 0.8.
            if (isAmaterasu)
            {
                score *= 0.5f;
            }
            else if (u.GetArchetype() is UnitArchetype_CrowMonk)
            {
                if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
                {
                    score *= 1.5f;
                }
            }


            if (m_skull.CorpseUnit != null && m_skull.CorpseUnit.Items.Count > 0)
            {
                score *= 0.8f;
            }

            return score;
        }

        /// <summary>
        /// Skips skulls already picked up or from the AI's own dead, and every skull when skull
        /// eating is disabled.
        /// </summary>
        public override bool IsValid()
        {
            if (m_ai.EatSkullDisabled || (m_skull == null) || (m_skull.IsPickedUp) || ((m_skull.CorpseUnit != null) && (m_skull.CorpseUnit.GetOwner() == m_ai)))
            {
                return false;
            }

            return base.IsValid();
        }

        /// <summary>
        /// Full-health demons are refused once the base checks pass.
        /// </summary>
        public override bool IsValidUnit(Unit u)
        {
            if (!base.IsValidUnit(u))
            {
                return false;
            }

            if (u.Health == u.HealthMax)
            {
                if (u.IsDemon())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The base class decides first; this adds one more reason to return true, namely a
        /// full-health demon with actions left for which the objective list has something
        /// available.
        /// </summary>
        protected override bool PostActionReassignObjectives(Unit u)
        {
            if (base.PostActionReassignObjectives(u))
            {
                return true;
            }

            //skull demons should consume their new skulls if better objectives have been defined
            if ((u.ActionsPerRound - u.ActionCount > 0) && u.IsDemon() && (u.Health >= u.HealthMax))
            {
                if (m_ai.AIObjectives.HasAvailableObjectives(u))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
