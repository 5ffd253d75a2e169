/*
 * Ranks sending one unit, m_monk, to steal rice from a paddy on the current TerritoryMap. EvalRank
 * clears the target and calls CalcBestTarget, which scans every building and keeps rice paddies of
 * another team that still have turns left. It then picks the paddy with the smallest weighted
 * distance. That paddy's haunt position is what TargetPosition returns and where candidate units
 * are measured from. The objective becomes invalid once the paddy is no longer hauntable.
 */
using System;
using Microsoft.Xna.Framework;
using System.Linq;
using AngelXNA.Level;
using AngelXNA.AI;
using AngelXNA.Util;

namespace TBS
{
	public class AIObjective_StealRice : AIObjective_Target
	{
		protected RicePaddy m_targetRicePaddy;
		protected Unit m_monk;

		public override Vector2 TargetPosition
		{ 
			get 
			{
				if (m_targetRicePaddy == null)
					return Vector2.Zero;
				
				return m_targetRicePaddy.GetHauntPosition();
			}
		}

		public override ITargetable Target
		{
			get 
			{ 
				return m_targetRicePaddy;
			}
		}

		public override UnitAction.Types Action
		{
			get 
			{ 
				return UnitAction.Types.STEAL_RICE;
			}
		}

		public override bool RequireNormalDifficulty
		{ 
			get 
			{
				return true;
			}
		}

		public override int DesiredUnitCount
		{
			get 
			{ 
				return 1;
			}
		}

		public override bool ReassignOnComplete
		{
			get
			{
				return true;
			}
		}

		public override AIObjectiveList.ObjectiveType ObjectiveType 
		{
			get 
			{ 
				return AIObjectiveList.ObjectiveType.Resources;
			}
		}
        
		public override string DebugName 
		{
			get 
			{ 
				return "StealRice";
			}
		}

		public override Unit AssociatedUnit
		{
			get
			{
				return m_monk;
			}
		}

		public AIObjective_StealRice(UnitOwner_AI ai, Unit u) : base(ai)
        {
            m_monk = u;
		}

		public override void EvalRank()
		{
			if (m_monk == null || !IsValidUnit(m_monk))
			{
				m_rank = 0;
				return;
			}


			m_rank = 0;
			m_targetRicePaddy = null;

			CalcBestTarget(ref m_targetRicePaddy, ref m_rank);

			if (!IsValid())
				m_rank = 0.0f;
		}

		public override float EvalAvailableUnitScore(Unit u)
		{
			if (m_targetRicePaddy == null)
				return 0.0f;

			float distance = (u.Position - m_targetRicePaddy.GetHauntPosition()).Length();

			return 1.0f + distance;
		}

		public override bool IsValid()
		{
			if (m_monk == null || m_targetRicePaddy == null || !m_targetRicePaddy.IsHauntable())
				return false;

			return base.IsValid();
		}

		protected void CalcBestTarget(ref RicePaddy bestPaddy, ref float bestRank)
		{
			TerritoryMap territoryMap = Map.Instance.CurrentPage as TerritoryMap;
			// Outside a TerritoryMap no paddy is chosen, so the target stays null and IsValid then
			// zeroes the rank.
			if (territoryMap == null)
				return;

			float moveRange = GetAvailableRange(m_monk);

			float closestTargetDistSqr = 0.0f;
			if (bestPaddy != null)
			{
				Vector2 dir = m_monk.StartMovePosition - bestPaddy.Position;
				closestTargetDistSqr = dir.Length();
			}

			for (int i = 0; i < territoryMap.AllBuildings.Count; i++)
			{
				RicePaddy ricePaddy = territoryMap.AllBuildings[i] as RicePaddy;
				if (ricePaddy == null)
					continue;

                if (ricePaddy.OwningTeam != m_monk.GetOwner().TeamColor && ricePaddy.TurnsLeft > 0)
                {
					float distSqr = (m_monk.StartMovePosition - ricePaddy.Position).Length();

					// The plain distance is weighted: one turn left doubles it, two turns left
					// multiply it by 1.5, and an OwningTeam other than TeamColor.Max multiplies it
					// by 0.8. A one-turn paddy 10 away with such an owner scores 16 and loses to
					// an unweighted paddy at 15.
					if (ricePaddy.TurnsLeft == 1)
						distSqr *= 2.0f;
					else if (ricePaddy.TurnsLeft <= 2)
						distSqr *= 1.5f;

					if (ricePaddy.OwningTeam != UnitArchetype.TeamColor.Max)
						distSqr *= 0.8f;
					
					if (bestPaddy == null || distSqr < closestTargetDistSqr )
					{
						bestPaddy = ricePaddy;
						closestTargetDistSqr = distSqr;
						// Rank is the influence resource value at the paddy plus one, without the
						// 1.5 factor that AIObjective_PurifySkull applies.
						bestRank = (InfluenceMapManager.Instance.GetResourceValue(ricePaddy.Position) + 1);
					}
				}
			}

			
		}
	}
}
