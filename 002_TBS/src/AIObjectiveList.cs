/*
 * Keeps an AI player's objectives, ranks them each turn and gives units to them within the turn's
 * order budget. Every objective sits in one list of all objectives and, by its type, in a defense,
 * resources or offense list, which are sorted by rank and walked in the type order the current
 * strategy sets. Eval resets execution counts, updates the strategy and its per-type limits, ranks
 * objectives and requests a target-search path for each living unit. Assign then finds available
 * units, clears old assignments and runs several greedy passes that spend the remaining action
 * points. Objectives that get units gather in Execute.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.AI;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Util;

namespace TBS
{
	/// <summary>
	/// Serves the UnitOwner_AI given to the constructor. The strategy chosen here sets both the
	/// order in which objective types are served and how many of each type may get units per turn.
	/// </summary>
	public class AIObjectiveList
	{
		/// <summary>
		/// Values index the limit and count arrays and fill m_objPriorityByType. Max means no type:
		/// it sizes loops over the three real types and gets no type list.
		/// </summary>
		public enum ObjectiveType
		{
			Defense = 0,
			Resources,
			Offense,
			Max
		}

		/// <summary>
		/// Max means no strategy. ScriptOverrideStrategy uses it for "no override".
		/// </summary>
		public enum StrategyPriority
		{
			Resources = 0,
			Attack,
			Reinforce,
			LastDitch,
			Max
		}

		public StrategyPriority Strategy
		{
			get
			{
				return m_strategy;
			}
			// Setting goes through ChangeStrategy, so the type order changes at once. The limits
			// change only when UpdateStrategy next runs CalcObjectiveLimits.
			set
			{
				ChangeStrategy(value);
			}
		}

		public StrategyPriority ScriptOverrideStrategy
		{
			get
			{
				return m_scriptOverrideStrategy;
			}
			// Any value but Max is adopted on every UpdateStrategy, skipping the threat checks.
			// That path returns before CalcObjectiveLimits, so the limits keep their last computed
			// values.
			set
			{
				m_scriptOverrideStrategy = value;
			}
		}

		/// <summary>
		/// The live list itself; EvalRank sorts it with AIObjectiveComparer.
		/// </summary>
		public List<AIObjective> All
		{
			get
			{
				return m_all;
			}
		}
		/// <summary>
		/// Objectives given at least one unit in the latest Assign, with no duplicates.
		/// ContinueExecutingUnitObjective may move one entry to the front.
		/// </summary>
		public List<AIObjective> Execute
		{
			get
			{
				return m_execute;
			}
		}

		/// <summary>
		/// Supplies living units, orders per turn, opponents and team color for every decision
		/// here.
		/// </summary>
		private UnitOwner_AI m_ai;


        private const int LIST_ALLOC = 50;
		/// <summary>
		/// Holds every added objective. Objectives whose type is Defense, Resources or Offense are
		/// also held in the matching list below.
		/// </summary>
		private List<AIObjective> m_all = new List<AIObjective>( 50 );
		private List<AIObjective> m_execute = new List<AIObjective>( 50 );
		private List<AIObjective> m_defense = new List<AIObjective>( 50 );
		private List<AIObjective> m_resources = new List<AIObjective>( 50 );
		private List<AIObjective> m_offense = new List<AIObjective>( 50 );
		private StrategyPriority m_strategy;
		private StrategyPriority m_scriptOverrideStrategy = StrategyPriority.Max;

		/// <summary>
		/// Type order for assignment: index 0 is served first. ChangeStrategy writes it.
		/// </summary>
		private ObjectiveType[] m_objPriorityByType = new ObjectiveType[ 3 ];
		/// <summary>
		/// Cap per ObjectiveType on objectives given to available units in Assign's first pass.
		/// </summary>
		private int[] m_availObjectiveLimits = new int[ 3 ];
		/// <summary>
		/// Cap per type for the unavailable-unit pass: -1 means all remaining action points, 0
		/// skips the type.
		/// </summary>
		private int[] m_unavailObjectiveLimits = new int[ 3 ];
		/// <summary>
		/// Counted by ExecuteObjective and zeroed by Eval. Assign subtracts these from both limits.
		/// </summary>
		private int[] m_execObjectiveCounts = new int[ 3 ];

		/// <summary>
		/// Only the most recent target-search request is kept, so waiting checks cover that request
		/// alone.
		/// </summary>
		private IAStarHeuristic m_lastTargetSearchHeuristic = null;
		/// <summary>
		/// Consecutive turn-start Assigns in which few units had available objectives. Above 2,
		/// UpdateStrategy forces Reinforce.
		/// </summary>
		private int m_numRoundsUnderUtilized = 0;


		public AIObjectiveList( UnitOwner_AI ai )
		{
			m_ai = ai;
			// Only the type order is set here. The limit arrays stay all zero until Eval or Resort
			// runs UpdateStrategy, so an earlier Assign's first pass caps each type at the bonus
			// action points.
			ChangeStrategy( StrategyPriority.Resources );
		}
		public void StartGame()
		{

		}

		public void Add( AIObjective obj )
		{
			// Duplicates are not checked. An objective of type Max lands only in m_all, since
			// GetObjectiveList returns null for it.
			m_all.Add( obj );

			ObjectiveType objType = GetObjectiveType( obj );
			List<AIObjective> objList = GetObjectiveList( objType );
			
			if( objList != null )
			{
				objList.Add( obj );
			}
		}
		public void Remove( AIObjective obj )
		{
			// List.Remove drops only the first match in each list.
			m_all.Remove( obj );
			m_offense.Remove( obj );
			m_resources.Remove( obj );
			m_defense.Remove( obj );
		}

		/// <summary>
		/// On Casual, objectives flagged as needing normal difficulty get ClearRank instead of
		/// EvalRank. Then every list is re-sorted with the same comparer, so assignment passes walk
		/// each type list in comparer order.
		/// </summary>
		private void EvalRank()
		{
			bool bCasual = (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Casual);
			for( int i = 0; i < m_all.Count; ++i )
			{
				AIObjective obj = m_all[ i ];
				if( bCasual && ( obj.RequireNormalDifficulty))
				{
					obj.ClearRank();
				}
				else
				{
					obj.EvalRank();
				}
			}

			SortUtil.InsertionSort<AIObjective>( m_all, AIObjectiveComparer.Instance );
			SortUtil.InsertionSort<AIObjective>( m_offense, AIObjectiveComparer.Instance );
			SortUtil.InsertionSort<AIObjective>( m_defense, AIObjectiveComparer.Instance );
			SortUtil.InsertionSort<AIObjective>( m_resources, AIObjectiveComparer.Instance );
		}


		/// <summary>
		/// Resets each living unit's AIAvailObjectiveCount so this round's counts start from zero.
		/// At turn start it also zeroes path-fail counts on every unit and building of the current
		/// TerritoryMap. Only objectives ranked above zero then re-evaluate their available units.
		/// </summary>
		private void FindAvailableUnits( bool bStartTurn )
		{
			// Clear out old availability scratch data so that each round is new
			for( int aliveUnitIndex = 0; aliveUnitIndex < m_ai.AliveUnits.Count; ++aliveUnitIndex )
			{
				if( m_ai.AliveUnits[ aliveUnitIndex ] != null )
				{
					m_ai.AliveUnits[ aliveUnitIndex ].AIAvailObjectiveCount = 0;
				}
			}

			// Clear out oldest data
			if( bStartTurn )
			{
				TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
				if( map != null )
				{
					for( int j = 0; j < map.AllUnits.Count; ++j )
					{
						if( map.AllUnits[ j ] != null )
						{
							map.AllUnits[ j ].AITargetPathFailCount = 0;
						}
					}
					for( int k = 0; k < map.AllBuildings.Count; ++k )
					{
						if( map.AllBuildings[ k ] != null )
						{
							map.AllBuildings[ k ].AITargetPathFailCount = 0;
						}
					}
				}
			}
		
			for( int objectiveIndex = 0; objectiveIndex < m_all.Count; ++objectiveIndex )
			{
				if ( m_all[objectiveIndex].Rank > 0.0f )
				{
					m_all[ objectiveIndex ].EvalAvailableUnits();
				}
			}
		}
		/// <summary>
		/// m_execute is emptied, but the objectives stay in m_all.
		/// </summary>
		public void ClearAssignments()
		{
			m_execute.Clear();  // clear our list of objectives assigned to units, but do not remove them
			for( int objIndex = 0; objIndex < m_all.Count; ++objIndex )
			{
				AIObjective obj = m_all[ objIndex ];
				// Always unassigns the first unit. The loop ends only once Unassign takes that
				// unit out of AssignedUnits.
				while( obj.AssignedUnits.Count > 0 )
				{
					obj.Unassign( obj.AssignedUnits[ 0 ] );
				}
			}
		}

		/// <summary>
		/// Counts reset first, so only objectives executed after this call reduce this turn's
		/// limits. The strategy is updated before ranking so the limits match it.
		/// </summary>
		public void Eval()
		{
			for( int i = 0; i < (int) ObjectiveType.Max; i++ )
			{
				m_execObjectiveCounts[ i ] = 0;
			}

			UpdateStrategy();
			
			EvalRank();
			
			// Each UpdateTargetData call below replaces this field, so it ends up holding only the
			// last unit's request.
			m_lastTargetSearchHeuristic = null;
			for( int i = 0; i < m_ai.AliveUnits.Count; ++i )
			{
				UpdateTargetData( m_ai.AliveUnits[ i ] );
			}
		}
		
		/// <summary>
		/// Re-ranks and re-sorts, then reassigns, without resetting execution counts or target
		/// data.
		/// </summary>
		public void Resort()
		{
			UpdateStrategy();

			EvalRank();

			Reassign();
		}
		/// <summary>
		/// Re-evaluates ranks the same way EvalRank does, but without re-sorting, then runs a
		/// mid-turn Assign.
		/// </summary>
		public void Reassign()
		{
			bool bCasual = ( TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Casual );
			for( int i = 0; i < m_all.Count; ++i )
			{
				AIObjective obj = m_all[ i ];
				if( bCasual && ( obj.RequireNormalDifficulty ))
				{
					obj.ClearRank();
				}
				else
				{
					obj.EvalRank();
				}
			}


			Assign( false );
		}

		/// <summary>
		/// Pass order decides who gets the action points: available units within per-type limits,
		/// then uncapped available units (except under Reinforce), then unavailable units within
		/// limits, then available units under Reinforce, then uncapped unavailable units, then
		/// extra objectives for units that have actions left.
		/// </summary>
		public void Assign( bool bStartTurn )
		{
			FindAvailableUnits( bStartTurn );
			ClearAssignments();

			int apRemaining = ScreenPlayLevel.GetAPRemaining();
			
			int bonusAPRemaining = ScreenPlayLevel.GetBonusAPRemaining();
			if( bStartTurn )
			{
				// The first call's result is discarded; the condition below calls it again.
				CalcUnitsWithAvailObjectives();

				// Example: 6 units, 3 orders per turn, only 1 unit with available objectives. 6 >
				// 3 and 1 < 2, so the counter grows. Three such turns in a row push it above 2 and
				// force Reinforce.
				if( ( m_ai.AliveUnits.Count > m_ai.OrdersPerTurn ) && ( CalcUnitsWithAvailObjectives() < m_ai.OrdersPerTurn - 1 ))
				{
					m_numRoundsUnderUtilized++;
				}
				else
				{
					m_numRoundsUnderUtilized = 0;
				}
			}
			
			// First assign based on objective priority and desirables
			for( int priorityIndex = 0; ( priorityIndex < (int) ObjectiveType.Max ) && ( apRemaining > 0 ); ++priorityIndex )
			{
				// Assign
				int limit = m_availObjectiveLimits[ (int) m_objPriorityByType[ priorityIndex ] ];
			
				// Take away already executing objectives
				limit -= m_execObjectiveCounts[ (int) m_objPriorityByType[ priorityIndex ] ];
				// The floor keeps an over-executed type from eating into the bonus points added
				// next.
				limit = Math.Max( 0, limit );
			
				// Calc number of units that can double up
				limit += bonusAPRemaining;
			
				if( limit > 0 )
				{
					int num = AssignAvailableObjectives( m_objPriorityByType[ priorityIndex ], limit );
					apRemaining -= num;
					
					// Decrement bonus by amount assigned to double up units
					bonusAPRemaining = Math.Max( 0, ( bonusAPRemaining - num ) );
				}
			}
			
			// Then assign remaining order points
			if( m_strategy != StrategyPriority.Reinforce )
			{
				// Under Reinforce this fill waits until after unavailable units are placed, so
				// moving units get the points first.
				for( int priorityIndex = 0; ( priorityIndex < (int) ObjectiveType.Max ) && ( apRemaining > 0 ); ++priorityIndex )
				{
					// Assign
					apRemaining -= AssignAvailableObjectives( m_objPriorityByType[ priorityIndex ], apRemaining );
				}
			}
			
			// First assign unavailable units due to other reasons
			for( int priorityIndex = 0; ( priorityIndex < (int) ObjectiveType.Max ) && ( apRemaining > 0 ); ++priorityIndex )
			{
				int limit = m_unavailObjectiveLimits[ (int) m_objPriorityByType[ priorityIndex ] ];
				if( limit != 0 )
				{
					// -1 means no cap, so the whole remaining budget is offered, less what is
					// already executing.
					if( limit < 0 )
						limit = apRemaining;
			
					// Take away already executing objectives
					limit -= m_execObjectiveCounts[ (int) m_objPriorityByType[ priorityIndex ] ];
			
					if( limit > 0 )
					{
						// Assign
						apRemaining -= AssignUnavailableObjectives( m_objPriorityByType[ priorityIndex ], limit );
					}
				}
			}
			
			// Then assign remaining order points
			if( m_strategy == StrategyPriority.Reinforce )
			{
				for( int priorityIndex = 0; ( priorityIndex < (int) ObjectiveType.Max ) && ( apRemaining > 0 ); ++priorityIndex )
				{
					// Assign
					apRemaining -= AssignAvailableObjectives( m_objPriorityByType[ priorityIndex ], apRemaining );
				}
			}
			
			// Then assign remaining order points
			for( int priorityIndex = 0; ( priorityIndex < (int) ObjectiveType.Max ) && ( apRemaining > 0 ); ++priorityIndex )
			{
				// Should be unlimited
				
				// Assign
				apRemaining -= AssignUnavailableObjectives( m_objPriorityByType[ priorityIndex ], apRemaining );
			}
	
			// Assign remaining units to objectives if they have not used up their action counts
			for( int unitIndex = 0; unitIndex < m_ai.AliveUnits.Count; ++unitIndex )
			{
				Unit u = m_ai.AliveUnits[ unitIndex ];
				// Only units that already have orders are topped up. Others were covered by the
				// passes above.
				if( ( u == null ) || !ScreenPlayLevel.HasBeenIssuedOrders( u ))
				{
					continue;
				}

				// Example: 2 actions per round, 1 used, leaves 1. If the unit is in no Execute
				// objective, it gets more.
				int numUnitAvailable = u.ActionsPerRound - u.ActionCount;
				if( numUnitAvailable > 0 )
				{				
					// Count assigned action counts
					int numUnitAssigned = 0;
					for( int i = 0; i < m_execute.Count; i++ )
					{
						if( m_execute[ i ].AssignedUnits.Contains( u ) )
						{
							numUnitAssigned++;
						}
					}
					
					if( numUnitAssigned < numUnitAvailable )
					{
						// Attempt to assign more objectives to this unit that are within it's movement without
						// setting up another move command
						AssignUnitAvailableObjectives( u );
					}
				}
			}
		
			ContinueExecutingUnitObjective();
		}

		/// <summary>
		/// Walks the type lists in priority order. The unit joins each ranked objective that still
		/// wants units, lists it as available and does not yet have it. The action count is checked
		/// only between type lists.
		/// </summary>
		private void AssignUnitAvailableObjectives( Unit u )
		{
			int numUnitAvailable = u.ActionsPerRound - u.ActionCount;
			
			int numAssigned = 0;
			for( int i = 0; ( i < m_objPriorityByType.Length ) && ( numAssigned < numUnitAvailable ); i++ )
			{
				List<AIObjective> objectiveList = GetObjectiveList( m_objPriorityByType[ i ] );
				if( objectiveList == null )
					continue;
				
				for( int j = 0; j < objectiveList.Count; j++ )
				{
					// Assign 
					AIObjective obj = objectiveList[ j ];
					if( ( obj != null ) && !( obj.Rank <= 0.0f ) 
						&& ( obj.AssignedUnits.Count < obj.DesiredUnitCount ) 
						&& obj.AvailableUnits.Contains( u )
						&& !obj.AssignedUnits.Contains( u ) )
					{
						obj.Assign( u );
						AddObjectiveToExecute( obj );	// add it to the Execute list
						numAssigned++;
					}
				}
			}
		}

		/// <summary>
		/// Max is ignored. Counts persist until the next Eval and reduce Assign's limits.
		/// </summary>
		public void ExecuteObjective( ObjectiveType category )
		{
			if( category != ObjectiveType.Max )
			{
				m_execObjectiveCounts[ (int) category ]++;
			}
		}

		/// <summary>
		/// Counts objectives ranked above zero, short of their desired unit count, and with more
		/// available units than assigned ones.
		/// </summary>
		private int CountAvailableUnassignedObjectives()
		{
			int count = 0;
			for( int objIndex = 0; objIndex < m_all.Count; ++objIndex )
			{
				AIObjective obj = m_all[ objIndex ];
			
				// If the objective is unassigned and available to at least one unit		
				if( ( obj.Rank > 0.0f )
					&& ( obj.AssignedUnits.Count < obj.DesiredUnitCount )
					&& ( obj.AvailableUnits.Count > obj.AssignedUnits.Count ) )
				{
					count++;
				}
			}
			
			return count;
		}

		private int AssignAvailableObjectives( ObjectiveType objType, int numToAssign )
		{
            // Units the objective marks as desired are tried before the rest.
            int assigned = AssignAvailableObjectivesByDesirability(objType, numToAssign, true);
			if( assigned < numToAssign )
			{
				assigned += AssignAvailableObjectivesByDesirability( objType, numToAssign, false );
			}
			
			return assigned;
		}
		/// <summary>
		/// Greedy: objectives in sorted order each fill up to min(available, desired) minus
		/// assigned slots. Example: 3 available, 2 desired, 0 assigned gives 2 slots. Each slot
		/// takes the unit with the lowest positive score, so lower scores win and zero or negative
		/// excludes a unit.
		/// </summary>
		private int AssignAvailableObjectivesByDesirability( ObjectiveType objType, int numToAssign, bool bDesired )
		{
			List<AIObjective> objectiveList = GetObjectiveList( objType );
			if( objectiveList == null )
				return 0;
				
			int numAssigned = 0;
			
			// Iterate over objectives and assign them to available units in a greedy manner
			// The original way to do this is to iterate through all available units, and assign 
			// the best available objective.
			for( int objIndex = 0; objIndex < objectiveList.Count && ( numAssigned < numToAssign ); ++objIndex )
			{
				AIObjective obj = objectiveList[ objIndex ];
				
				// Assign up to the min number of available units or desired units
				if( ( obj.Rank > 0.0f ) && obj.AvailableUnits.Count > 0 )
				{

					int numUnitsToAssign = Math.Min( obj.AvailableUnits.Count, obj.DesiredUnitCount ) - obj.AssignedUnits.Count;
					for( int i = 0; i < numUnitsToAssign && ( numAssigned < numToAssign ); ++i )
					{
						Unit u = null;
						float uScore = 0.0f;
						for( int unitIndex = 0; unitIndex < obj.AvailableUnits.Count; ++unitIndex )
						{
							Unit avail = obj.AvailableUnits[ unitIndex ];
							if( bDesired )
							{
								if( !obj.IsDesired( avail ))
								{
									continue;
								}
							}
							else
							{
								if( obj.IsDesired( avail ))
								{
									continue;
								}
							}

							int availActionsLeft = avail.ActionsPerRound - avail.ActionCount;
							// When CheckActionCount is set, skips units whose objectives already
							// match their remaining actions.
							if( ( obj.CheckActionCount == false ) || ( avail.AIObjectives.Count < availActionsLeft ))
							{
								float score = obj.EvalAvailableUnitScore( avail );
								if( score > 0.0f )
								{
									if( ( u == null ) || ( score < uScore ))
									{
										u = avail;
										uScore = score;
									}
								}
							}
						}
					
						if( u != null )
						{
							obj.Assign( u );
							AddObjectiveToExecute( obj );	// add it to the Execute list
							numAssigned++;
						}
					}
				}
			}
			
			return numAssigned;
		}

		/// <summary>
		/// Gives the unit to each ranked objective that lists it as available, scores it above zero
		/// and has room. It stops once the unit's objectives reach its remaining actions.
		/// </summary>
		private int AssignAvailableObjectivesToUnit( ObjectiveType objType, Unit u )
		{
			List<AIObjective> objectiveList = GetObjectiveList( objType );
			if( ( objectiveList == null ) || ( u == null ) )
				return 0;
				
			// Count Actions already issued
			int actionCount = u.ActionsPerRound - u.ActionCount;
			// With no actions left (actionCount 0) this check does not return.
			if( ( actionCount > 0 ) && ( u.AIObjectives.Count >= actionCount ) )
			{
				return 0;
			}

			int numAssigned = 0;
			for( int objIndex = 0; objIndex < objectiveList.Count; ++objIndex )
			{
				AIObjective obj = objectiveList[ objIndex ];
				
				// Continue if Unit is available for objective
				if( ( obj.Rank > 0.0f ) && obj.AvailableUnits.Contains( u ) && ( obj.EvalAvailableUnitScore( u ) > 0.0f ) )
				{
					int numUnitsToAssign = Math.Min( obj.AvailableUnits.Count, obj.DesiredUnitCount ) - obj.AssignedUnits.Count;	

					if( numUnitsToAssign > 0 )
					{
						obj.Assign( u );
						AddObjectiveToExecute( obj );	// add it to the Execute list
						numAssigned++;

						// Count Actions already issued
						actionCount = u.ActionsPerRound - u.ActionCount;
						if( ( actionCount > 0 ) && ( u.AIObjectives.Count >= actionCount ) )
							break;
					}					
				}
			}
			
			return numAssigned;
		}

		/// <summary>
		/// For each ranked objective short of units, picks the cheapest living unit that is valid
		/// as unavailable, holds no objective, may move and has at least 0.01 move left.
		/// </summary>
		private int AssignUnavailableObjectives( ObjectiveType objType, int numToAssign )
		{
			List<AIObjective> objectiveList = GetObjectiveList( objType );

			int numAssigned = 0;
			// Iterate over objectives and assign them to unavailable units in a greedy manner
			for( int objIndex = 0; objIndex < objectiveList.Count && ( numAssigned < numToAssign ); ++objIndex )
			{
				AIObjective obj = objectiveList[ objIndex ];

				// Assign up to the min number of available units or desired units
				if( ( obj.Rank > 0.0f ) && ( obj.AssignedUnits.Count < obj.DesiredUnitCount ) )
				{
					float u_unavailCost = 0.0f;
					Unit u = null;
					
					for( int unitIndex = 0; unitIndex < m_ai.AliveUnits.Count; ++unitIndex )
					{
						Unit unavail = m_ai.AliveUnits[ unitIndex ];
						
						// Continue if Unit is unavailable for objective
						if( ( obj.IsValidUnavailable( unavail ) )
							&& ( unavail.AIObjectives.Count <= 0 )
							&& unavail.AIAllowMovement
							&& !( unavail.GetMoveRemaining( ) < 0.01f ) )
						{
							// Find unit with minimum cost to travel
							float unavailCost = obj.EvalUnavailableUnitScore( unavail );
							if( unavailCost > 0.0f )
							{
								// Reinforce should have higher cost for using non-combat units
								if( ( m_strategy == StrategyPriority.Reinforce ) && ( unavail.AIAvailObjectiveCount > 0 ) )
								{
									// Example: cost 4 for a unit with 2 available objectives
									// becomes 4 × 3 = 12, steering Reinforce toward units with
									// nothing else to do.
									unavailCost *= ( unavail.AIAvailObjectiveCount + 1 );
								}
						
								if( ( u == null ) || ( unavailCost < u_unavailCost ) )
								{
									u = unavail;
									u_unavailCost = unavailCost;
								}
							}
						}
					}

					if( u != null )
					{
						if( u.AIObjectives.Count > 0 && u.AIObjectives.Count >= u.ActionsPerRound )
						{
							u.AIObjectives[0].Unassign( u );
						}
						
						obj.Assign( u );
						AddObjectiveToExecute( obj );	// add it to the Execute list
						numAssigned++;
					}
				}
			}

			return numAssigned;
		}

		/// <summary>
		/// If the player-selected unit is executing an order, the first Execute entry led by that
		/// unit moves to index 0 and earlier entries shift down in order. Example: [A, B, C] with C
		/// matching becomes [C, A, B].
		/// </summary>
		private void ContinueExecutingUnitObjective()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			if( u == null || !u.IsExecutingOrder )
			{
				return;
			}
			
			// Move the stage executing objective to top of stack
			for( int i = 0; i < m_execute.Count; i++ )
			{
				AIObjective obj = m_execute[ i ];
				if( ( obj.AssignedUnits.Count > 0 ) && ( obj.AssignedUnits[ 0 ] == u ) )
				{
					if( i <= 0 )
						break;
						
					// Move the list down
					for( int j = i; j > 0; --j )
					{
						m_execute[ j ] = m_execute[ j - 1 ];
					}
					
					m_execute[ 0 ] = obj;
					return;
				}
			}
		}

		/// <summary>
		/// True if some ranked, valid objective that is available to any unit and valid for u has u
		/// as available or as an opportunity.
		/// </summary>
		public bool HasAvailableObjectives( Unit u )
		{
			// If Unit is dead
			if( ( u == null ) || u.IsDead())
				return false;
				
			// Check objective lists by priority
			for( int objIndex = 0; ( objIndex < m_all.Count ); ++objIndex )
			{
				AIObjective obj = m_all[ objIndex ];
				
				if ( ( obj.Rank <= 0.0f ) || !obj.IsValid() || !obj.IsAvailableToAny() || !obj.IsValidUnit( u ) )
				{
					// if the objective is not valid to any or to the unit, continue outter loop
					continue;
				}
				
				if ( obj.IsAvailable( u ) || obj.IsOpportunity( u ) )
				{
					return true;
				}
			}
			
			return false;
		}
		/// <summary>
		/// Same filter as HasAvailableObjectives, but only opportunities count.
		/// </summary>
		public bool HasOpportunityObjectives( Unit u )
		{
			// If Unit is dead
			if( ( u == null ) || u.IsDead())
				return false;

			// Check objective lists by priority
			for( int objIndex = 0; objIndex < m_all.Count; ++objIndex )
			{
				AIObjective obj = m_all[ objIndex ];
				
				// if the objective should not be considered for the unit, continue
				if( obj.Rank <= 0.0f || !obj.IsValid() || !obj.IsAvailableToAny() || !obj.IsValidUnit( u ) )
					continue;
				
				// This unit qualifies as an opporunity for thie objective		
				if( obj.IsOpportunity( u ))
				{
					return true;
				}
			}
			
			return false;
		}
		/// <summary>
		/// Only target objectives aimed at this exact target are checked.
		/// </summary>
		public bool IsAvailableForTarget( Unit u, ITargetable target )
		{
			if( ( u == null ) || ( target == null ) )
				return false;

			for( int objIndex = 0; objIndex < m_all.Count; ++objIndex )
			{
				AIObjective_Target obj = m_all[ objIndex ] as AIObjective_Target;
				if( ( obj == null ) || ( obj.Rank <= 0.0f ) || !obj.IsValid() || !obj.IsAvailableToAny() || !obj.IsValidUnit( u ) )
					continue;
				
				if( obj.Target == target )
				{
					if( obj.IsAvailable( u ) )
					{
						return true;
					}
				}
			}
			
			return false;	
		}
		/// <summary>
		/// Resources and Reinforce move to Attack when threatened. Attack moves to LastDitch when
		/// outnumbered, else to Resources when unthreatened and enemy hauntable buildings exist.
		/// LastDitch returns to Attack when winning. Under-use for more than 2 turns overrides all
		/// of these. Limits are then recomputed.
		/// </summary>
		private void UpdateStrategy()
		{
			if( m_scriptOverrideStrategy != StrategyPriority.Max )
			{
				ChangeStrategy( m_scriptOverrideStrategy );
				return;
			}

			if( m_numRoundsUnderUtilized > 2 )
			{
				ChangeStrategy( StrategyPriority.Reinforce );
			}
			else if( ( m_strategy == StrategyPriority.Resources ) || ( m_strategy == StrategyPriority.Reinforce ))
			{
				if( IsThreatened( ))
				{
					ChangeStrategy( StrategyPriority.Attack );
				}
			}
			else if( m_strategy == StrategyPriority.Attack )
			{
				if( IsOutNumbered( ))
				{
					ChangeStrategy( StrategyPriority.LastDitch );
				}
				else
				{
					if( IsUnThreatened( ) && ResourcesExist())
					{
						ChangeStrategy( StrategyPriority.Resources );
					}
				}
			}
			else if( m_strategy == StrategyPriority.LastDitch )
			{
				if( IsWinning( ))
				{
					ChangeStrategy( StrategyPriority.Attack );
				}
			}
			CalcObjectiveLimits();
		}

		/// <summary>
		/// Resources serves resources, then defense, then offense. The other three strategies serve
		/// defense, then offense, then resources. Max leaves the order as it was but is still
		/// stored.
		/// </summary>
		private void ChangeStrategy( StrategyPriority s )
		{
			switch( s )
			{
				case StrategyPriority.Resources:
					m_objPriorityByType[ 0 ] = ObjectiveType.Resources;
					m_objPriorityByType[ 1 ] = ObjectiveType.Defense;
					m_objPriorityByType[ 2 ] = ObjectiveType.Offense;
					break;
				case StrategyPriority.Attack:
				case StrategyPriority.Reinforce:
				case StrategyPriority.LastDitch:
					m_objPriorityByType[ 0 ] = ObjectiveType.Defense;
					m_objPriorityByType[ 1 ] = ObjectiveType.Offense;
					m_objPriorityByType[ 2 ] = ObjectiveType.Resources;
					break;
			}
			m_strategy = s;
		}
		
		/// <summary>
		/// Having fewer living units than orders per turn counts as threatened on its own.
		/// Otherwise, units standing where enemy influence is at least 40 are counted: Hard needs
		/// 4, other difficulties need 2.
		/// </summary>
		private bool IsThreatened()
		{
			if( m_ai.AliveUnits.Count < m_ai.OrdersPerTurn )
				return true;
			
			int numThreatened = 0;
			for( int i = 0; i < m_ai.AliveUnits.Count; i++ )
			{
				if( InfluenceMapManager.Instance.GetEnemyValue( m_ai.AliveUnits[ i ].Position ) >= 40 )
				{
					numThreatened++;
				}
			}
			
			if( TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Hard )
				return ( numThreatened >= 4 );
			else
				return ( numThreatened >= 2 );
		}
		/// <summary>
		/// Uses threshold 50 against 40 in IsThreatened, so a unit at 45 counts toward a threat but
		/// not against being unthreatened.
		/// </summary>
		private bool IsUnThreatened()
		{
			int numThreatened = 0;
			for( int i = 0; i < m_ai.AliveUnits.Count; i++ )
			{
				if( InfluenceMapManager.Instance.GetEnemyValue( m_ai.AliveUnits[ i ].Position ) >= 50 )
				{
					numThreatened++;
				}
			}
			
			return ( numThreatened <= 1 );
		}
		/// <summary>
		/// Tracks the largest and second-largest opponent unit counts and adds half the second to
		/// the first. Example: opponents with 8 and 6 units give 8 + 3 = 11. Against 5 own units
		/// the difference is 6, which exceeds 4 on Normal but not 6 on Hard. With one opponent,
		/// nothing is added.
		/// </summary>
		public bool IsOutNumbered()
		{
			// Check for stalemate case and calculate numUnits by weighting those close to average further from max
			int maxOpponentUnits = -1;
			int minOpponentUnits = -1;
			for( int i = 0; i < m_ai.Opponents.Count; ++i )
			{
				if( m_ai.Opponents[ i ].AliveUnits.Count > maxOpponentUnits )
				{	
					minOpponentUnits = maxOpponentUnits;
					maxOpponentUnits = m_ai.Opponents[ i ].AliveUnits.Count;
				}
				else if( m_ai.Opponents[ i ].AliveUnits.Count > minOpponentUnits )
				{	// NOTE tied for max
					minOpponentUnits = m_ai.Opponents[ i ].AliveUnits.Count;
				}
			}
			
			if( minOpponentUnits > 0 )
			{
				maxOpponentUnits += MathUtil.Round( minOpponentUnits * 0.5f );
			}
			
			int unitDiff = maxOpponentUnits - m_ai.AliveUnits.Count;
			
			if( TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Hard )
			   return ( unitDiff > 6 );
			else
			   return ( unitDiff > 4 );
		}

		/// <summary>
		/// Compares own living units with all opponents' combined. Example: 10 against 6 is 4,
		/// winning on Casual only.
		/// </summary>
		private bool IsWinning()
		{
			int unitDiff = m_ai.AliveUnits.Count - m_ai.GetOpponentAliveUnitCount();
				
			if( TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Hard )
			   return ( unitDiff > 6 );
			else if( TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal )
			   return ( unitDiff > 4 );
			else
			   return ( unitDiff > 3 );
		}
		/// <summary>
		/// True once any hauntable building is owned by another team.
		/// </summary>
		private bool ResourcesExist()
		{
			// Count resources in map that are held by enemies
			TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
			if( map == null )
			{
				return false;
			}

			for( int i = 0; i < map.AllBuildings.Count; ++i )
			{
				if( map.AllBuildings[ i ].IsHauntable() && ( map.AllBuildings[ i ].OwningTeam != m_ai.TeamColor ) )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Indices are ObjectiveType values: 0 Defense, 1 Resources, 2 Offense. Resources caps
		/// available units at offense 1, defense 1, resources 3. Reinforce allows 2 defense from
		/// available units and up to 4 offense from unavailable units. -1 means no cap.
		/// </summary>
		private void CalcObjectiveLimits()
		{
			if( m_strategy == StrategyPriority.Resources )
			{
				m_availObjectiveLimits[ 2 ] = 1;
				m_availObjectiveLimits[ 0 ] = 1;
				m_availObjectiveLimits[ 1 ] = 3;

				m_unavailObjectiveLimits[ 2 ] = -1;
				m_unavailObjectiveLimits[ 0 ] = -1;
				m_unavailObjectiveLimits[ 1 ] = -1;
			}
			else if( m_strategy == StrategyPriority.Reinforce )
			{
				m_availObjectiveLimits[ 2 ] = 0;
				m_availObjectiveLimits[ 0 ] = 2;
				m_availObjectiveLimits[ 1 ] = 0;

				m_unavailObjectiveLimits[ 2 ] = 4;
				m_unavailObjectiveLimits[ 0 ] = 0;
				m_unavailObjectiveLimits[ 1 ] = 0;
			}
			else if( m_strategy == StrategyPriority.LastDitch )
			{
				m_availObjectiveLimits[ 2 ] = 4;
				m_availObjectiveLimits[ 0 ] = 1;
				m_availObjectiveLimits[ 1 ] = 0;

				m_unavailObjectiveLimits[ 2 ] = -1;
				m_unavailObjectiveLimits[ 0 ] = -1;
				m_unavailObjectiveLimits[ 1 ] = -1;
			}
			else	// Attack
			{
				m_availObjectiveLimits[ 2 ] = 3;
				m_availObjectiveLimits[ 0 ] = 1;
				m_availObjectiveLimits[ 1 ] = 1;

				m_unavailObjectiveLimits[ 2 ] = -1;
				m_unavailObjectiveLimits[ 0 ] = -1;
				m_unavailObjectiveLimits[ 1 ] = -1;
			}
		}
		/// <summary>
		/// Reads the counts left by FindAvailableUnits in this round.
		/// </summary>
		private int CalcUnitsWithAvailObjectives()
		{
			int num = 0;
			for( int i = 0; i < m_ai.AliveUnits.Count; ++i )
			{
				Unit u = m_ai.AliveUnits[ i ];
				if( ( u != null ) && ( u.AIAvailObjectiveCount > 0 ) )
				{
					num++;
				}
			}
			return num;
		}

		/// <summary>
		/// Returns null for Max; callers that check null skip such objectives.
		/// </summary>
		private List<AIObjective> GetObjectiveList( ObjectiveType objType )
		{
			switch( objType )
			{
				case ObjectiveType.Offense:
					return m_offense;
				case ObjectiveType.Defense:
					return m_defense;
				case ObjectiveType.Resources:
					return m_resources;
			}

			return null;			
		}
		/// <summary>
		/// Counts objectives of a type that have any available unit; used by DebugDisplay.
		/// </summary>
		private int AvailableObjectives( ObjectiveType objType )
		{
			List<AIObjective> objectiveList = GetObjectiveList( objType );
			
			int numAvailable = 0;
			for( int objIndex = 0; objIndex < objectiveList.Count; ++objIndex )
			{
				if( objectiveList[ objIndex ].AvailableUnits.Count > 0 )
					numAvailable++;
			}
			
			return numAvailable;
		}

		/// <summary>
		/// Rebuilds the unit's target list with one entry per distinct target of ranked, valid
		/// target objectives valid for it. Then it requests a target-search path over NavQuadTree
		/// and keeps that heuristic as the latest request.
		/// </summary>
		public void UpdateTargetData( Unit u )
		{
			if( ( u == null ) || !u.AIAllowMovement )
				return;

			u.AITargets.Clear();

			for( int objIndex = 0; objIndex < m_all.Count; ++objIndex )
			{
				AIObjective_Target obj = m_all[ objIndex ] as AIObjective_Target;
				if(( obj == null ) || (obj.Rank <= 0.0f) || !obj.IsValid() || !obj.IsValidUnit( u ) )
				{
					continue;
				}
				
				bool found = false;
				for( int targetIndex = 0; targetIndex < u.AITargets.Count; ++targetIndex )
				{
					if( u.AITargets[ targetIndex ].m_target == obj.Target )
					{
						found = true;
						break;
					}
				}
				
				if( !found )
				{
					u.AITargets.Add( new Unit.AITargetData( obj.Target ) );
				}
			}
			
			m_lastTargetSearchHeuristic = new Unit.PathHeuristic_TargetSearch( u );

			Pathfinder.Instance.RequestPath( ScreenPlayLevel.NavQuadTree, m_lastTargetSearchHeuristic );
		}

		private AIObjectiveList.ObjectiveType GetObjectiveType( AIObjective obj )
		{
			return obj.ObjectiveType;
		}

		/// <summary>
		/// False when no search was requested since Eval cleared the field.
		/// </summary>
		public bool IsWaitingForTargetSearch()
		{
			if( m_lastTargetSearchHeuristic == null )
				return false;
		
			return Pathfinder.Instance.IsPending( m_lastTargetSearchHeuristic );
		}

		/// <summary>
		/// Does nothing while the latest search is pending. Otherwise it rebuilds target data for
		/// each movable unit targeting this enemy, and each rebuild replaces the latest request.
		/// </summary>
		public void TargetSearchUpdate( Unit enemy )
		{
			// Wait until search is complete
			if( ( m_lastTargetSearchHeuristic != null ) && Pathfinder.Instance.IsPending( m_lastTargetSearchHeuristic ))
			{
				return;
			}

			// Update target data for any Unit with enemy as a target
			for( int i = 0; i < m_ai.AliveUnits.Count; ++i )
			{	
				Unit u = m_ai.AliveUnits[ i ];
				if( ( u == null ) || !u.AIAllowMovement )
					continue;

				bool found = false;
				for( int targetIndex = 0; targetIndex < u.AITargets.Count; ++targetIndex )
				{
					if( u.AITargets[ targetIndex ].m_target == enemy )
					{
						found = true;
						break;
					}
				}

				if( found )
				{
					UpdateTargetData( u );
				}
			}
		}
		
		/// <summary>
		/// Needs an exact runtime type match, so subclasses of aiObjClass are not counted.
		/// </summary>
		private int GetNumObjectivesOfType( ObjectiveType category, System.Type aiObjClass, bool bAvailOnly )
		{
			List<AIObjective> list = GetObjectiveList( category );
			if( list == null || (aiObjClass == null))
			{
				return 0;
			}
			
			int num = 0;
			for( int i = 0; i < list.Count; i++ )
			{
				if( list[ i ].IsValid() )
				{
					if( list[ i ].GetType() == aiObjClass)
					{
						if( !bAvailOnly || list[ i ].AvailableUnits.Count > 0)
						{
							num++;
						}
					}
				}
			}
			
			return num;
		}

		/// <summary>
		/// Keeps Execute free of duplicates; the Contains check is linear in the list length.
		/// </summary>
		private void AddObjectiveToExecute( AIObjective objective )
		{
			if( ( objective == null ) || m_execute.Contains( objective ))
				return;
			
			m_execute.Add( objective );
		}

		/// <summary>
		/// Stacks screen text 20 pixels apart from y = 60 at x = 20, converted to world
		/// coordinates. It then labels each target objective at its target and lists active
		/// objectives with their unit and stage. Lines and boxes connect that unit to each of its
		/// AI targets.
		/// </summary>
		public void DebugDisplay()
		{
			int yOffset = 60;
			Overlay.Instance.DrawText2D(Overlay.Channel_Default, World.Instance.Camera.ScreenToWorld( 20, yOffset ), "Difficulty: " + TBSOptionsCampaign.Instance.Difficulty.ToString(), Color.White);
			yOffset += 20;
			Overlay.Instance.DrawText2D(Overlay.Channel_Default, World.Instance.Camera.ScreenToWorld( 20, yOffset ), "Strategy: " + m_strategy.ToString(), Color.White);
			yOffset += 20;
			for( int i = 0; i < (int) ObjectiveType.Max; ++i )
			{
				Overlay.Instance.DrawText2D(Overlay.Channel_Default, World.Instance.Camera.ScreenToWorld( 20, yOffset ), m_objPriorityByType[ i ].ToString() + ": " + AvailableObjectives( m_objPriorityByType[ i ] ).ToString() + " (" + m_availObjectiveLimits[ (int) m_objPriorityByType[ i ] ] + ")", Color.White);
				yOffset += 20;
			}
			
			// Display current objectives
			for( int i = 0; i < m_all.Count; ++i )
			{
				AIObjective obj = m_all[ i ];
				
				Vector2 objPos = Vector2.Zero;
				AIObjective_Target objTarget = obj as AIObjective_Target;
				if( objTarget != null )
				{
					objPos = objTarget.TargetPosition;
					Overlay.Instance.DrawText2D(Overlay.Channel_Default, objPos + Vector2.UnitY * 2.0f, obj.DebugName + ": " + obj.AssignedUnits.Count.ToString() + "/" + obj.AvailableUnits.Count.ToString(), Color.White, "ConsoleSmall");
					
					// Color follows position in the sorted m_all: with 5 objectives, index 2 is
					// 0.4 of the way from white to red.
					Color priorityColor = Color.Lerp( Color.White, Color.Red, (float)i / (float) m_all.Count );
					Overlay.Instance.DrawText2D( Overlay.Channel_Default, objPos, obj.Rank.ToString(), priorityColor, "ConsoleSmall" );
				}

				if( ( obj.Stage != AIObjective.UnitStage.Invalid )
					&& ( obj.Stage != AIObjective.UnitStage.Init )
					&& ( obj.Stage != AIObjective.UnitStage.Finished )
					&& ( obj.AssignedUnits.Count > 0 ) )
				{
					Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
					// Prefers the selected unit when it is assigned here, otherwise the first
					// assigned unit.
					if( ( u == null ) || ( !obj.AssignedUnits.Contains( u ) ) )
					{
						u = obj.AssignedUnits[ 0 ];
					}
					
					Color objColor = Color.Purple;
					string availableString = "UNavailable";
					if( obj.AvailableUnits.Contains( u ) )
					{
						objColor = Color.Yellow;
						availableString = "Available";
					}
					
					Overlay.Instance.DrawText2D( Overlay.Channel_Default, World.Instance.Camera.ScreenToWorld( 20, yOffset ), u.ArchetypeName + ": " + obj.DebugName, objColor );
					yOffset += 20;

					Overlay.Instance.DrawText2D( Overlay.Channel_Default, World.Instance.Camera.ScreenToWorld( 20, yOffset ), availableString, objColor );
					yOffset += 20;
					
					Overlay.Instance.DrawText2D( Overlay.Channel_Default, World.Instance.Camera.ScreenToWorld( 20, yOffset ), obj.Stage.ToString(), objColor );
					
					// Overlay target objectives
					for( int targetIndex = 0; targetIndex < u.AITargets.Count; ++targetIndex )
					{
						objColor = Color.Green;
						// Targets of this objective show red if blocked, lime if available and
						// salmon otherwise. Other targets use the same scheme darkened halfway
						// toward black.
						if( ( objTarget != null ) && ( objTarget.Target == u.AITargets[ targetIndex ].m_target ) )
						{
							if( u.AITargets[ targetIndex ].m_bBlocked )
							{
								objColor = Color.Red;
							}
							else if( IsAvailableForTarget( u, u.AITargets[ targetIndex ].m_target ) )
							{
								objColor = Color.LimeGreen;
							}
							else
							{
								objColor = Color.LightSalmon;
							}
						}
						else
						{
							if( u.AITargets[ targetIndex ].m_bBlocked )
							{
								objColor = Color.Lerp( Color.Red, Color.Black, 0.5f );
							}
							else if( IsAvailableForTarget( u, u.AITargets[ targetIndex ].m_target ) )
							{
								objColor = Color.Lerp( Color.YellowGreen, Color.Black, 0.5f );
							}
							else
							{
								objColor = Color.Lerp( Color.Purple, Color.Black, 0.5f );
							}
						}
						
						Overlay.Instance.DrawBox2D( Overlay.Channel_Default, u.AITargets[ targetIndex ].m_target.GetPos( ) - ( Vector2.One * 0.5f ), u.AITargets[ targetIndex ].m_target.GetPos( ) + ( Vector2.One * 0.5f ), objColor );
						Overlay.Instance.DrawLine( Overlay.Channel_Default, u.Position, u.AITargets[ targetIndex ].m_target.GetPos( ), objColor );
 					}
				}
			}
		}
	}
}
