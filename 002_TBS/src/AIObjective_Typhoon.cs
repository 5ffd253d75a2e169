/*
 * Ranks and drives a typhoon cast by the unit m_monk at an enemy standing in a group on dangerous
 * terrain. CalcBestTarget keeps enemies with at least two other opponent units within 7 units and
 * a terrain damage value of at least 15, and it chooses the lowest rank. UpdateUnitInit then fixes
 * m_dir from the terrain damage direction at the target. UpdateUnitMoveTo casts once the unit is
 * in range and its direction to the target agrees with m_dir. Until then it re-requests a gust
 * path on each update.
 */
using System;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using System.Collections.ObjectModel;
using AngelXNA.Level;

namespace TBS
{
	public class AIObjective_Typhoon : AIObjective_OffenseAreaSpell
	{
        protected Vector2 m_dir;
		
		public override UnitAction.Types Action 
		{ 
			get 
			{
				return UnitAction.Types.TYPHOON;
			}
		}
		
		public override string DebugName 
		{
			get 
			{ 
				return "Typhoon";
			}
		}
		
		public AIObjective_Typhoon(UnitOwner_AI ai, Unit u) : base(ai, u)
		{
		}

        private int CalcEnemiesInSplashRange(Unit targetUnit)
        {
            // This is a squared radius compared against LengthSquared, so the splash reaches 7
            // world units.
            float splashRange = 7  * 7;

            int count = 0;
            for (int i = 0; i < m_ai.Opponents.Count; i++)
            {
                for (int j = 0; j < m_ai.Opponents[i].AliveUnits.Count; j++)
                {
                    Unit splashUnit = m_ai.Opponents[i].AliveUnits[j];
                    if (splashUnit == null || splashUnit == targetUnit)
                        continue;

                    float distSqr = (splashUnit.Position - targetUnit.Position).LengthSquared();
                    if (distSqr <= splashRange)
                        count++;
                }
            }

            return count;
        }

		protected override void CalcBestTarget(ReadOnlyCollection<Unit> enemies, ref Unit bestUnit, ref float bestRank)
		{
			float moveRange = GetAvailableRange(m_monk);
			
			for (int i = 0; i < enemies.Count; i++)
			{
                int count = CalcEnemiesInSplashRange(enemies[i]);
                if (count < 2)
                    continue;

                float danger = InfluenceMapManager.Instance.GetTerrainDamageValue(enemies[i].Position + enemies[i].CollisionOffset);
				if (danger < 15)
					continue;

				float distance = (enemies[i].Position - m_monk.StartMovePosition).Length();
				// Lower rank wins. The rank is threat plus one, times 1.5, doubled when the target
				// is beyond the monk's move range, then divided by the splash count. For example,
				// threat 9 gives 15, and with 3 splashed enemies the rank is 5.
				float rank = InfluenceMapManager.Instance.GetThreatValue(enemies[i].Position + enemies[i].CollisionOffset) + 1.0f;
				rank *= 1.5f;
				if (distance > moveRange)
				{
					rank *= 2.0f;
				}

                if (count > 0)
                {
                    rank /= count;
                }

				if (m_targetUnit == null || rank < bestRank)
				{
					bestRank = rank;
					bestUnit = enemies[i];
				}
			}
		}
        
        public override bool UpdateUnitInit(Unit u, float dt)
        {
            // The direction is sampled once at init, at the target's position plus its collision
            // offset, which is the same point used when ranking.
            if (m_targetUnit != null)
                m_dir = InfluenceMapManager.Instance.GetTerrainDamageDirection(m_targetUnit.Position + m_targetUnit.CollisionOffset);
            else
                m_dir = Vector2.Zero;
            
            return base.UpdateUnitInit(u, dt);
        }
        
		public override bool UpdateUnitMoveTo(Unit u, float dt)
		{
			Vector2 dist = TargetPosition - u.Position;
            float length = dist.Length();
            
            float pathLength = 0;
            if (!(u.GetMoveRemaining() < MOVE_REMAIN_THRESHOLD || u.IsPathFinished()))
                GetTargetPathDist(u, out pathLength);

            bool bInRange = length <= u.GetActionRangeMax(Action);
            if (length > 0)
            {
                dist /= length;
            }

            // dist was normalised above, so this compares the cosine between the unit-to-target
            // direction and m_dir with AIObjective_Gust.MIN_DOT. A zero-length offset gives 0.
            bool bGoodDirection = Vector2.Dot(dist, m_dir) >= AIObjective_Gust.MIN_DOT;

			if (bInRange && bGoodDirection)
			{
				MarkAsExecuted();
				ActionStart(u, Action, Target);
				return false;
			}
			else if (u.IsPathFailed())
			{
				OnPathFailed(u);
				return true;
			}
			else if (u.IsPathFinished())
			{
				// At the end of the path, being in range is enough to cast whatever the direction.
				// Out of range, the target is marked unavailable for this unit.
				if (bInRange)
				{
					MarkAsExecuted();
					ActionStart(u, Action, Target);
					return false;
				}
				MarkTargetUnavailable(u, Target);
				return true;
			}

			//Haven't finished moving yet
			RequestPath(u);
			return false;
		}

        protected override void RequestPath(Unit u)
        {
            u.AIMoveToGust(m_targetUnit);
        }

        protected override void PostAction()
        {
            if (m_targetUnit != null && !m_targetUnit.IsDead())
            {
                m_ai.AIObjectives.TargetSearchUpdate(m_targetUnit);
            }
        }
	}
}
