using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Level;

namespace TBS
{
    /// <summary>
    /// Oni variant with one unit per enemy. Ranking is driven by the oni army's best unit score.
    /// </summary>
    public class AIObjectiveOni_Enemy : AIObjective_Enemy
    {
        public override int DesiredUnitCount
        {
            get { return 1; }
        }

		public override bool ReassignOnComplete
		{
			get { return (m_enemy != null && m_enemy.IsDead()); }
		}

        public override bool ResortOnComplete
        {
            get { return true; }
        }

        public override string DebugName
        {
            get { return "OniEnemy"; }
        }

        public AIObjectiveOni_Enemy(UnitOwner_AI ai, Unit u)
			: base(ai, u)
		{
		}

		public override void EvalRank()
		{
			if (!IsValid() || m_enemy == null || m_enemy.GetOwner() == null || m_enemy.GetOwner().AliveUnits == null)
            {
                m_rank = 0.0f;
                return;
            }

            int index = m_enemy.GetOwner().AliveUnits.IndexOf(m_enemy);
            if (index < 0)
            {
                m_rank = 0.0f;
                return;
            }
            
            // If any of these units in this list are available, we will always use them before doing anything else.
            m_rank = GetBestOniUnitScore();

            // If none of these units are available, revert back to original method and assign this as a lower priority.
            if (m_rank <= 0.0f)
            {
                // The +100 fallback ranks well above the 1-plus-distance scores used when a unit
                // is available.
                m_rank = InfluenceMapManager.Instance.GetThreatValue(m_enemy.Position + m_enemy.CollisionOffset) + (100.0f);
            }

            // Give bonus to this objective if an oni group is attacking our same target at the same time.
            // Threat value is very volatile for oni.
            UnitOwner_Oni oniOwner = m_ai as UnitOwner_Oni;
            if (oniOwner != null)
            {
                // With both bonuses the rank grows 8 times, keeping the oni group on the same team
                // and unit.
                if (oniOwner.LastHitTeam == m_enemy.GetOwner().MapPlacement)
                {
                    m_rank *= 4.0f;
                }

                if (oniOwner.LastHitUnit == m_enemy)
                {
                    m_rank *= 2.0f;
                }
            }
		}

		public override float EvalAvailableUnitScore(Unit u)
		{
			if (m_enemy == null)
			{
				return 0.0f;
			}

			float pathDist = 0.0f;
			if (!GetTargetPathDist(u, out pathDist))
			{
				pathDist = (u.Position - m_enemy.Position).Length();
			}


			return 1.0f + pathDist;
		}

		/// <summary>
		/// Records the target before acting so the next EvalRank favors it.
		/// </summary>
		public override bool UpdateUnitAct(Unit u, float dt)
		{
			UnitOwner_Oni oniOwner = m_ai as UnitOwner_Oni;
			if (m_enemy != null && oniOwner != null)
			{
				oniOwner.LastHitTeam = m_enemy.GetOwner().MapPlacement;
				oniOwner.LastHitUnit = m_enemy;
			}

			return base.UpdateUnitAct(u, dt);
		}

        protected float GetBestOniUnitScore()
        {
            float bestScore = -1.0f;

            for (int i = 0; i < m_ai.AliveUnits.Count; i++ )
            {
                Unit u = m_ai.AliveUnits[i];
                if (!IsValidUnit(u))
                {
                    continue;
                }
                float score = EvalAvailableUnitScore(u);
                if (score <= 0.0f)
                {
                    continue;
                }
                if ((bestScore < 0.0f) || (score < bestScore))
                {
                    bestScore = score;
                }
            }

            return bestScore;
        }
    }
}
