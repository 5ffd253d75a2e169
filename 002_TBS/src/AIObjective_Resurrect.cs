/*
 * Ranks casting resurrect with the unit m_monk, which needs rice, on the nearest dead unit whose
 * skull is not consumed. EvalRank runs CalcBestTarget over the AI's own dead units, then over each
 * teammate's and each dynamic ally's. The best unit and rank are carried through ref arguments, so
 * the closest corpse across all the lists wins.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;

namespace TBS
{
	public class AIObjective_Resurrect : AIObjective_DefenseSpell
	{
		public override UnitAction.Types Action 
		{ 
			get 
			{
				return UnitAction.Types.RESURRECT;
			}
		}
		
		public override string DebugName 
		{
			get 
			{ 
				return "Rez";
			}
		}
		
		public override bool ReassignOnComplete
		{
			get 
			{ 
				return true;
			}
		} 

		public AIObjective_Resurrect(UnitOwner_AI ai, Unit u) : base(ai, u)
		{
		}

		public override void EvalRank()
		{
			if (m_monk == null || !IsValidUnit(m_monk) || !HasRice())
			{
				m_rank = 0;
				return;
			}

			m_rank = 0;
			m_targetUnit = null;

			CalcBestTarget(m_ai.DeadUnits, ref m_targetUnit, ref m_rank);

			for (int a = 0; a < m_ai.Teammates.Count; a++)
				CalcBestTarget(m_ai.Teammates[a].DeadUnits, ref m_targetUnit, ref m_rank);

			for (int d = 0; d < m_ai.DynamicAllies.Count; d++)
				CalcBestTarget(m_ai.DynamicAllies[d].DeadUnits, ref m_targetUnit, ref m_rank);
			
			if (!IsValid())
				m_rank = 0.0f;
		}
		
		public override bool IsValid()
		{
			if (m_monk == null || m_targetUnit == null || !m_targetUnit.IsDead() || m_targetUnit.SkullConsumed)
				return false;
			return base.IsValid();
		}

		protected override void CalcBestTarget(ReadOnlyCollection<Unit> allies, ref Unit bestUnit, ref float bestRank)
		{
			float closestTargetDistSqr = 0.0f;
			// The distance of a target kept from an earlier list is measured again, so later lists
			// replace it only with a strictly closer corpse.
			if (bestUnit != null)
				closestTargetDistSqr = (bestUnit.Position - m_monk.StartMovePosition).LengthSquared();

			for (int a = 0; a < allies.Count; a++)
			{
				Unit ally = allies[a];
				if (ally.SkullConsumed)
					continue;

				float distSqr = (ally.Position - m_monk.StartMovePosition).LengthSquared();
				if (bestUnit == null || distSqr < closestTargetDistSqr)
				{
					bestUnit = ally;
					closestTargetDistSqr = distSqr;
				}
			}

			//Very high priority
			if (bestUnit != null)
			{
                // Once any target exists the rank is fixed: 5.5 while the AI is outnumbered,
                // otherwise 12, whatever the distance.
                if (m_ai.AIObjectives.IsOutNumbered())
                {
                    bestRank = 5.5f;
                }
                else
                {
                    bestRank = 12;
                }
			}
		}
	}

}
