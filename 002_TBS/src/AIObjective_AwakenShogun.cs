/*
 * Ranks a defensive goal in which a sleeping shogun performs the awaken-shogun action, then sends
 * that unit straight into the action. EvalRank sets the rank to 0 when there is no territory page
 * or general, when the shogun for this AI's placement is already active, or when the general is
 * dead. Otherwise the rank starts at 1 and drops to 0.01 when the AI has few living units, when
 * the general is hurt, or when a hurt general stands in heavy terrain damage. The path-request
 * stage moves the unit to Selecting instead of asking for a path, and the move-to stage starts the
 * awaken action.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Level;

namespace TBS
{
	public class AIObjective_AwakenShogun : AIObjective
	{
        public override AIObjectiveList.ObjectiveType ObjectiveType
		{
            get { return AIObjectiveList.ObjectiveType.Defense; }
		}
        
        public override bool ReassignOnComplete
        {
            get { return true; }
        }

		public AIObjective_AwakenShogun(UnitOwner_AI ai)
			: base(ai)
		{
		}

		public override void EvalRank()
		{
            TerritoryMap page = Map.Instance.CurrentPage as TerritoryMap;
            // PlayerShogunActive is indexed by this AI's map placement.
            if (page == null || m_ai.General == null || page.PlayerShogunActive[m_ai.MapPlacement] || m_ai.General.IsDead())
            {
                m_rank = 0.0f;
                return;
            }

            m_rank = 1.0f;
            // Respond differently if we are in the opening or a big fight
            int aliveLimit = 5;
            // aliveLimit falls from 5 to 4 only when two things hold. The opening test must pass:
            // the Resources strategy, every opponent under 6 units, or every opponent under 7 with
            // a general of 8 or less max health. The general must also be at full health or above
            // 10. Example: opponents of 5 units each and a general at full health give a limit of
            // 4, so an AI with 5 units keeps going past this check.
            if (m_ai.AIObjectives.Strategy == AIObjectiveList.StrategyPriority.Resources ||
                AreAllOpponentArmiesUnderSize(6) ||
                (AreAllOpponentArmiesUnderSize(7) && m_ai.General.HealthMax <= 8))
            {
                if (m_ai.General.Health == m_ai.General.HealthMax ||
                    m_ai.General.Health > 10)
                {
                    aliveLimit = 4;
                }
            }
            if (m_ai.AliveUnits.Count <= aliveLimit)
            {
                // 0.01 keeps the goal ranked but lowest. A path that reaches the end leaves the
                // rank at 1.
                m_rank = 0.01f;
                return;
            }

            // We just lost 3 hp, we know we are under attack, stop awakening Shogun
            // Lowered from 5 to 3 in internal balance report, because he regens 4 hp each round now
            if (m_ai.General.HealthMax - m_ai.General.Health >= 3 &&
                m_ai.General.Health <= 12)
            {
                m_rank = 0.01f;
                return;
            }

            // If we are being bombarded, cancel this goal
            if (m_ai.General.HealthMax - m_ai.General.Health >= 1)
            {
                // Terrain damage is read at the general's raw position, with no collision offset,
                // and only once the general has lost at least 1 health.
                int bombardment = InfluenceMapManager.Instance.GetTerrainDamageValue(m_ai.General.Position);
                if (bombardment > 35)
                {
                    m_rank = 0.01f;
                    return;
                }
            }
		}

		public override float EvalAvailableUnitScore(Unit u)
		{
            // Every shogun archetype scores the same 1 and any other unit scores 0.
            if (u == null || !(u.GetArchetype() is UnitArchetype_Shogun))
            {
                return 0.0f;
            }

            return 1.0f;
		}

        public override bool UpdateUnitPathRequest(Unit u, float dt)
        {
            GoToStage(u, UnitStage.Selecting);
            return false;
        }

		public override bool UpdateUnitMoveTo(Unit u, float dt)
		{
            ActionStart(u, UnitAction.Types.AWAKEN_SHOGUN, null);
			return false;
		}

		public override bool IsValid()
		{
			return true;
		}

		public override bool IsValidUnit(Unit u)
		{
			// A unit that has used all its actions this round is rejected before the sleeping
			// check. IsAvailable reuses this test, so valid and available mean the same for this
			// goal.
			if (u == null || u.ActionCount >= u.ActionsPerRound)
			{
				return false;
			}

			return u.IsSleepingShogun();
		}

        public override bool IsAvailable(Unit u)
        {
            return IsValidUnit(u);
        }

        /// <summary>
        /// Returns true when every non-null opponent has fewer than count living units, and also
        /// when there are no opponents.
        /// </summary>
        private bool AreAllOpponentArmiesUnderSize(int count)
        {
            for (int i = 0; i < m_ai.Opponents.Count; i++)
            {
                if (m_ai.Opponents[i] != null && m_ai.Opponents[i].AliveUnits.Count >= count)
                {
                    return false;
                }
            }
            return true;
        }
	}
}
