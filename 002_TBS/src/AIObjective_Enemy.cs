/*
 * Attack goal against one enemy unit. EvalRank starts from the threat at the enemy plus 1, then
 * scales it by difficulty, the enemy's archetype, whether it can reach the AI's general, shrine
 * haunting and wall position; CalcNumDesiredUnits sets how many attackers to want.
 * EvalAvailableUnitScore turns counters, lethal return hits and knockback chances into a
 * multiplier per candidate, and Assign may move a unit to the front of the assigned list.
 * UpdateUnitMoveTo drives a unit toward the enemy until it may attack, or hands failure to the
 * base class path-record helpers.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using Microsoft.Xna.Framework;

namespace TBS
{
	public class AIObjective_Enemy : AIObjective_Target
	{
		protected Unit m_enemy;

		/// <summary>
		/// Recomputed by CalcNumDesiredUnits on every EvalRank; 2 until the first evaluation.
		/// </summary>
		protected int m_desiredUnitCount = 2;
		/// <summary>
		/// One value shared by all assigned units: it is written in UpdateUnitInit and read in
		/// UpdateUnitMoveTo.
		/// </summary>
		protected bool m_bCanKnockback = false;

		public Unit Enemy
		{
			get { return m_enemy; }
		}

		public override Vector2 TargetPosition
		{
			get { return m_enemy.Position; }
		}

		public override ITargetable Target
		{
			get { return m_enemy; }
		}

		public override int DesiredUnitCount
		{
			get { return m_desiredUnitCount; }
		}

		public override UnitAction.Types Action
		{
			get { return UnitAction.Types.ATTACK; }
		}

		public override AIObjectiveList.ObjectiveType ObjectiveType
		{
			get { return AIObjectiveList.ObjectiveType.Offense; }
		}

		public override bool ReassignOnComplete
		{
			// Reassignment happens only once the enemy has died.
			get { return (m_enemy != null && m_enemy.IsDead()); }
		}

		public override string DebugName
		{
			get { return "Enemy"; }
		}

		public AIObjective_Enemy(UnitOwner_AI ai, Unit u)
			: base(ai)
		{
			m_enemy = u;
		}

		public override void EvalRank()
		{
			if (!IsValid())
			{
				m_rank = 0.0f;
				return;
			}

			CalcNumDesiredUnits();
            
			// Threat is sampled at the enemy's collision centre, and the added 1 keeps a valid
			// enemy above zero. Example on Normal: a threat of 50 gives 51, and a shogun enemy
			// then becomes about 20.4. The else keeps a shogun from also taking the general-range
			// cut.
			m_rank = InfluenceMapManager.Instance.GetThreatValue(m_enemy.Position + m_enemy.CollisionOffset) + 1f;

            if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
            {
                if (m_enemy.GetArchetype() is UnitArchetype_Shogun)
                {
                    m_rank *= 0.4f;
                }
                else if (InAttackRangeOfGeneral())
                {
			        m_rank *= 0.28f;
                }

                if (m_enemy.GetArchetype() is UnitArchetype_FoxMonk)
                {
                    m_rank *= 0.8f;
                }
                else if (m_enemy.GetArchetype() is UnitArchetype_Oni)
                {
                    m_rank *= 2f;
                }

                // On Normal only, an enemy haunting one of the four shrine types owned by this
                // AI's team is scaled by 0.7.
                if (m_enemy.HauntingBuilding != null &&
                    m_enemy.HauntingBuilding.OwningTeam == m_ai.TeamColor &&
                    (m_enemy.HauntingBuilding is CrowShrine || m_enemy.HauntingBuilding is FoxShrine ||
                     m_enemy.HauntingBuilding is SalamanderShrine || m_enemy.HauntingBuilding is MonkShrine))
                {
                    m_rank *= 0.7f;
                }
            }
            else
            {
                if (m_enemy.GetArchetype() is UnitArchetype_Shogun)
                {
                    m_rank *= 0.8f;
                }
                else if (InAttackRangeOfGeneral())
                {
                    m_rank *= 0.65f;
                }

                if (m_enemy.GetArchetype() is UnitArchetype_FoxMonk)
                {
                    m_rank *= 0.925f;
                }
                else if (m_enemy.GetArchetype() is UnitArchetype_Oni)
                {
                    m_rank *= 1.75f;
                }
            }

			//increase the rank if the unit is across an attackable wall
			if(m_enemy.IsInWall)
			{
				// An enemy in a wall is scaled by 0.75 only where this AI's own influence there
				// exceeds 180.
				float rankValue = InfluenceMapManager.Instance.GetMyValue(m_enemy.Position + m_enemy.CollisionOffset);
				if(rankValue > 180f)
				{
					m_rank *= 0.75f;
				}
			}
			
		}

		public override float EvalAvailableUnitScore(Unit u)
		{
			if (m_enemy == null)
			{
				return 0.0f;
			}

			float multiplier = 1f;
            int damage = u.CalcDamage(m_enemy, false);
			// Determine if we are going to hit, consider if we can kill this guy
			// Don't want normal AI to use an Oku unit that will get killed unnecessarily
			bool bPrioritizeKnockback = PrioritizeKnockbackAttack(u);
			// A unit that would deal no damage is dropped with 0, unless a knockback attack is
			// favoured, in which case it starts at 3.
			if (damage <= 0)
			{
                if (bPrioritizeKnockback)
                {
                    multiplier *= 3.0f;
				}
				else
				{
					return 0f;
				}
			}
            // A non-lethal counter replaces the multiplier rather than scaling it, discarding the
            // knockback 3. The new value is 2.5 on Normal, otherwise 1.5 for a favoured knockback
            // unit, else 5.
            if (TestCounter(u, m_enemy) && damage < m_enemy.Health)
			{
				if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
					multiplier = 2.5f;
				else if (bPrioritizeKnockback)
					multiplier = 1.5f;
				else
					multiplier = 5.0f;
			}
            // If we die, dont assign this unit.
            if (m_enemy.CalcDamage(u, true) >= u.Health)
            {
                // A return hit that would kill u multiplies the score by 20, or by 1000 for a
                // shogun. Example: a non-shogun off Normal that draws a non-lethal counter and
                // would die scores 5 × 20 = 100.
                if (u.GetArchetype() is UnitArchetype_Shogun)
                {
                    multiplier *= 1000.0f;
                }
                else
                {
				    multiplier *= 20.0f;
                }
            }

			// Outside the LastDitch strategy any shogun's score doubles.
			if (m_ai.AIObjectives.Strategy != AIObjectiveList.StrategyPriority.LastDitch &&
				u.GetArchetype() is UnitArchetype_Shogun)
			{
				multiplier *= 2.0f;
			}

            if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
            {
                if (bPrioritizeKnockback)
                {
                    // On Normal a favoured knockback unit's score is cut to a third.
                    multiplier *= 0.33f;
                }
            }

			return multiplier;
		}

		/// <summary>
		/// True when u can knock the enemy back and the enemy is on ice. It is also true when
		/// terrain damage near the enemy is high enough for how far u must go: above 35 within 70%
		/// of remaining move plus half the attack range, above 41 within full move plus full range.
		/// Example: move 10 and range 2 give bands of under 8 and under 12; farther away returns
		/// false.
		/// </summary>
		private bool PrioritizeKnockbackAttack(Unit u)
		{
			if (u.CanKnockback(m_enemy))
			{
                if (m_enemy.GetTerrainType() == Terrain.Types.ICE)
                {
                    return true;
                }
				int terrainDamage = InfluenceMapManager.Instance.GetTerrainDamageValue(m_enemy.Position + m_enemy.CollisionOffset);
				float dist = (u.Position - m_enemy.Position).Length();
				float attackMaxRange = u.GetActionRangeMax(UnitAction.Types.ATTACK);
				float moveLeft = u.GetMoveRemaining();

                if(dist < moveLeft * 0.7f + attackMaxRange * 0.5f)
                {
                    return terrainDamage > 35;
                }
                else if (dist < moveLeft + attackMaxRange)
                {
				    return terrainDamage > 41;
                }
			}

			return false;
		}

        /// <summary>
        /// Same knockback test without any distance bands: on ice it needs terrain damage above 35,
        /// elsewhere above 42.
        /// </summary>
        private bool IsLikelyLedgeKill(Unit u)
        {
            if (u.CanKnockback(m_enemy))
            {
				int terrainDamage = InfluenceMapManager.Instance.GetTerrainDamageValue(m_enemy.Position + m_enemy.CollisionOffset);
                if (m_enemy.GetTerrainType() == Terrain.Types.ICE)
                {
                    return terrainDamage > 35;
                }
				return terrainDamage > 42;
            }

            return false;
        }

		public override void Assign(Unit u)
		{
			// Assigning a unit that is already assigned does nothing.
			if (m_assignedUnits.Contains(u))
			{
				return;
			}

			// Insert melee attack if enemy has a melee counter
			bool bInsert = false;
			// bInsert is set for mixed pairings against an enemy that counters: a melee unit
			// against a ranged counterer, or a ranged unit against a melee counterer.
			if (m_enemy != null && m_enemy.GetArchetype() != null)
			{
				if (m_enemy.GetArchetype().m_bHasCounterAttack)
				{
					if (m_enemy.GetArchetype().m_bRangedAttack)
					{
                        if (!u.GetArchetype().m_bRangedAttack)
						{
							bInsert = true;
						}
					}
					else
					{
						if (u.GetArchetype().m_bRangedAttack)
						{
							bInsert = true;
						}
					}
				}
			}
			u.AIObjectives.Add(this);

            // Such a unit goes to the front, unless nobody is assigned yet or the current front
            // unit looks like a ledge kill and keeps its place.
            if (bInsert && m_assignedUnits.Count > 0 && !IsLikelyLedgeKill(m_assignedUnits[0]))
			{
				m_assignedUnits.Insert(0, u);
			}
			else
			{
				m_assignedUnits.Add(u);
			}

			// The stage is reset to Init after the list changes, then Init runs for the unit.
			GoToStage(u, UnitStage.Init);
			Init(u);
		}

		public override bool UpdateUnitInit(Unit u, float dt)
		{
			// See if we can knockback
			if (u != null && m_enemy != null)
			{
				m_bCanKnockback = u.CanAIKnockback(m_enemy);
			}
			else
			{
				m_bCanKnockback = false;
			}

			return base.UpdateUnitInit(u, dt);
		}

		public override bool UpdateUnitMoveTo(Unit u, float dt)
		{
			float targetDist = (u.Position - m_enemy.Position).Length();

			float pathDist = 0.0f;
            
            // The unit counts as within the miss threshold when it is out of move, its path is
            // finished, or its recorded path to this enemy is blocked or too long.
            bool bOutOfMove = (u.GetMoveRemaining() < MOVE_REMAIN_THRESHOLD);
			bool bWithinMissThreshold = bOutOfMove || u.IsPathFinished() || !GetTargetPathDist(u, out pathDist);
            bool bCounter = false;

            // Off Normal, a melee-versus-ranged pairing that would draw a counter holds its attack
            // until the miss threshold is reached.
            if (TBSOptionsCampaign.Instance.Difficulty != TBSOptionsCampaign.DifficultyType.Normal && u.GetArchetype().m_bRangedAttack != m_enemy.GetArchetype().m_bRangedAttack)
            {
                bCounter = UnitAction_Attack.TestCounter(u, m_enemy);
            }
            bool bReachTarget = (u.IsInAttackRange(targetDist) && // Monk ranged miss rules!
                (u.GetDistMissPercent(m_enemy) <= 0 || bWithinMissThreshold));

            // Melee units with knockback will stop on ledge blocks so they can be knocked off
            if (m_bCanKnockback && bReachTarget)
            {
                // Clamp our threshold
                bool bCanContinue = (targetDist < 3.75f);
                // With knockback the unit keeps closing in until its path finishes, it has been
                // stuck for over a second, or it is within 3.75 of the enemy.
                bReachTarget = (u.IsPathFinished() || u.Boid.StuckTimer > 1.0f || bCanContinue);
            }

            if (bReachTarget && ((!bCounter) || bWithinMissThreshold) && 
                u.CanAttackThruCollision(m_enemy))
            {
                MarkAsExecuted();
                ActionStart(u, UnitAction.Types.ATTACK, m_enemy);
                return false;
            }
			else if (u.IsPathFailed())
			{
				OnPathFailed(u);
				return true;
			}
			else if (u.IsPathFinished())
			{
				// A finished path that still cannot attack through collision counts as a path
				// failure. Otherwise the enemy is recorded as beyond this unit's range.
				if(!u.CanAttackThruCollision(m_enemy))
				{
					OnPathFailed(u);
				}
				else
				{
					MarkTargetUnavailable(u, Target);
				}
				return true;
			}

            u.AIMoveToAttack(m_enemy, !AvailableUnits.Contains(u));
			return false;
		}

        protected override void RequestPath(Unit u)
		{
            u.AIMoveToAttack(m_enemy, !AvailableUnits.Contains(u));
        }

		public override bool IsValid()
		{
			// An oni waiting for its turn invalidates the goal just as a dead enemy does.
			if (m_enemy == null ||
				m_enemy.IsOniWaitingForTurn ||
				m_enemy.IsDead())
			{
				return false;
			}

			return base.IsValid();
		}

		public override bool IsOpportunity(Unit u)
		{
            if (u == null || Action == UnitAction.Types.NONE)
            {
                return false;
            }

            // Melee has min of 0, ranged has a positive min
            float attackRange = u.GetActionRangeMax(Action);
            float attackRangeMin = u.GetActionRangeMin(Action);
            float targetDist = (u.Position - TargetPosition).Length();
			if (targetDist > attackRange || targetDist < attackRangeMin)
			{
				return false;
			}
            
            // bSameType holds only when the enemy counters and shares u's ranged or melee kind.
            // Otherwise, a unit with more than half its move range left that would draw a counter
            // declines the opportunity.
            bool bSameType = (m_enemy.GetArchetype().m_bRangedAttack == u.GetArchetype().m_bRangedAttack && m_enemy.GetArchetype().m_bHasCounterAttack);
            if (!bSameType && (u.GetMoveRemaining() > 0.5f * u.GetArchetype().m_moveRange) && 
                UnitAction_Attack.TestCounter(u, m_enemy))
			{
				return false;
			}

            float pathDist = 0.0f;
            // With no distance miss chance, or with a recorded path that is blocked or too long,
            // attacking through collision decides. A clean path with a miss chance returns false.
            if ((u.GetDistMissPercent(Target as Unit) <= 0) || !GetTargetPathDist(u, out pathDist))
			{
				return u.CanAttackThruCollision(m_enemy);
			}
			return false;
		}
        
        /// <summary>
        /// Normal always wants 2. On other difficulties the count follows defense and health.
        /// Defense 1 or less wants 1 at 3 health or less, else 2. Defense 2 wants 2 at 4 or less,
        /// else 3. Higher defense wants 2 at 3 or less, else 3.
        /// </summary>
        private void CalcNumDesiredUnits()
        {
            if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
            {
                m_desiredUnitCount = 2;
                return;
            }


            // Default
            if (m_enemy.DefenseStat <= 1)
            {
                // Minions or pathetic enemies
                if (m_enemy.Health <= 3)
                {
                    m_desiredUnitCount = 1;
                }
                else
                {
                    m_desiredUnitCount = 2;
                }
            }
            else if (m_enemy.DefenseStat == 2)
            {
                // Foot Soldiers
                if (m_enemy.Health <= 4)
                {
                    m_desiredUnitCount = 2;
                }
                else
                {
                    m_desiredUnitCount = 3;
                }
            }
            else
            {
                // Leaders
                if (m_enemy.Health <= 3)
                {
                    m_desiredUnitCount = 2;
                }
                else
                {
                    m_desiredUnitCount = 3;
                }
            }
        }

        private bool InAttackRangeOfGeneral()
        {
            if (m_enemy == null || m_ai == null || m_ai.General == null)
            {
                return false;
            }

			// melee units no longer have this logic
			if (m_enemy.GetArchetype() is UnitArchetype_CrowMonk ||
				m_enemy.GetArchetype() is UnitArchetype_FoxMonk)
			{
				return false;
			}

            Unit general = m_ai.General;
            float lengthSqr = (m_enemy.Position - general.Position).LengthSquared();
            // Compares squared distances against the squared attack range plus 5. Example: range 3
            // gives 8, so any enemy within 8 units of the general counts.
            float attackMax = m_enemy.GetActionRangeMax(global::TBS.UnitAction.Types.ATTACK) + 5.0f;
            attackMax *= attackMax;

            return (lengthSqr <= attackMax);
        }

		public override bool IsDesired(Unit u)
		{
			if (u == null || m_enemy == null)
			{
				return false;
			}

            // A counter that won't kill rules u out. The exception is a shogun enemy at 8 health
            // or less whose return hit would not kill u.
            bool bCounter = TestCounter(u, m_enemy);
            if (bCounter && u.CalcDamage(m_enemy, false) < m_enemy.Health)
            {
                if (m_enemy.GetArchetype() is UnitArchetype_Shogun &&
                    m_enemy.Health <= 8 &&
                    m_enemy.CalcDamage(u, true) < u.Health)
                {
                    return true;
                }

                return false;
            }

			return true;
		}

        public static bool TestCounter(Unit attacker, Unit target)
        {
            bool bResult = false;
            if (attacker != null && target != null)
            {
                UnitArchetype archetype = attacker.GetArchetype();
                // A counter needs an attacker that is not a ShogunOfTheDead and is not melee
                // against a ranged target. The target must have a counter, not be a sleeping
                // shogun, not be haunting a building, and not carry Bind.
                if (!(archetype is UnitArchetype_ShogunOfTheDead) && 
                    (target.GetArchetype().m_bRangedAttack == false || attacker.GetArchetype().m_bRangedAttack == true))
                {
                    if (target.GetArchetype().m_bHasCounterAttack && 
                        !target.IsSleepingShogun() && 
                        target.HauntingBuilding == null)
                    {
                        bResult = true;


                        // Last check - make sure our target doesn't have Bind. Cannot use LINQ in Flash.
                        if (bResult && UnitFX.HasFX(UnitFX.FXType.Bind, target))
                        {
                            bResult = false;
                        }
                    }
                }
            }
            return bResult;
		}
	}
}
