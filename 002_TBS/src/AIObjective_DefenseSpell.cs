/*
 * Defensive spell goals tied to one monk. The base class scans the AI's own living units, then
 * those of each teammate and each dynamic ally, and targets the one with the lowest health, using
 * that health plus 1 as the rank. The Bless subclass instead picks the unblessed ally closest to
 * the monk's move start among those under enough enemy influence, at a flat rank of 13. Both need
 * a valid monk and enough rice for the action before ranking, and both drop the rank to 0 when the
 * chosen target fails IsValid.
 */
using System.Collections.ObjectModel;
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;

namespace TBS
{
	public class AIObjective_DefenseSpell : AIObjective_Target
	{
		protected Unit m_targetUnit;
		/// <summary>
		/// Set once at construction and exposed as AssociatedUnit.
		/// </summary>
		protected Unit m_monk;

		public override Vector2 TargetPosition
		{
            get { return (m_targetUnit == null ? Vector2.Zero : m_targetUnit.Position); }
		}

		public override ITargetable Target
		{
			get { return m_targetUnit; }
		}

        public override bool RequireNormalDifficulty
        {
            get { return true; }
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

        public override Unit AssociatedUnit
        {
            get { return m_monk; }
        }

		public AIObjective_DefenseSpell(UnitOwner_AI ai, Unit u)
			: base(ai)
		{
			m_monk = u;
		}

		public override void EvalRank()
		{
			if (m_monk == null || !IsValidUnit(m_monk) || !HasRice())
			{
				m_rank = 0.0f;
				return;
			}

			// Rank and target are cleared first so an earlier evaluation never carries over. The
			// same ref pair is passed through every list, so the best unit across all lists wins.
			m_rank = 0.0f;
			m_targetUnit = null;
			CalcBestTarget(m_ai.AliveUnits, ref m_targetUnit, ref m_rank);
			for (int i = 0; i < m_ai.Teammates.Count; ++i)
			{
				CalcBestTarget(m_ai.Teammates[i].AliveUnits, ref m_targetUnit, ref m_rank);
			}
            for (int i = 0; i < m_ai.DynamicAllies.Count; ++i)
			{
				CalcBestTarget(m_ai.DynamicAllies[i].AliveUnits, ref m_targetUnit, ref m_rank);
			}
            

			// IsValid runs after the scans because it depends on the target they chose.
			if (!IsValid())
			{
				m_rank = 0.0f;
			}
		}

		public override float EvalAvailableUnitScore(Unit u)
		{
            if (m_targetUnit == null)
			{
				return 0.0f;
			}

            // Check range, then sort by pref
            float dist = (u.Position - m_targetUnit.Position).Length();
			// The score grows with distance; for example, a caster 4 away scores 5. The added 1
			// keeps a caster standing on the target above the 0 returned when there is no target.
			return 1f + dist;
		}

		public override bool IsValid()
		{
			if (m_monk == null || m_targetUnit == null || m_targetUnit.IsDead())
			{
				return false;
			}

			return base.IsValid();
		}

		protected virtual void CalcBestTarget(ReadOnlyCollection<Unit> allies, ref Unit bestUnit, ref float bestRank)
		{
			for (int i = 0; i < allies.Count; i++)
			{
				Unit ally = allies[i];
				// Health plus 1 keeps a 0-health ally at rank 1. Example: allies at 5 and 2 health
				// yield the second ally with rank 3. Ties keep the earlier ally because the test
				// is strict.
				float health = ally.Health + 1;
				if (bestUnit == null || health < bestRank)
				{
					bestRank = health;
					bestUnit = ally;
				}
			}
		}
	}

	public class AIObjective_Bless : AIObjective_DefenseSpell
	{
		public override UnitAction.Types Action
		{
			get { return UnitAction.Types.BLESS_DEFENSE; }
		}

        public override string DebugName
        {
            get { return "Bless"; }
        }

        public override bool ReassignOnComplete
        {
            get { return true; }
        }

        public AIObjective_Bless(UnitOwner_AI ai, Unit u)
			: base(ai, u)
		{
		}

		public override bool IsValid()
		{
			// An already blessed target fails before the base checks run.
			if (m_targetUnit == null || UnitFX.HasFX(UnitFX.FXType.Bless, m_targetUnit))
			{
				return false;
			}

			return base.IsValid();
		}

		protected override void CalcBestTarget(ReadOnlyCollection<Unit> allies, ref Unit bestUnit, ref float bestRank)
		{
            // Distances are squared and measured from where the monk started moving. A unit chosen
            // from an earlier list seeds the comparison, so a later ally wins only if it is
            // closer.
            float bestDistSq = 0.0f;
            if (bestUnit != null)
            {
                bestDistSq = (bestUnit.Position - m_monk.StartMovePosition).LengthSquared();
            }

			for (int i = 0; i < allies.Count; i++)
			{
				Unit ally = allies[i];
                if (UnitFX.HasFX(UnitFX.FXType.Bless, ally))
                {
                    continue;
                }
                float rank = InfluenceMapManager.Instance.GetEnemyValue(ally.Position + ally.CollisionOffset);
                // Shoguns qualify at an enemy influence of 100 or more. Other allies need 150 or
                // more and more than 3 health.
                if (ally.GetArchetype() is UnitArchetype_Shogun)
                {
                    if (rank < 100.0f)
                    {
                        continue;
                    }
                }
                else
                {
                    if (rank < 150.0f || ally.Health <= 3)
                    {
                        continue;
                    }
                }

                float distSq = (ally.Position - m_monk.StartMovePosition).LengthSquared();
                if (bestUnit == null || distSq < bestDistSq)
                {
                    // Every qualifying ally gets the same rank of 13, so nearness alone picks the
                    // target, and the rank only shows that one was found.
                    bestRank = 13.0f;
                    bestUnit = ally;
                    bestDistSq = distSq;
                }
			}
		}
	}
}
