/*
 * Drives one AI objective for the units the AI player assigns to it. EvalAvailableUnits and the
 * virtual scoring and validity hooks let the AI choose units. UpdateUnit then steps a stage
 * machine each frame, from Init through path request, unit selection and move, to Act and
 * MoveAway. GoToStage runs the side effects of each transition: issuing and stopping orders,
 * post-action hooks, reassignment, and ledge or bamboo retreats. Subclasses override the virtual
 * members to supply the actual targets and actions. The stage, delay and executed flag belong to
 * the objective as a whole, not to each assigned unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.PlacementTool;
using AngelXNA.Actors;

namespace TBS
{
	/// <summary>
	/// Base for AI objectives; every concrete objective must be a subclass, and the base defaults
	/// make an objective valid for any orderable unit but available to none.
	/// </summary>
	public abstract class AIObjective
	{
		/// <summary>
		/// Stages that UpdateUnit dispatches on; Invalid and Finished both end the current run, and
		/// Finished is reinitialized on the next update if the objective is still valid.
		/// </summary>
		public enum UnitStage
		{
			Invalid = 0,
			Init,
			PathRequest,
			Selecting,
			MoveTo,
			Act,
			MoveAway,
			Finished
		};

		protected UnitOwner_AI m_ai;
		/// <summary>
		/// Kept in step with each unit's own AIObjectives list by Assign and Unassign.
		/// </summary>
		protected List<Unit> m_assignedUnits = new List<Unit>();
		/// <summary>
		/// Rebuilt from scratch by each EvalAvailableUnits call.
		/// </summary>
		protected List<Unit> m_availableUnits = new List<Unit>();
		/// <summary>
		/// The wrapper is created once and reads through to m_assignedUnits, so callers see later
		/// changes without being able to modify the list.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<Unit> AssignedUnits
		{
			get
			{
				if (m_readOnlyAssignedUnits == null)
				{
					m_readOnlyAssignedUnits	= new System.Collections.ObjectModel.ReadOnlyCollection<Unit>(m_assignedUnits);
				}
				return m_readOnlyAssignedUnits;
			}
		}
		public System.Collections.ObjectModel.ReadOnlyCollection<Unit> AvailableUnits
		{
			get
			{
				if (m_readOnlyAvailableUnits == null)
				{
					m_readOnlyAvailableUnits = new System.Collections.ObjectModel.ReadOnlyCollection<Unit>(m_availableUnits);
				}
				return m_readOnlyAvailableUnits;
			}
		}
		private System.Collections.ObjectModel.ReadOnlyCollection<Unit>	m_readOnlyAssignedUnits = null;
		private System.Collections.ObjectModel.ReadOnlyCollection<Unit>	m_readOnlyAvailableUnits = null;
		protected float m_rank = 0.0f;
		/// <summary>
		/// Seconds to wait before UpdateUnit does any stage work; it may go negative, which counts
		/// as no wait.
		/// </summary>
		protected float m_delay = 0.0f;
		protected AIObjective.UnitStage m_stage = AIObjective.UnitStage.Init;
		/// <summary>
		/// Set by subclasses through MarkAsExecuted; UpdateUnit reports it to the objective list
		/// once when the run finishes.
		/// </summary>
		protected bool m_bExecuted = false;

		public virtual string DebugName 
		{
			get
			{
				return "";
			}
		}
			
		public virtual int DesiredUnitCount 
		{
			get
			{
				return 1;
			}
		}
		public virtual bool ReassignOnComplete 
		{
			get
			{
				return false;
			}
		}
		public virtual bool ResortOnComplete 
		{
			get
			{
				return false;
			}
		}
		public virtual bool CheckActionCount 
		{
			get
			{
				return true;
			}
		}
		public float Rank
		{
			get
			{
				return m_rank;
			}
		}
		public AIObjective.UnitStage Stage
		{
			get
			{
				return m_stage;
			}
		}

		public virtual bool RequireNormalDifficulty
		{
			get
			{
				return false;
			}
		}
		public virtual AIObjectiveList.ObjectiveType ObjectiveType
		{
			get 
			{
				return AIObjectiveList.ObjectiveType.Offense;
			}
		}

		public virtual Unit AssociatedUnit
		{
			get 
			{
				return null;
			}
		}
	
		
		protected static readonly float MOVE_REMAIN_THRESHOLD = 0.3f;

		
		public AIObjective(UnitOwner_AI ai)
		{
			m_ai = ai;
		}

		/// <summary>
		/// Duplicate assignment is ignored, so the unit's objective list gets this objective at
		/// most once through this path.
		/// </summary>
		public virtual void Assign(Unit u)
		{
			if(!m_assignedUnits.Contains(u))
			{
				u.AIObjectives.Add(this);
				m_assignedUnits.Add(u);
				GoToStage(u, AIObjective.UnitStage.Init);
				Init(u);
			}
		}
		/// <summary>
		/// Moving to Finished here can trigger post-action hooks and order stops in GoToStage.
		/// </summary>
		public virtual void Unassign(Unit u)
		{
			m_assignedUnits.Remove(u);
			u.AIObjectives.Remove(this);

			GoToStage(u, AIObjective.UnitStage.Finished);
		}

		/// <summary>
		/// Increments AIAvailObjectiveCount on each unit it lists but never resets that counter. A
		/// unit qualifies if it is valid and either available or an opportunity.
		/// </summary>
		public virtual void EvalAvailableUnits()
		{
			m_availableUnits.Clear();
			if(!IsAvailableToAny())
			{
				return;
			}

			for(int i = 0; i < m_ai.AliveUnits.Count; ++i)
			{
				Unit u = m_ai.AliveUnits[i];
				if(IsValidUnit(u) && (IsAvailable(u) || IsOpportunity(u)))
				{
					m_availableUnits.Add(u);
					u.AIAvailObjectiveCount++;
				}
			}
		}

		public virtual void EvalRank()
		{
			m_rank = 0;
		}

		public void ClearRank()
		{
			m_rank = 0;
		}

		public virtual float EvalAvailableUnitScore(Unit u)
		{
			return 0;
		}
		public virtual float EvalUnavailableUnitScore(Unit u)
		{
			return EvalAvailableUnitScore(u);
		}

		/// <summary>
		/// Starts the pre-select delay and clears the executed flag for a new run.
		/// </summary>
		protected virtual void Init(Unit u)
		{
			if(u == null)
			{
				return;
			}
				
			m_delay = GetPreSelectDelay();
			// Time already spent since the AI's last order stop counts toward the delay; with a
			// 0.5 s delay and a stop 0.2 s ago, the wait is 0.3 s, and a stop 0.7 s ago gives
			// -0.2, meaning no wait.
			if(m_ai.LastOrderStopTime > 0)
			{
				float elapsedDelay = World.Instance.GetElapsedSeconds() - m_ai.LastOrderStopTime;
				m_delay = GetPreSelectDelay() - elapsedDelay;
			}
			m_bExecuted = false;
			u.AIMoveReset();
		}

		protected void MarkAsExecuted()
		{
			m_bExecuted = true;
		}

		/// <summary>
		/// Returns true only on the update where the run ends, after the stage has been set to
		/// Finished.
		/// </summary>
		public bool UpdateUnit(Unit u, float dt)
		{
			if(m_delay > 0)
			{
				m_delay -= dt;
				return false;
			}

			bool bFinished = false;
			// Act and MoveAway are checked before IsValid, so an objective that becomes invalid
			// mid-action still lets the unit finish acting and move away.
			if(m_stage == UnitStage.Act)
			{
				bFinished = UpdateUnitAct(u, dt);
			}
			else if(m_stage == UnitStage.MoveAway)
			{
				bFinished = UpdateUnitMoveAway(u, dt);
			}
			else if(!IsValid())
			{
				bFinished = true;
			}
			else if(m_stage == UnitStage.Finished)	// Re initialize
			{
				bFinished = false;
				GoToStage(u, AIObjective.UnitStage.Init);
				Init(u);
			}
			else if(m_stage == UnitStage.Init)
			{
				bFinished = UpdateUnitInit(u, dt);
			}
			else if(m_stage == UnitStage.PathRequest)
			{
				bFinished = UpdateUnitPathRequest(u, dt);
			}
			else if(m_stage == UnitStage.Selecting)
			{
				bFinished = UpdateUnitSelecting(u, dt);
			}
			else if(m_stage == UnitStage.MoveTo)
			{
				// Moving is held off while a no-interrupt animation plays.
				if(u.AnimSM.GetCurrentState() is AnimState_NoInterrupt)
				{
					bFinished = false;
				}
				else
				{
					bFinished = UpdateUnitMoveTo(u, dt);
				}
			}
			else if(m_stage == UnitStage.Invalid)
			{
				bFinished = true;
			}
			
			if(bFinished)
			{
				GoToStage(u, AIObjective.UnitStage.Finished);
				// GoToStage above still sees m_bExecuted set, so an executed run skips
				// reassignment on Finished; the flag is cleared only after reporting.
				if(m_bExecuted)
				{
					m_ai.AIObjectives.ExecuteObjective(this.ObjectiveType);
					m_bExecuted = false;
				}
			}
			return bFinished;
		}

		/// <summary>
		/// Opportunity units skip pathfinding and go straight to selection.
		/// </summary>
		public virtual bool UpdateUnitInit(Unit u, float dt)
		{
			u.AIMoveReset();
			if(IsOpportunity(u))
			{
				GoToStage(u, AIObjective.UnitStage.Selecting);
			}
			else
			{
				GoToStage(u, AIObjective.UnitStage.PathRequest);
			}
			return false;
		}

		/// <summary>
		/// Waits, returning false, until the unit's path either fails, which ends the run, or
		/// becomes valid, at which point OnPathFound decides between Selecting and Invalid.
		/// </summary>
		public virtual bool UpdateUnitPathRequest(Unit u, float dt)
		{
			if(u.IsPathFailed())
			{
				OnPathFailed(u);
				return true;
			}
			if(u.IsPathValid())
			{
				if(OnPathFound(u))
				{
					GoToStage(u, AIObjective.UnitStage.Selecting);
				}
				else
				{
					GoToStage(u, AIObjective.UnitStage.Invalid);
				}
			}
			return false;
		}

		/// <summary>
		/// Fast AI speed removes the pause between selections; otherwise 0.5 s.
		/// </summary>
		float GetPreSelectDelay()
		{
			if(TBSOptionsCampaign.Instance.AISpeed == TBSOptionsCampaign.AISpeedType.Fast)
			{
				return 0;
			}
			else
			{
				return 0.5f;
			}
		}

		/// <summary>
		/// Ensures the unit is the selected unit on the play screen before moving. Selecting a new
		/// unit takes two passes, each preceded by the pre-select delay: one before SelectObject
		/// and one after it. Off the play screen it goes directly to MoveTo.
		/// </summary>
		public virtual bool UpdateUnitSelecting(Unit u, float dt)
		{
			ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			if (level == null)
			{
				GoToStage(u, AIObjective.UnitStage.MoveTo);
				return false;
			}
			Unit prevU = level.GetSelectedUnit();
			if(prevU != u)
			{
				// Stop the previous order
				if(prevU != null && prevU.IsExecutingOrder)
				{
					// Stopping the old unit's order restarts the shared stop timer, so the delay
					// computed just below becomes the full pre-select delay.
					OrderStop(prevU);
					m_delay = 0;
					m_ai.LastOrderStopTime = World.Instance.GetElapsedSeconds();
				}
	
				if(m_ai.LastOrderStopTime > 0)
				{
					float elapsedDelay = World.Instance.GetElapsedSeconds() - m_ai.LastOrderStopTime;
					m_delay = GetPreSelectDelay() - elapsedDelay;
				}
			}
			// UpdateUnit counts this delay down on later frames before calling back here.
			if(m_delay > 0)
			{
				return false;
			}
			if (prevU != u && level != null)
			{
				level.SelectObject(u);
				SelectedActor.Instance.SetSelection(u);

				m_delay = GetPreSelectDelay();
				return false;
			}
			
			GoToStage(u, AIObjective.UnitStage.MoveTo);
			return false;
		}

		public virtual bool UpdateUnitMoveTo(Unit u, float dt)
		{
			return true;
		}

		/// <summary>
		/// Stays in Act until the unit leaves ACTION mode, then resets movement and switches to
		/// MoveAway; it never finishes the run by itself.
		/// </summary>
		public virtual bool UpdateUnitAct(Unit u, float dt)
		{
			if(u.GetMode() != Unit.Modes.ACTION)
			{
				u.AIMoveReset();
				GoToStage(u, AIObjective.UnitStage.MoveAway);
			}
			return false;
		}
		/// <summary>
		/// The run finishes once the unit is neither pathfinding nor in a general death animation.
		/// </summary>
		public virtual bool UpdateUnitMoveAway(Unit u, float dt)
		{
			if(u == null)
			{
				return true;
			}
			else if (u.IsPathfinding() || ((UnitAnimSM)u.AnimSM).IsGeneralDeathAnim())
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		public virtual bool IsValid()
		{
			return true;
		}
		public virtual bool IsValidUnit(Unit u)
		{
			// Units with no actions left this round, or that cannot be ordered, never qualify.
			if(u == null || u.ActionCount >= u.ActionsPerRound || !u.IsOrderable)
			{
				return false;
			}
			// On a territory map, a Shogun unit qualifies only while PlayerShogunActive is set for
			// this AI's map placement.
			if(u.GetArchetype() is UnitArchetype_Shogun)
			{
				if(Map.Instance.CurrentPage is TerritoryMap)
				{
					int mapPlacement = m_ai.MapPlacement;
					if(!((TerritoryMap)Map.Instance.CurrentPage).PlayerShogunActive[mapPlacement])
					{
						return false;
					}
				}
			}
			return true;
		}
		public virtual bool IsValidUnavailable(Unit u)
		{
			return IsValidUnit(u);
		}
		public virtual bool IsAvailableToAny()
		{
			return true;
		}
		public virtual bool IsAvailable(Unit u)
		{
			return false;
		}
		public virtual bool IsDesired(Unit u)
		{
			return true;
		}

		public virtual bool IsOpportunity(Unit u)
		{
			return false;
		}

		/// <summary>
		/// Returns -1 when no other alive unit exists.
		/// </summary>
		protected float GetDistToNearestUnit(Vector2 pos, Unit unitToIgnore)
		{
			Unit u = GetNearestUnit(pos, unitToIgnore);
			if(u != null)
			{
				return (u.Position - pos).Length();
			}
			return -1;
		}

		/// <summary>
		/// Searches only this AI's own alive units; the first unit found sets the baseline, and
		/// later units replace it only when strictly closer.
		/// </summary>
		protected Unit GetNearestUnit(Vector2 pos, Unit unitToIgnore)
		{

			float lowestDist = -1;
			Unit bestUnit = null;
			for(int i = 0; i < m_ai.AliveUnits.Count; ++i)
			{
				Unit u = m_ai.AliveUnits[i];
				if(u == unitToIgnore)
				{
					continue;
				}
				float dist = (pos - u.Position).Length();
				if(bestUnit == null || dist < lowestDist)
				{
					bestUnit = u;
					lowestDist = dist;
				}
			}
			return bestUnit;
		}

		/// <summary>
		/// Among valid, available units, returns the lowest positive score, or -1 if none has a
		/// positive score; scores of zero or below are skipped.
		/// </summary>
		protected float GetBestUnitScore(Unit unitToIgnore)
		{
			float bestScore = -1;
			for(int i = 0; i < m_ai.AliveUnits.Count; ++i)
			{
				Unit u = m_ai.AliveUnits[i];
				if(u == unitToIgnore || !IsValidUnit(u) || !IsAvailable(u))
				{
					continue;
				}
				float score = EvalAvailableUnitScore(u);
				if(score <= 0)
				{
					continue;
				}
				// For scores 0, 3 and 1.5 the result is 1.5: 0 is skipped, 3 sets the baseline,
				// and 1.5 is lower.
				if(bestScore < 0 || score < bestScore)
				{
					bestScore = score;
				}
			}
			return bestScore;
		}


		/// <summary>
		/// Halts AI movement before the action starts, then enters Act so UpdateUnitAct waits on
		/// the action mode.
		/// </summary>
		protected virtual void ActionStart(Unit u, UnitAction.Types actType, ITargetable target)
		{
			if(u == null)
			{
				return;
			}
			u.AIStop();
			u.ActionStart(actType, target);
			GoToStage(u, UnitStage.Act);
		}

		/// <summary>
		/// Runs ORDER_ISSUE immediately, but only for archetypes flagged for AI order issue, only
		/// when no order is already executing, and only if the unit has that action.
		/// </summary>
		protected void OrderStart(Unit u)
		{
			if(u == null || !u.GetArchetype().m_bAIOrderIssue)
			{
				return;
			}
			if(u.IsExecutingOrder)
			{
				return;
			}
			UnitAction act = u.GetAction(UnitAction.Types.ORDER_ISSUE);
			if(act == null)
			{
				return;
			}
			UnitActionManager.Instance.Immediate(act, u, null);
		}
		/// <summary>
		/// AIStop always runs; ORDER_DEACTIVATE is queued with Add rather than run immediately, and
		/// only while an order is executing.
		/// </summary>
		protected void OrderStop(Unit u)
		{
			if(u == null)
			{
				return;
			}
			u.AIStop();

			if(!u.GetArchetype().m_bAIOrderIssue)
			{
				return;
			}
			if(!u.IsExecutingOrder)
			{
				return;
			}
			UnitAction act = u.GetAction(UnitAction.Types.ORDER_DEACTIVATE);
			if(act == null)
			{
				return;
			}
			UnitActionManager.Instance.Add(act, u, null);
		}
		/// <summary>
		/// Re-entering the current stage does nothing, so transition side effects run once per
		/// change.
		/// </summary>
		protected void GoToStage(Unit u, AIObjective.UnitStage newStage)
		{
			if(newStage == m_stage)
			{
				return;
			}
			if(newStage == UnitStage.MoveTo)
			{
				OrderStart(u);
			}
			else if(newStage == UnitStage.Finished || newStage == UnitStage.MoveAway)
			{
				bool bNormalRest = true;
				// PostAction runs only when leaving Act.
				if(m_stage == UnitStage.Act)
				{
					PostAction();
				}
				if(newStage == UnitStage.MoveAway)
				{
					// When leaving for MoveAway, reassignment takes priority; ledge avoidance and
					// bamboo seeking replace the normal rest, which skips the order stop below.
					if(PostActionReassignObjectives(u))
					{
						m_ai.ReassignObjectives();
					}
					else if(ShouldAvoidLedge(u))
					{
						bNormalRest = false;
						u.AIAvoidLedge();
					}
					else if(ShouldSeekBamboo(u))
					{
						bNormalRest = false;
						u.AISeekBamboo();
					}
				}
				else
				{
					// On Finished, an executed run does not trigger reassignment here.
					if(!m_bExecuted && PostActionReassignObjectives(u))
					{
						m_ai.ReassignObjectives();
					}
				}
				// A unit that has used all its actions has its order stopped, and the stop time is
				// recorded for later pre-select delays.
				if(bNormalRest && u.ActionCount >= u.ActionsPerRound)
				{
					OrderStop(u);
					m_delay = 0;
					m_ai.LastOrderStopTime = World.Instance.GetElapsedSeconds();
				}
			}
			else if(newStage == UnitStage.PathRequest)
			{
				RequestPath(u);
			}
			
			// The stage is written after the side effects, so a hook that itself calls GoToStage,
			// as the base RequestPath does, has its stage replaced by newStage.
			m_stage = newStage;
		}

		protected virtual void RequestPath(Unit u)
		{
			GoToStage(u, AIObjective.UnitStage.Selecting);
		}

		protected virtual void OnPathFailed(Unit u)
		{
		}

		protected virtual bool OnPathFound(Unit u)
		{
			return true;
		}

		/// <summary>
		/// Needs movement left, a unit not in a wall, ledge avoidance enabled and a difficulty
		/// above Easy; then it triggers when the influence map's terrain damage at the unit exceeds
		/// 5.
		/// </summary>
		private bool ShouldAvoidLedge(Unit u)
		{
			if(u == null || u.MoveLeft <= 0.001f || u.IsInWall || m_ai.DisableAvoidLedges)
			{
				return false;
			}
			if(TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Easy)
			{
				return false;
			}
			int terrainDamage = InfluenceMapManager.Instance.GetTerrainDamageValue(u.CollisionPosition);
			return (terrainDamage > 5);
		}
		/// <summary>
		/// Applies only to terrain type 0, with movement left, no actions left, ledge avoidance
		/// enabled and a difficulty above Easy.
		/// </summary>
		private bool ShouldSeekBamboo(Unit u)
		{
			if(u == null || u.MoveLeft <= 0.001f)
			{
				return false;
			}
			if(u.GetTerrainType() != 0)
			{
				return false;
			}
			if(u.ActionsPerRound - u.ActionCount > 0)
			{
				return false;
			}
			if(m_ai.DisableAvoidLedges)
			{
				return false;
			}
			if(TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Easy)
			{
				return false;
			}
			int terrainDefense = InfluenceMapManager.Instance.GetTerrainDefenseValue(u.CollisionPosition);
			// With MoveLeft 10, terrain defense 5 and enemy value 60, neither defense cut-off
			// applies and 60 > 50 gives true; with MoveLeft 4 and defense 1 it returns false.
			if(u.MoveLeft <= 6 && terrainDefense < 2)
			{
				return false;
			}
			if(terrainDefense >= 30)
			{
				return false;
			}
			int enemyCapacity = InfluenceMapManager.Instance.GetEnemyValue(u.CollisionPosition);
			return (enemyCapacity > 50);
		}

		/// <summary>
		/// Rice-using objectives always reassign; otherwise the unit needs actions left, another
		/// available objective and no failed path.
		/// </summary>
		protected virtual bool PostActionReassignObjectives(Unit u)
		{
			if(UsesRice())
			{
				return true;
			}
			if(u.ActionCount < u.ActionsPerRound && m_ai.AIObjectives.HasAvailableObjectives(u) && !u.IsPathFailed())
			{
				return true;
			}
			return false;
		}

		public virtual bool UsesRice()
		{
			return false;
		}

		protected virtual void PostAction()
		{
		}
	}

	/// <summary>
	/// Orders objectives by ascending Rank, so a sort puts the lowest rank first; a null on either
	/// side compares as equal.
	/// </summary>
	public class AIObjectiveComparer : IComparer<AIObjective>
	{
		static public AIObjectiveComparer Instance = new AIObjectiveComparer();
		public int Compare(AIObjective a, AIObjective b)
		{
			if(a == null || b == null)
			{
				return 0;
			}
			if(a.Rank < b.Rank)
			{
				return -1;
			}
			else if(a.Rank > b.Rank)
			{
				return 1;
			}
			return 0;
		}
	}
}
