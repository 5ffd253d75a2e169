/*
 * Ranks the task of sending one unit, m_monk, to purify a skull lying on the map. EvalRank scans
 * the shared Skull.Skulls list and picks the free skull with the smallest weighted distance from
 * the monk's StartMovePosition. It stores that skull in m_targetSkull, which TargetPosition,
 * Target and IsValid then read. The rank comes from the influence map's resource value at the
 * chosen skull, and drops to zero whenever IsValid fails.
 */
using System;
using Microsoft.Xna.Framework;
using AngelXNA.Level;
using AngelXNA.AI;
using AngelXNA.Util;

namespace TBS
{
	public class AIObjective_PurifySkull : AIObjective_Target
	{
		protected Skull m_targetSkull;
		protected Unit m_monk;

		public override Vector2 TargetPosition
		{ 
			get 
			{
				if (m_targetSkull == null)
					return Vector2.Zero;



				return m_targetSkull.Position;
			}
		}

		public override ITargetable Target
		{
			get 
			{ 
				return m_targetSkull;
			}
		}

		public override UnitAction.Types Action
		{
			get 
			{ 
				return UnitAction.Types.PURIFYSKULL;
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
				return "PurSkull";
			}
		}

		public override Unit AssociatedUnit
		{
			get
			{
				return m_monk;
			}
		}

		public AIObjective_PurifySkull(UnitOwner_AI ai, Unit u) : base(ai)
        {
            m_monk = u;
		}

		public override void EvalRank()
		{
			// A missing or unusable monk returns before m_targetSkull is reset, so the previous
			// target stays stored.
			if (m_monk == null || !IsValidUnit(m_monk))
			{
				m_rank = 0;
				return;
			}

			float moveRange = GetAvailableRange(m_monk);

			float closestTargetDistSqr = 0.0f;
			m_rank = 0;
			m_targetSkull = null;

			//Look for the closest skull
			for (int s = 0; s < Skull.Skulls.Count; s++)
			{
				Skull skull = Skull.Skulls[s];
				if (skull.IsPickedUp)
					continue;
				// This is plain distance, not squared, and it is weighted below. Skulls with a
				// corpse of the monk's own owner count at 0.7, those of another friendly owner at
				// 0.9, and skulls without a corpse at 1.5. For example, an own-owner skull 10 away
				// scores 7 and beats a corpse-less skull 6 away, which scores 9.
				float distSqr = (m_monk.StartMovePosition - skull.Position).Length();
                if (skull.CorpseUnit != null)
                {
                    if (skull.CorpseUnit.GetOwner() == m_monk.GetOwner())
                    {
                        distSqr *= 0.7f;
                    }
                    else if (skull.CorpseUnit.IsFriendly(m_monk))
                    {
                        distSqr *= 0.9f;
                    }
                }
                else
                {
                    distSqr *= 1.5f;
                }

                // The first free skull is always taken, so any free skull in the list gives a target. With
                // an empty list the target stays null, and IsValid then zeroes the rank.
                if (m_targetSkull == null || distSqr < closestTargetDistSqr)
				{
					m_targetSkull = skull;
					closestTargetDistSqr = distSqr;
					// Rank is the resource value at the skull plus one, times 1.5, so a resource
					// value of 3 gives 6.
					m_rank = (InfluenceMapManager.Instance.GetResourceValue(skull.Position) + 1);
					m_rank *= 1.5f;
				}
				
			}

			if (!IsValid())
				m_rank = 0.0f;
		}

		public override float EvalAvailableUnitScore(Unit u)
		{
			if (m_targetSkull == null)
				return 0.0f;

			// A candidate unit scores 1 plus its distance to the skull, so a unit 4 away scores 5.
			float distance = (u.Position - m_targetSkull.Position).Length();
			return 1.0f + distance;
		}

		public override bool IsValid()
		{
			if (m_monk == null)
				return false;

			if (m_targetSkull == null || m_targetSkull.IsPickedUp)
				return false;
			
			return base.IsValid();
		}
	}
}
