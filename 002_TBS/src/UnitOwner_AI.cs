/*
 * Drives a computer-controlled army through each turn as a two-stage state machine. PreStartTurn
 * resets the objective cursor, works out how many spawn orders to spend, evaluates objectives and
 * starts the Buildings stage, where UpdateBuildings may buy one unit at the summon shrine nearest
 * the enemy centroid. UpdatePhase then switches to the Units stage, assigns objectives and steps a
 * cursor (m_curObjective, m_curObjectiveUnit) through the Execute list, updating one unit per call
 * until nothing is left or no unit can act. Game events such as damage, spawns, removals, skulls
 * and finished actions add or drop objectives and raise flags that UpdatePhase handles once no
 * unit is mid-update. Remote owners skip most of this and mirror the screen's selection.
 */
namespace TBS
{
    using AngelXNA.Level;
    using AngelXNA.Infrastructure;
    using AngelXNA;
    using AngelXNA.Actors;
    using AngelXNA.Util;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;

    using FarseerPhysics.Dynamics.Contacts;
    using FarseerPhysics.Collision.Shapes;
    using Microsoft.Xna.Framework.Input;
    using TBS.ScriptCommands;

    public class UnitOwner_AI : UnitOwner
    {
        /// <summary>
        /// Seconds UpdatePhase waits after selecting a shrine before buying, as returned by
        /// GetSelectUnitDelay; the fast setting removes the wait.
        /// </summary>
        private static readonly float SELECT_UNIT_DELAY_NORMAL = 1.0f;
        private static readonly float SELECT_UNIT_DELAY_FAST = 0.0f;

        /// <summary>
        /// Position of this owner in the host player's AIUnitOwners list, taken at construction;
        /// stays -1 when there is no host player.
        /// </summary>
        private int m_tbsHostIndex = -1;

        enum UpdateState
        {
            Units,     // update objectives
            Buildings, // update buildings to spawn
        }

        /// <summary>
        /// Index into m_buildings of the shrine chosen this turn; -1 means UpdateBuildings has not
        /// picked one yet, and PreStartTurn resets it to that.
        /// </summary>
        private int m_curBldgIndex;
        protected AIObjectiveList m_objectives;

        public AIObjectiveList AIObjectives
        {
            get
            {
                return m_objectives;
            }
        }

        /// <summary>
        /// Pending-work flags consumed by UpdatePhase: assignment is requested every PreStartTurn,
        /// while resort and reassignment are raised by events and only run when m_updatingUnit is
        /// null.
        /// </summary>
        private bool m_bAssignObjectives;
        private bool m_bReassignObjectives;
        private bool m_bResortObjectives;

        /// <summary>
        /// Cursor into m_objectives.Execute and into that objective's AssignedUnits; an objective
        /// index outside Execute means all objective work for the turn is done.
        /// </summary>
        private int m_curObjective;
        private int m_curObjectiveUnit;

        /// <summary>
        /// Seconds left before UpdatePhase resumes; it counts down by frame time and blocks all
        /// other AI work while positive.
        /// </summary>
        private float m_selectTimer;

        /// <summary>
        /// Unit being driven by UpdateObjectives at the moment; it is null between units, which is
        /// when resorting or reassigning is allowed.
        /// </summary>
        private Unit m_updatingUnit;
        private UpdateState m_updateState;

        /// <summary>
        /// Recomputed by GetSpawnOrderCount on each locally run PreStartTurn and decremented per
        /// purchase; zero stops UpdateBuildings from buying.
        /// </summary>
        private int m_spawnOrderCount; // number of units to spawn

        /// <summary>
        /// Set once a Winter Goddess joins this army; StartTurn then queues her spell.
        /// </summary>
        private bool m_bWinterGoddessSpell;

        /// <summary>
        /// When set, UpdatePhase returns right after the base phase, so the AI issues no orders;
        /// OnToggleAIKey flips it.
        /// </summary>
        private bool m_debugAI;

        public bool DisableAvoidLedges { get; set; }

        public int TBSHostIndex
        {
            get { return m_tbsHostIndex; }
            set { m_tbsHostIndex = value; }
        }

        public float LastOrderStopTime { get; set; }
        public bool WasConvertedSpecialEmblemPlayer { get; set; }

        /// <summary>
        /// Builds the objective list first, then ties this owner to the host's network gamer and,
        /// when a host player exists, appends it to that player's AIUnitOwners so TBSHostIndex
        /// equals its position there (the first AI added gets 0).
        /// </summary>
        public UnitOwner_AI(int mapPlacement, UnitArchetype.TeamColor army)
            : base(mapPlacement, army, -1)
        {
            m_objectives = new AIObjectiveList(this);

            NetGamer = World.Instance.NetGameManager.GetHost();
            this.m_tbsPlayer = TBSPlayerList.Instance.GetHostPlayer();
            if (m_tbsPlayer != null)
            {
                m_tbsHostIndex = m_tbsPlayer.AIUnitOwners.Count;
                m_tbsPlayer.AIUnitOwners.Add(this);
            }
        }

