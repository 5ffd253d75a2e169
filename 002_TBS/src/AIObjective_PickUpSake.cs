/*
 * Turns one sake item on the map into a pick-up objective. EvalRank asks GetBestUnitScore for a
 * rank and, when that is not positive, falls back to 100 plus the threat at the item. Each unit's
 * score is its health plus 9, scaled by a multiplier for recharge or attack sake that depends on
 * archetype, health and difficulty.
 */
using System;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class AIObjective_PickUpSake : AIObjective_Target
    {
        protected UnitItem m_item;

        public UnitItem Item { get { return m_item; } }

        public override Vector2 TargetPosition
        {
            get { return m_item.Position; }
        }

        public override ITargetable Target
        {
            get { return m_item; }
        }

        public override UnitAction.Types Action
        {
            get { return UnitAction.Types.PICKUP_ITEM; }
        }

        public override AIObjectiveList.ObjectiveType ObjectiveType
        {
            get { return AIObjectiveList.ObjectiveType.Defense; }
        }

        public override string DebugName { get { return "Sake"; } }

        public AIObjective_PickUpSake(UnitOwner_AI ai, UnitItem item) : base(ai)
        {
            m_item = item;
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
                m_rank = 100 + InfluenceMapManager.Instance.GetThreatValue(m_item.Position);
            }
        }

        public override float EvalAvailableUnitScore(Unit u)
        {
            if (!IsValid())
            {
                return 0;
            }
            // Other item types keep the plain score, so health 5 gives 14.
            float score = u.Health + 9;
            if (m_item.Item == UnitItem.ItemType.RechargeSake)
            {
                score *= GetScoreMultForRechargeSake(u);
            }
            else if (m_item.Item == UnitItem.ItemType.AttackSake)
            {
                score *= GetScoreMultForAttackSake(u);
            }
            return score;
        }

        /// <summary>
        /// The skull-eating switch blocks sake pick-ups too; the item must also be visible,
        /// discovered and not flagged against AI pick-up.
        /// </summary>
        public override bool IsValid()
        {
            if (m_ai.EatSkullDisabled || (m_item == null) || !m_item.Visible || !m_item.IsDiscovered || m_item.AIDisablePickUp)
            {
                return false;
            }

            return base.IsValid();
        }

        /// <summary>
        /// Normal difficulty gives a flat 3. Elsewhere health of 3 or less multiplies by 0.81, fox
        /// monks, crow monks and infantry by 0.7, and shoguns by 0.6; infantry at health 2 ends at
        /// 11 × 0.567 ≈ 6.2.
        /// </summary>
        private float GetScoreMultForRechargeSake(Unit u)
        {
            if (u == null)
            {
                return 0;
            }
            
            if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
            {
                return 3;
            }
            
            float score = 1;

            if (u.Health <= 3)
            {
                score *= 0.81f;
            }
            
            if (u.GetArchetype() is UnitArchetype_FoxMonk ||
                u.GetArchetype() is UnitArchetype_CrowMonk ||
                u.GetArchetype() is UnitArchetype_Infantry)
            {
                score *= 0.7f;
            }
            else if (u.GetArchetype() is UnitArchetype_Shogun)
            {
                score *= 0.6f;
            }
            
            return score;
        }

        /// <summary>
        /// Crow monks get −1, which turns their score negative. Fox monks are scaled by 100 when
        /// the current rank exceeds 170, else by 10000. Normal difficulty then triples and returns;
        /// elsewhere health of 3 or less adds ×1.2, archers, salamander monks and shoguns ×0.81,
        /// and infantry and cavalry ×0.9.
        /// </summary>
        private float GetScoreMultForAttackSake(Unit u)
        {
            if (u == null)
            {
                return 0;
            }
            if (u.GetArchetype() is UnitArchetype_CrowMonk)
            {
                return -1;
            }
            float score = 1;
            if (u.GetArchetype() is UnitArchetype_FoxMonk)
            {
                if (m_rank - 100 > 70)
                {
                    score *= 100;
                }
                else
                {
                    score *= 10000;
                }
            }
            if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
            {
                score *= 3;
                return score;
            }

            UnitArchetype feat = u.GetArchetype();
            if (u.Health <= 3)
            {
                score *= 1.2f;
            }

            if (feat is UnitArchetype_Archer || feat is UnitArchetype_SalamanderMonk || feat is UnitArchetype_Shogun)
            {
                score *= 0.81f;
            }
            else if (feat is UnitArchetype_Infantry || feat is UnitArchetype_Cavalry)
            {
                score *= 0.9f;
            }

            return score;
        }
    }
}
