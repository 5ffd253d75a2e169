/*
 * Makes an AI objective out of one building that the AI's units can haunt, ranks it from the
 * influence map and chooses which unit should go there. EvalRank first runs IsValid. It then
 * zeroes the rank where enemy presence is heavy. Otherwise it sets the rank to the reciprocal of
 * the resource value, adjusted for rice paddies near their end and for a second summon shrine.
 * IsValid, IsValidUnit, IsAvailableToAny and IsAvailable each narrow the objective before
 * deferring to the base class, and RequestPath sends the assigned unit to the building's haunt
 * position.
 */
using System;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class AIObjective_Building : AIObjective_Target
    {
        /// <summary>
        /// Building to haunt; most members read it without a null check, only
        /// EvalAvailableUnitScore and IsAvailableToAny test for null.
        /// </summary>
        protected Building m_bldg;
        public Building Building { get { return m_bldg; } }

        public override Vector2 TargetPosition
        {
            get { return m_bldg.Position; }
        }

        public override ITargetable Target
        {
            get { return m_bldg; }
        }

        public override UnitAction.Types Action
        {
            get { return UnitAction.Types.HAUNT; }
        }

        public override AIObjectiveList.ObjectiveType ObjectiveType
        {
            get { return AIObjectiveList.ObjectiveType.Resources; }
        }

        public override string DebugName { get { return "Bldg"; } }

        public AIObjective_Building(UnitOwner_AI ai, Building b) : base(ai)
        {
            m_bldg = b;
        }

        public override void EvalRank()
        {
            if (!IsValid())
            {
                m_rank = 0;
                return;
            }

            // Enemy influence at the building decides whether it is worth ranking at all: on
            // Normal difficulty a value above 300 zeroes the rank, on other difficulties the
            // cutoff rises to 500.
            int eval = InfluenceMapManager.Instance.GetEnemyValue(m_bldg.Position);

            if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
            {
                if (eval > 300)
                {
                    m_rank = 0;
                    return;
                }
            }
            else
            {
                if (eval > 500)
                {
                    m_rank = 0;
                    return;
                }
            }

            // Adding 1 keeps a zero reading positive so the reciprocal below stays finite; a
            // reading of 9 gives 10 and a rank of 0.1.
            float resourceValue = (float)InfluenceMapManager.Instance.GetResourceValue(m_bldg.Position) + 1;

            // A paddy near its end is worth less: with a value of 10, two turns left drops it to
            // 3.5 (rank about 0.29), three or four turns to 7, and one turn or fewer to 0.
            RicePaddy paddy = m_bldg as RicePaddy;
            if (paddy != null)
            {
                if (paddy.TurnsLeft <= 1)
                {
                    resourceValue = 0;
                }
                else if (paddy.TurnsLeft <= 2)
                {
                    resourceValue *= 0.35f;
                }
                else if (paddy.TurnsLeft <= 4)
                {
                    resourceValue *= 0.7f;
                }
            }

            // Richer buildings get smaller ranks; a value of zero, as in the spent paddy case,
            // takes the fixed rank 100 instead of a division by zero.
            if (resourceValue > 0)
            {
                m_rank = 1 / resourceValue;
            }
            else
            {
                m_rank = 100;
            }

            // On Normal difficulty a further summon shrine is ranked three times higher when the
            // AI already owns one, so 0.1 becomes 0.3.
            if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
            {
                if (m_bldg is SummonShrine && HasSummonShrine())
                {
                    m_rank *= 3.0f;
                }
            }
        }

        /// <summary>
        /// Units with more than one action per round get 10, fox and crow monks 0.75, cavalry 1 and
        /// all others 1.5, then the result is multiplied by one more than AIAvailObjectiveCount; a
        /// two-action unit with a count of 3 scores 10 × 4 = 40.
        /// </summary>
        public override float EvalAvailableUnitScore(Unit u)
        {
            if (m_bldg == null)
            {
                return 0;
            }

            float actionMult = 1;

            if (u.ActionsPerRound > 1)
            {
                actionMult = 10.0f;
            }
            else
            {
                if (u.GetArchetype() is UnitArchetype_FoxMonk ||
                    u.GetArchetype() is UnitArchetype_CrowMonk)
                {
                    actionMult = 0.75f;
                }
                else if (u.GetArchetype() is UnitArchetype_Cavalry)
                {
                    actionMult = 1;
                }
                else
                {
                    actionMult = 1.5f;
                }
            }

            actionMult *= u.AIAvailObjectiveCount + 1;


            return actionMult;
        }

        protected override void RequestPath(Unit u)
        {
            u.AIMoveTo(m_bldg.GetHauntPosition());
        }

        /// <summary>
        /// Fails when haunting is off for this AI, the building can't be haunted or is flagged
        /// against AI haunting, its team is the AI's own or a teammate's, or one of this AI's units
        /// already occupies and haunts it.
        /// </summary>
        public override bool IsValid()
        {
            if (m_ai.HauntDisabled || !m_bldg.IsHauntable())
            {
                return false;
            }
            BuildingHauntable bh = m_bldg as BuildingHauntable;
            if (bh != null && bh.AIDisableHaunt)
            {
                return false;
            }

            bool ownedByAI = (m_bldg.OwningTeam == m_ai.TeamColor);
            if (!ownedByAI)
            {
                for (int i = 0; i < m_ai.Teammates.Count; i++)
                {
                    if (m_ai.Teammates[i] != null && m_ai.Teammates[i].TeamColor == m_bldg.OwningTeam)
                    {
                        ownedByAI = true;
                        break;
                    }
                }
            }

            // Only an occupier owned by this AI and haunting this very building counts; an enemy
            // occupier leaves the objective valid.
            bool hauntingBuilding = (m_bldg.Occupier != null && m_bldg.Occupier.HauntingBuilding == m_bldg && m_bldg.Occupier.GetOwner() == m_ai);

            if ((ownedByAI) || (hauntingBuilding))
            {
                return false;
            }

            return base.IsValid();
        }

        /// <summary>
        /// A shogun is refused when enemy influence at the haunt position is above 50; any unit
        /// then passes only if the building is empty or it is the current occupier.
        /// </summary>
        public override bool IsValidUnit(Unit u)
        {
            if (!base.IsValidUnit(u))
            {
                return false;
            }

            if (u.GetArchetype() is UnitArchetype_Shogun)
            {
                int threatNearBldg = InfluenceMapManager.Instance.GetEnemyValue(m_bldg.GetHauntPosition());
                if (threatNearBldg > 50)
                {
                    return false;
                }
            }

            return (!m_bldg.IsOccupied || (u == m_bldg.Occupier));
        }

        /// <summary>
        /// Offered to any unit only when the resource value at the haunt position is at least 20.
        /// </summary>
        public override bool IsAvailableToAny()
        {
            if (m_bldg != null)
            {
                int resourceValue = InfluenceMapManager.Instance.GetResourceValue(m_bldg.GetHauntPosition());
                return resourceValue >= 20;
            }
            return false;
        }

        /// <summary>
        /// Outside Normal difficulty a unit with more than one action left is refused, so a unit
        /// with 2 actions per round and none used is held back until it has spent one.
        /// </summary>
        public override bool IsAvailable(Unit u)
        {
            if (TBSOptionsCampaign.Instance.Difficulty != TBSOptionsCampaign.DifficultyType.Normal)
            {
                if (u.ActionsPerRound - u.ActionCount > 1)
                {
                    return false;
                } // end (u.ActionsPerRound - u.ActionCount)
            }

            return base.IsAvailable(u);
        }

        /// <summary>
        /// Scans the AI's own buildings for a summon shrine, for the penalty in EvalRank.
        /// </summary>
        private bool HasSummonShrine()
        {
            for (int i = 0; i < m_ai.Buildings.Count; i++)
            {
                if (m_ai.Buildings[i] is SummonShrine)
                {
                    return true;
                }
            }
            return false;
        }

        private bool HasFoxShrine()
        {
            for (int i = 0; i < m_ai.Buildings.Count; i++)
            {
                if (m_ai.Buildings[i] is FoxShrine)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