        /// <summary>
        /// Remote owners report whatever the play screen has selected. Locally the answer comes
        /// from the current cursor, else from a look-ahead of GetNextObjective on local copies
        /// starting at -1 (so scanning from the first objective) that leaves the real cursor
        /// untouched, else the first alive unit, else null.
        /// </summary>
        public override Unit GetSelectedUnit()
        {
            if (this.IsRemote == true)
            {
                var screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                return screen == null ? null : screen.GetSelectedUnit();
            }
            // If we are currently executing an objective,
            // return it.
            if (m_curObjective >= 0 && m_curObjective < m_objectives.Execute.Count)
            {
                if (m_curObjectiveUnit >= 0 && m_curObjectiveUnit < m_objectives.Execute[m_curObjective].AssignedUnits.Count)
                {
                    return m_objectives.Execute[m_curObjective].AssignedUnits[m_curObjectiveUnit];
                }
            }

            int nextObjectiveIndex = -1;
            int nextObjectiveUnitIndex = -1;

            GetNextObjective(ref nextObjectiveIndex, ref nextObjectiveUnitIndex);

            if (nextObjectiveIndex >= 0 && nextObjectiveIndex < m_objectives.Execute.Count)
            {
                if (nextObjectiveUnitIndex >= 0 && nextObjectiveUnitIndex < m_objectives.Execute[nextObjectiveIndex].AssignedUnits.Count)
                {
                    return m_objectives.Execute[nextObjectiveIndex].AssignedUnits[nextObjectiveUnitIndex];
                }
            }

            // otherwise return any alive unit
            if (m_aliveUnits.Count > 0)
            {
                return m_aliveUnits[0];
            }

            return null;
        }

        /// <summary>
        /// Only a local owner builds and starts its objective list here.
        /// </summary>
        public override void JoinGame()
        {
            base.JoinGame();
            if (IsRemote == false)
            {
                InitObjectives();
                m_objectives.StartGame();
            }
        }

        /// <summary>
        /// Seeds the objective list at game start: a shogun-awakening objective, one objective per
        /// hauntable building, skull and UnitItem on the territory map, one per alive opponent
        /// unit, and one heal objective per own unit below full health. Each actor is tested as
        /// Building, then Skull, then UnitItem, so it yields at most one objective.
        /// </summary>
        protected virtual void InitObjectives()
        {
            // one time strategic objectives; these will not spawn units

            m_objectives.Add(new AIObjective_AwakenShogun(this));

            var map = Map.Instance.CurrentPage as TerritoryMap;
            if (map != null)
            {
                for (int actorIndex = 0; actorIndex < map.AllActors.Count; ++actorIndex)
                {
                    // building targets
                    var bldg = map.AllActors[actorIndex] as Building;
                    if (bldg != null)
                    {
                        if (bldg.IsHauntable())
                        {
                            m_objectives.Add(new AIObjective_Building(this, bldg));
                        }
                    }
                    else
                    {
                        // skulls
                        var skull = map.AllActors[actorIndex] as Skull;
                        if (skull != null)
                        {
                            m_objectives.Add(new AIObjective_PickUpSkull(this, skull));
                        }
                        else
                        {
                            // sake
                            var itemSake = map.AllActors[actorIndex] as UnitItem;
                            if (itemSake != null)
                            {
                                m_objectives.Add(new AIObjective_PickUpSake(this, itemSake));
                            }
                        }
                    }
                }
            }

            // enemy units will be figured out on PreStartTurn
            // spawned units will be added ondemand

            // setup enemy targets
            for (int opponentIndex = 0; opponentIndex < m_opponents.Count; ++opponentIndex)
            {
                var opponent = m_opponents[opponentIndex];
                // Null opponent slots are skipped; EvalObjectives later adds enemy objectives for
                // any enemy not yet targeted.
                if (opponent != null)
                {
                    for (int enemyIndex = 0; enemyIndex < opponent.AliveUnits.Count; ++enemyIndex)
                    {
                        var unit = opponent.AliveUnits[enemyIndex];
                        m_objectives.Add(new AIObjective_Enemy(this, unit));
                    }
                }
            }

            // setup ally healing targets
            for (int allyIndex = 0; allyIndex < m_aliveUnits.Count; ++allyIndex)
            {
                var unit = m_aliveUnits[allyIndex];
                if (unit.Health < unit.HealthMax)
                {
                    m_objectives.Add(new AIObjective_Heal(this, unit));
                }
            }

            m_objectives.StartGame();
        }

        public override void EndGame()
        {
            base.EndGame();
        }

        /// <summary>
        /// Runs before each turn: clears the unit in progress, the shrine choice and the objective
        /// index, and always requests a fresh assignment. Only a locally controlled turn computes
        /// spawn orders, evaluates objectives and enters the Buildings stage; otherwise
        /// m_updateState keeps its earlier value.
        /// </summary>
        public override void PreStartTurn()
        {
            base.PreStartTurn();
            LastOrderStopTime = 0.0f;

            m_updatingUnit = null;

            m_curBldgIndex = -1;
            m_curObjective = -1;

            m_bAssignObjectives = true;

            if (AIPreStartTurnIsRemote() == false)
            {
                m_spawnOrderCount = GetSpawnOrderCount();

                EvalObjectives();
                m_updateState = UpdateState.Buildings;
            }
        }

        /// <summary>
        /// True when this owner's turn is driven from elsewhere: a network game whose gamer is not
        /// local, or an async game that is replaying the turn log. For example, during async log
        /// playback this is true even for a local gamer.
        /// </summary>
        protected bool AIPreStartTurnIsRemote()
        {
            if (World.Instance.IsNetGame && m_netGamer != null && !m_netGamer.IsLocal)
            {
                return true;
            }

            return ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.IsPlaying;
        }

        /// <summary>
        /// Queues the Winter Goddess spell as a start-turn level spell when this army has had a
        /// Winter Goddess and the map's turn status lacks the WinterGoddessSpell flag. The first
        /// alive unit with that archetype casts it; with none alive nothing is queued.
        /// </summary>
        public override void StartTurn()
        {
            base.StartTurn();

            var territoryMap = Map.Instance.CurrentPage as TerritoryMap;
            if (m_bWinterGoddessSpell && territoryMap != null && (territoryMap.TurnStatus & TerritoryMap.TurnStatusFlags.WinterGoddessSpell) == 0)
            {
                Unit winterGoddess = null;
                for (int i = 0; i < this.AliveUnits.Count; ++i)
                {
                    if (this.AliveUnits[i] != null && this.AliveUnits[i].GetArchetype() is UnitArchetype_WinterGoddess)
                    {
                        winterGoddess = this.AliveUnits[i];
                        break;
                    }
                }

                if (winterGoddess != null)
                {
                    DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnActionCategory.LevelSpell, winterGoddess, winterGoddess.GetAction(UnitAction.Types.SPELL_WINTERGODDESS));
                }
            }
        }

        /// <summary>
        /// Clearing the unit in progress lets a pending resort or reassignment run on the next
        /// turn.
        /// </summary>
        public override void EndTurn(bool bExiting)
        {
            m_updatingUnit = null;

            base.EndTurn(bExiting);
        }

        /// <summary>
        /// Skips remote turns and turns with no orders left. Otherwise adds an enemy objective for
        /// each alive opponent unit that no existing AIObjective_Enemy already targets, found by a
        /// linear scan of All per enemy, then lets the list evaluate.
        /// </summary>
        protected virtual void EvalObjectives()
        {
            if (AIPreStartTurnIsRemote())
            {
                return;
            }

            int ordersAvail = ScreenPlayLevel.GetOrdersRemaining();
            if (ordersAvail <= 0)
            {
                return;
            }

            for (int opponentIndex = 0; opponentIndex < m_opponents.Count; ++opponentIndex)
            {
                var opponent = m_opponents[opponentIndex];
                for (int enemyIndex = 0; enemyIndex < opponent.AliveUnits.Count; ++enemyIndex)
                {
                    var enemy = opponent.AliveUnits[enemyIndex];

                    bool bFound = false;
                    for (int objectiveIndex = 0; objectiveIndex < m_objectives.All.Count; ++objectiveIndex)
                    {
                        var objFollow = m_objectives.All[objectiveIndex] as AIObjective_Enemy;
                        if (objFollow != null && objFollow.Enemy == enemy)
                        {
                            bFound = true;
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        m_objectives.Add(new AIObjective_Enemy(this, enemy));
                    }
                }
            }

            m_objectives.Eval();
        }

        /// <summary>
        /// Runs the list's full assignment, then moves the cursor to the first runnable unit.
        /// </summary>
        private void AssignObjectives()
        {
            if (IsRemote == true)
            {
                return;
            }

            m_objectives.Assign(true);

            // start executing objectives
            StartObjectives();
        }

        /// <summary>
        /// Resets the cursor to the start and advances it to the first valid objective whose
        /// assigned unit can still act; if none qualifies the cursor ends past Execute and
        /// UpdateObjectives reports completion.
        /// </summary>
        private void StartObjectives()
        {
            m_curObjective = -1;
            m_curObjectiveUnit = -1;
            GetNextObjective(ref m_curObjective, ref m_curObjectiveUnit);
        }

        /// <summary>
        /// Only raises a request; the work happens later in UpdatePhase once no unit is mid-update,
        /// so event handlers can call it while a unit is acting without disturbing that unit's
        /// update.
        /// </summary>
        public void ReassignObjectives()
        {
            if (IsRemote == true)
            {
                return;
            }
            m_bReassignObjectives = true;
        }

        /// <summary>
        /// Performs the deferred reassignment and restarts the cursor from the first objective.
        /// </summary>
        private void ReassignObjectivesInternal()
        {
            if (IsRemote == true)
            {
                return;
            }
            m_objectives.Reassign();

            // start executing objectives
            StartObjectives();
        }

        /// <summary>
        /// Re-sorts the objective list and restarts the cursor from the top.
        /// </summary>
        private void ResortObjectives()
        {
            if (IsRemote == true)
            {
                return;
            }

            m_objectives.Resort();

            // start executing objectives
            StartObjectives();
        }

        /// <summary>
        /// Returns true once this owner has nothing more to do in the phase. Checks run in order:
        /// the base phase, the debug switch and remoteness, then the selection delay, then the
        /// Buildings stage, which uses a call of its own. Decisions then wait while influence maps
        /// update or objectives await a target search, and at most one of assignment, resort or
        /// reassignment runs per call, assignment first.
        /// </summary>
        public override bool UpdatePhase(GameTime aTime)
        {
            if (base.UpdatePhase(aTime))
            {
                return true;
            }

            if (m_debugAI)
            {
                return false;
            }

            if (IsRemote == true)
            {
                return false;
            }

            float dt = (float)aTime.ElapsedGameTime.TotalSeconds;

            if (m_selectTimer > 0.0f)
            {
                m_selectTimer -= dt;
                return false;
            }

            if (m_updateState == UpdateState.Buildings)
            {
                // UpdateBuildings returns false only right after selecting a shrine and starting
                // the delay; the next pass buys and moves on to units.
                if (UpdateBuildings(dt) == true)
                {
                    m_updateState = UpdateState.Units;
                }
                return false;
            }

            // defer decision if influence maps are updating
            if (InfluenceMapManager.Instance.IsUpdatingMaps)
            {
                return false;
            }

            // defer decision if objectives are waiting for target search
            if (m_objectives.IsWaitingForTargetSearch() == true)
            {
                return false;
            }

            // Assignment ignores m_updatingUnit because it follows PreStartTurn, which has already
            // cleared it.
            if (m_bAssignObjectives == true)
            {
                AssignObjectives();
                m_bAssignObjectives = false;
            }
            else if (m_bResortObjectives && m_updatingUnit == null)
            {
                ResortObjectives();
                m_bResortObjectives = false;
            }
            else if (m_bReassignObjectives && m_updatingUnit == null)
            {
                ReassignObjectivesInternal();
                m_bReassignObjectives = false;
            }

            // While a speech scroll is showing, units keep updating but the phase is never
            // reported finished.
            if (SpeechScroll.IsActive)
            {
                UpdateObjectives(dt);
                return false;
            }

            // assume all objectives are completed, until
            // we prove otherwise
            return UpdateObjectives(dt);
        }

        /// <summary>
        /// Advances the current objective by one unit step per call. Returns true when the cursor
        /// is past the Execute list, or when a unit has just finished and ScreenPlayLevel reports
        /// that no unit can act; otherwise false.
        /// </summary>
        private bool UpdateObjectives(float dt)
        {
            if (m_curObjective < 0 || m_curObjective >= m_objectives.Execute.Count)
            {
                return true;
            }

            // We don't have control of the screens in the timeline tool so no worries there.
            World.Instance.GameManager.GetCurrentScreen();

            bool bDoneUnit = false;
            bool bDeferCurUnit = false;

            // handle objectives with 0 assigned units
            if (m_objectives.Execute[m_curObjective].AssignedUnits.Count == 0 || m_curObjectiveUnit >= m_objectives.Execute[m_curObjective].AssignedUnits.Count)
            {
                // An objective with no units, or a unit index past the end of its list, counts as
                // done so the cursor moves on.
                bDoneUnit = true;
            }
            else
            {
                m_updatingUnit = m_objectives.Execute[m_curObjective].AssignedUnits[m_curObjectiveUnit];
                bDoneUnit = m_objectives.Execute[m_curObjective].UpdateUnit(m_updatingUnit, dt);

                // If the finished unit still lists this objective, the cursor steps past it; if
                // not, the index is kept and GetNextObjective re-examines the same slot.
                if (bDoneUnit && m_curObjective < m_objectives.Execute.Count && m_curObjective >= 0)
                {
                    bDeferCurUnit = m_updatingUnit.AIObjectives.Contains(m_objectives.Execute[m_curObjective]);
                }
            }

            if (bDoneUnit == true)
            {
                m_updatingUnit = null;
                if (bDeferCurUnit == true)
                {
                    m_curObjectiveUnit++;
                }

                GetNextObjective(ref m_curObjective, ref m_curObjectiveUnit);
                if (ScreenPlayLevel.CanAnyUnitAct() == false)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Spends rice at one summon shrine and returns true when the Buildings stage is over. It
        /// exits at once below 100 rice, or with no opponent units, no buildings or no spawn orders
        /// left. The first call picks the shrine closest to the enemy centroid, selects it on
        /// screen, starts the select delay and returns false; the following call chooses and buys
        /// one archetype and returns true, so each turn buys at most one unit.
        /// </summary>
        private bool UpdateBuildings(float dt)
        {
            int opponentCount = GetOpponentAliveUnitCount();

            if (Rice < 100 ||
                opponentCount <= 0 ||
                m_buildings.Count <= 0 ||
                m_spawnOrderCount <= 0)
            {
                return true;
            }

            if (m_curBldgIndex < 0)
            {
                var bldg = GetClosestSummonShrine(GetEnemyCenter());
                if (bldg != null)
                {
                    m_curBldgIndex = m_buildings.IndexOf(bldg);
                    var screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                    screen.SelectObject(bldg);
                    SelectedActor.Instance.SetSelection(bldg);
                    m_selectTimer = GetSelectUnitDelay();
                    return false;
                }
                // No usable shrine, so the stage ends without buying.
                return true;
            }

            var smr = m_buildings[m_curBldgIndex] as SummonShrine;

            // figure out the spawn probabilities
            var archetypes = smr.GetPurchaseArchetypes(this);
            UnitArchetype archPurchase = null;

            // Integer division: with 7 opponent units the threshold is 3, so an army of 2 buys the
            // cheapest affordable archetype. With more than 5 units over the opponents, the branch
            // below picks the most expensive archetype whether or not it is affordable.
            if (m_aliveUnits.Count < opponentCount / 2)
            {
                // force the cheap and avilable units early in the game
                archPurchase = FindLowestCostArchetype(archetypes, true);
            }
            else if (m_aliveUnits.Count > opponentCount + 5)
            {
                // stop spending if we have way more than our opponents
                archPurchase = FindHighestCostArchetype(archetypes, false);
            }
            else
            {
                // Otherwise the least-fielded affordable archetype is favoured, unless counts are
                // within 2, when the most expensive affordable one is taken. Example: alive counts
                // 4, 1 and 3 give maxDiff 3, so the one with 1 is bought; counts 2, 1 and 2 give
                // maxDiff 1, so the priciest affordable one is bought.
                int maxDiff = 0;
                archPurchase = FindLowestCountArchetype(archetypes, out maxDiff);
                if (archPurchase != null && maxDiff <= 2)
                {
                    archPurchase = FindHighestCostArchetype(archetypes, true);
                }
            }

            // This rice check skips the purchase when the chosen archetype costs more than is
            // held, which is what holds spending back in the most-fielded branch.
            if (archPurchase != null && Rice >= archPurchase.m_purchaseCost)
            {
                Vector2 pos = smr.GetSpawnPosition();

                // FindSafePosition may move pos; nothing is bought if no free spot of unit radius
                // is found.
                if ((Map.Instance.CurrentPage as TerritoryMap).FindSafePosition(ref pos, null, Unit.COLLISION_RADIUS_WORLD))
                {
                    // A successful purchase uses one spawn order, issues the shrine's order and
                    // lets the shrine react to the new unit.
                    Unit u = BuyUnit(archPurchase, pos, smr);
                    if (u != null)
                    {
                        m_spawnOrderCount--;
                        ScreenPlayLevel.IssueOrders(smr);
                        smr.OnSpawn(u);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Spawn orders for the turn: the larger of o4, the orders per turn left over after one per
        /// alive unit, and o2, a bonus that grows as the army falls behind. o2 is 1 when even or
        /// ahead, 2 when down 1 to 2, 3 when down 3 to 4, 4 when down 5 to 7 and 5 beyond. Example:
        /// with 5 orders per turn, 2 own units and 6 enemies, o4 is 3 and diffUnits -4 gives o2 3,
        /// so 3 is returned.
        /// </summary>
        private int GetSpawnOrderCount()
        {
            int o2 = 0; // order bonus assigned by difference in alive units

            int o4 = 0;

            if (m_aliveUnits.Count < OrdersPerTurn)
            {
                o4 = OrdersPerTurn - m_aliveUnits.Count;
            }

            int diffUnits = m_aliveUnits.Count - GetOpponentAliveUnitCount();

            if (diffUnits > -1)
            {
                o2 = 1;
            }
            else if (diffUnits > -3)
            {
                o2 = 2;
            }
            else if (diffUnits > -5)
            {
                o2 = 3;
            }
            else if (diffUnits > -8)
            {
                o2 = 4;
            }
            else
            {
                o2 = 5;
            }

            return Math.Max(o4, o2);
        }

        /// <summary>
        /// Average position of all alive opponent units; the zero vector when there are none.
        /// </summary>
        private Vector2 GetEnemyCenter()
        {
            Vector2 pos = Vector2.Zero;
            int count = 0;
            for (int i = 0; i < m_opponents.Count; ++i)
            {
                var opponent = m_opponents[i];
                for (int j = 0; j < opponent.AliveUnits.Count; ++j)
                {
                    pos += opponent.AliveUnits[j].Position;
                    count++;
                }
            }

            if (count > 0)
            {
                pos /= count;
            }

            return pos;
        }

        /// <summary>
        /// Nearest summon shrine to pos by haunt position, ignoring shrines with AIDisableHaunt.
        /// Squared lengths keep the same order as distances without a square root; on a tie the
        /// earlier building wins.
        /// </summary>
        private SummonShrine GetClosestSummonShrine(Vector2 pos)
        {
            SummonShrine shrine = null;
            float bestDist = 0.0f;
            for (int i = 0; i < m_buildings.Count; ++i)
            {
                if (m_buildings[i] is SummonShrine && !((SummonShrine)m_buildings[i]).AIDisableHaunt)
                {
                    float dist = (m_buildings[i].GetHauntPosition() - pos).LengthSquared();
                    if (shrine == null || dist < bestDist)
                    {
                        shrine = m_buildings[i] as SummonShrine;
                        bestDist = dist;
                    }
                }
            }

            return shrine;
        }

        /// <summary>
        /// Cheapest archetype, optionally only among those the current rice covers; ties keep the
        /// earlier entry and an empty or fully filtered array gives null.
        /// </summary>
        private UnitArchetype FindLowestCostArchetype(UnitArchetype[] archetypes, bool bFilterNonBuyable)
        {
            UnitArchetype archPurchase = null;
            int cost = 0;

            for (int i = 0; i < archetypes.Length; ++i)
            {
                if (bFilterNonBuyable == false || Rice >= archetypes[i].m_purchaseCost)
                {
                    if (archPurchase == null || archetypes[i].m_purchaseCost < cost)
                    {
                        archPurchase = archetypes[i];
                        cost = archetypes[i].m_purchaseCost;
                    }
                }
            }
            return archPurchase;
        }

        /// <summary>
        /// Same scan as FindLowestCostArchetype, but keeps the most expensive entry.
        /// </summary>
        private UnitArchetype FindHighestCostArchetype(UnitArchetype[] archetypes, bool bFilterNonBuyable)
        {
            UnitArchetype archPurchase = null;
            int cost = 0;

            for (int i = 0; i < archetypes.Length; ++i)
            {
                if (bFilterNonBuyable == false || Rice >= archetypes[i].m_purchaseCost)
                {
                    if (archPurchase == null || archetypes[i].m_purchaseCost > cost)
                    {
                        archPurchase = archetypes[i];
                        cost = archetypes[i].m_purchaseCost;
                    }
                }
            }
            return archPurchase;
        }

        /// <summary>
        /// Returns the affordable archetype with the fewest alive units; maxDiff is the highest
        /// alive count among all archetypes minus that smallest count. When nothing is affordable
        /// the result is null and maxDiff equals the largest count.
        /// </summary>
        private UnitArchetype FindLowestCountArchetype(UnitArchetype[] archetypes, out int maxDiff)
        {
            UnitArchetype archPurchase = null;
            UnitArchetype archBiggest = null;
            int smallestCount = 0;
            int largestCount = 0;

            for (int i = 0; i < archetypes.Length; ++i)
            {
                int count = GetArchetypeAliveCount(archetypes[i]);

                if (archBiggest == null || count > largestCount)
                {
                    archBiggest = archetypes[i];
                    largestCount = count;
                }

                if (Rice >= archetypes[i].m_purchaseCost)
                {
                    if (archPurchase == null || count < smallestCount)
                    {
                        archPurchase = archetypes[i];
                        smallestCount = count;
                    }
                }
            }

            maxDiff = largestCount - smallestCount;

            return archPurchase;
        }

        /// <summary>
        /// Draws the objective list only when the Logic overlay channel is on and this owner is the
        /// screen's current player.
        /// </summary>
        public override void DebugDisplay()
        {
            if (Overlay.Instance.IsChannelEnabled(Overlay.Channel.Logic) == true)
            {
                if ((this as UnitOwner) == ScreenPlayLevel.GetPlayer())
                {
                    m_objectives.DebugDisplay();
                }
            }
        }

        /// <summary>
        /// Moves an objective-and-unit cursor forward from the given position, negative values
        /// meaning the start. It skips objectives that are invalid or have no units, and within an
        /// objective skips units that cannot be issued orders or, when CheckActionCount is set,
        /// have used all their actions. The unit index restarts at 0 for each new objective, and if
        /// nothing qualifies the objective index ends at Execute.Count.
        /// </summary>
        private void GetNextObjective(ref int curObjectiveIndex, ref int curUnitIndex)
        {
            int i = curObjectiveIndex;
            int j = curUnitIndex;

            if (i < 0)
            {
                i = 0;
            }

            if (j < 0)
            {
                j = 0;
            }

            while (i < m_objectives.Execute.Count)
            {
                var objective = m_objectives.Execute[i];
                if (objective.IsValid() && objective.AssignedUnits.Count > 0)
                {
                    while (j < objective.AssignedUnits.Count &&
                        ((objective.CheckActionCount == true && objective.AssignedUnits[j].ActionCount >= objective.AssignedUnits[j].ActionsPerRound) ||
                         ScreenPlayLevel.CanBeIssuedOrders(objective.AssignedUnits[j]) == false))
                    {
                        j++;
                    }

                    if (j < objective.AssignedUnits.Count)
                    {
                        break;
                    }
                }

                i++;
                j = 0;
            }

            curObjectiveIndex = i;
            curUnitIndex = j;
        }

        /// <summary>
        /// Reacts when a unit finishes an action. Order-management actions are ignored. For other
        /// actions by the unit the cursor points at, a target objective only reacts to its own
        /// action type; then a ResortOnComplete objective requests a resort, or else a
        /// ReassignOnComplete objective that is no longer valid requests reassignment.
        /// </summary>
        public override void OnActionExit(Unit u, UnitAction.Types actionType)
        {
            // we don't care about these unit actions 
            switch (actionType)
            {
                case UnitAction.Types.ORDER_ISSUE:
                case UnitAction.Types.ORDER_DEACTIVATE:
                case UnitAction.Types.ORDER_CANCEL:
                    {

                    }
                    break;
                default:
                    {
                        // check current objective and unit
                        if (m_curObjective >= 0 && m_curObjective < m_objectives.Execute.Count &&
                            m_objectives.Execute[m_curObjective].AssignedUnits.Count > 0 &&
                            m_curObjectiveUnit >= 0 && m_curObjectiveUnit < m_objectives.Execute[m_curObjective].AssignedUnits.Count &&
                            m_objectives.Execute[m_curObjective].AssignedUnits[m_curObjectiveUnit] == u)
                        {
                            var aiTargetObjective = m_objectives.Execute[m_curObjective] as AIObjective_Target;
                            if (aiTargetObjective != null && aiTargetObjective.Action != actionType)
                            {
                                return;
                            }

                            if (m_objectives.Execute[m_curObjective].ResortOnComplete == true)
                            {
                                m_bResortObjectives = true;
                            }
                            else
                            {
                                if (m_objectives.Execute[m_curObjective].ReassignOnComplete == true && m_objectives.Execute[m_curObjective].IsValid() == false)
                                {
                                    ReassignObjectives();
                                }
                            }
                        }
                    }
                    break;
            }
        }

        protected override void OnUnitDeath(Unit u)
        {
        }

        /// <summary>
        /// Keeps one heal objective per damaged unit, checked by a linear scan of All. A resort is
        /// requested only if some Fox Monk in this army still has actions left this round, as
        /// CanHeal reports.
        /// </summary>
        public override void OnUnitDamaged(Unit u)
        {
            if (IsRemote == true)
            {
                return;
            }

            bool bFound = false;

            for (int i = 0; i < m_objectives.All.Count; ++i)
            {
                var objHeal = m_objectives.All[i] as AIObjective_Heal;
                if (objHeal != null && objHeal.DamagedUnit == u)
                {
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
            {
                m_objectives.Add(new AIObjective_Heal(this, u));
            }

            if (CanHeal())
            {
                m_bResortObjectives = true;
            }

        }

        private bool CanHeal()
        {
            for (int i = 0; i < m_aliveUnits.Count; ++i)
            {
                var unit = m_aliveUnits[i];
                if (unit.ActionCount < unit.ActionsPerRound && unit.GetArchetype() is UnitArchetype_FoxMonk)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Under a ShogunOfTheDead general each spawned unit is powered up; each spawn also
        /// requests reassignment so the new unit can be given objectives.
        /// </summary>
        protected override void OnUnitSpawned(Unit u)
        {
            if (IsRemote == true)
            {
                return;
            }

            if (m_general != null && m_general.GetArchetype() is UnitArchetype_ShogunOfTheDead)
            {
                u.PowerUpDemon();
            }

            ReassignObjectives();
        }

        /// <summary>
        /// Adds the ability objectives tied to a monk's archetype, and for a Winter Goddess arms
        /// the start-of-turn spell. Other archetypes add nothing.
        /// </summary>
        protected override void OnUnitAdded(Unit u)
        {
            if (IsRemote == true || u == null)
            {
                return;
            }

            if (u.GetArchetype() is UnitArchetype_CrowMonk)
            {
                m_objectives.Add(new AIObjective_Gust(this, u));
                m_objectives.Add(new AIObjective_StealRice(this, u));
                m_objectives.Add(new AIObjective_Invisibility(this, u));
                m_objectives.Add(new AIObjective_Typhoon(this, u));
            }
            else if (u.GetArchetype() is UnitArchetype_SalamanderMonk)
            {
                m_objectives.Add(new AIObjective_SummonOni(this, u));
                m_objectives.Add(new AIObjective_LightningShield(this, u));
                m_objectives.Add(new AIObjective_GodOfLightning(this, u));
            }
            else if (u.GetArchetype() is UnitArchetype_FoxMonk)
            {
                m_objectives.Add(new AIObjective_PurifySkull(this, u));
                m_objectives.Add(new AIObjective_Bless(this, u));
                m_objectives.Add(new AIObjective_Resurrect(this, u));
            }
            else if (u.GetArchetype() is UnitArchetype_TanukiMonk)
            {
                m_objectives.Add(new AIObjective_Teleport(this, u));
                m_objectives.Add(new AIObjective_IcePuddle(this, u));
                m_objectives.Add(new AIObjective_Taunt(this, u));
                m_objectives.Add(new AIObjective_StoneForm(this, u));
            }
            else if (u.GetArchetype() is UnitArchetype_WinterGoddess)
            {
                m_bWinterGoddessSpell = true;
            }
        }

        /// <summary>
        /// Drops each objective whose AssociatedUnit is the removed unit, then requests
        /// reassignment. i is stepped back after each removal so the entry that moves into that
        /// slot is still checked.
        /// </summary>
        protected override void OnUnitRemoved(Unit u)
        {
            // remove unit objectives only
            for (int i = 0; i < m_objectives.All.Count; ++i)
            {
                var objective = m_objectives.All[i];
                if (objective.AssociatedUnit == u)
                {
                    m_objectives.Remove(objective);
                    i--;
                }
            }

            ReassignObjectives();
        }

        /// <summary>
        /// Only skulls of another team become pickup targets.
        /// </summary>
        public override void OnSkullCreate(Skull s)
        {
            if (IsRemote == true)
            {
                return;
            }

            if (s.Team != TeamColor)
            {
                m_objectives.Add(new AIObjective_PickUpSkull(this, s));
            }
        }

        /// <summary>
        /// Removes any pickup objective for the destroyed skull, again stepping i back after each
        /// removal, then requests reassignment.
        /// </summary>
        public override void OnSkullDestroy(Skull s)
        {
            for (int i = 0; i < m_objectives.All.Count; ++i)
            {
                var objSkull = m_objectives.All[i] as AIObjective_PickUpSkull;
                if (objSkull != null && objSkull.Skull == s)
                {
                    m_objectives.Remove(objSkull);
                    i--;
                }
            }

            ReassignObjectives();
        }

        /// <summary>
        /// Sum of alive units over all opponents.
        /// </summary>
        public int GetOpponentAliveUnitCount()
        {
            int count = 0;
            for (int i = 0; i < m_opponents.Count; ++i)
            {
                count += m_opponents[i].AliveUnits.Count;
            }
            return count;
        }

        /// <summary>
        /// Team for this AI in team mode; -1 outside team mode or without a host player. The first
        /// (2 minus players on team 0) AIs in the host's list go to team 0, and later ones go to
        /// team 1 if it has fewer than two players. Example: one player on each team gives 1 and 1,
        /// so host index 0 joins team 0 and index 1 joins team 1.
        /// </summary>
        public override int GetTeamNumber()
        {
            var player = TBSPlayerList.Instance.GetHostPlayer();
            if (player == null || !ScreenPlayLevel.IsTeamMode())
            {
                return -1;
            }

            int hostIndex = player.AIUnitOwners.IndexOf(this);
            int count1 = TBSPlayerList.Instance.GetNumPlayersOnTeam(0);
            int count2 = TBSPlayerList.Instance.GetNumPlayersOnTeam(1);

            int extraAI1 = 2 - count1;
            int extraAI2 = 2 - count2;

            if (extraAI1 > 0 && hostIndex < extraAI1)
            {
                return 0;
            }
            else if (extraAI2 > 0 && hostIndex >= extraAI1)
            {
                return 1;
            }

            return -1;
        }

        public float GetSelectUnitDelay()
        {
            if (TBSOptionsCampaign.Instance.AISpeed == TBSOptionsCampaign.AISpeedType.Fast)
            {
                return SELECT_UNIT_DELAY_FAST;
            }

            return SELECT_UNIT_DELAY_NORMAL;
        }

        /// <summary>
        /// Key callback that switches the AI debug pause on and off.
        /// </summary>
        private void OnToggleAIKey(object o, Keys k)
        {
            m_debugAI = !m_debugAI;
        }

        /// <summary>
        /// Fast speed follows the campaign AI speed option but is off while a game script runs.
        /// </summary>
        public override bool ShouldUseFastSpeed()
        {
            return TBSOptionsCampaign.Instance.AISpeed == TBSOptionsCampaign.AISpeedType.Fast
                && !ScreenPlayLevel.IsRunningGameScript;
        }
    }
}
