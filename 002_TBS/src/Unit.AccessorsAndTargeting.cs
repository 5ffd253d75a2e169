/*
 * Sets up a unit's animation states and answers questions about its orders, movement, targeting
 * and miss chances. SetupGeneralAnimStateMachine wraps most states already registered in m_animSM,
 * pairing each with a new sword clip. The AI methods forward movement requests to m_boid and read
 * path status back from it. CanAttackThruCollision and TestGustCollision test line of sight with
 * ray casts and spirit walls, and store the result per target in m_canAttackThruCollisionCache, a
 * dictionary the two methods share. SetTargetingState uses the miss chance from GetMissPercent to
 * show or remove a miss bubble, and changes the unit's size and render layer when its targeting
 * state changes.
 */
using System.Xml.Serialization;
using System.Linq;

using Microsoft.Xna.Framework;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.AI;
using AngelXNA.Level;
using AngelXNA.PlacementTool;
using AngelXNA.Net;
using AngelXNA.Messaging;

using AngelXNA.Util;

using TBS.GameState;


namespace TBS
{
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    {
        /// <summary>
        /// Replaces the base animation states with chooser wrappers. It must run after m_animSM
        /// already holds the base states: each ReplaceState call reads the old state with GetState,
        /// and that call runs before the replacement because it is an argument. The old state is
        /// kept as a second option beside the new sword clip.
        /// </summary>
        protected void SetupGeneralAnimStateMachine()
        {
            // One scratch variable is reused for every new state. Each new state is passed to the
            // state machine before State is reassigned, so reusing it loses nothing.
            AnimState State = null;

            State = new AnimState_Idle("IDLE_1_Sword");
            State.SetOwner(m_animSM);
            // GetState("idle") still returns the old idle state here, because arguments are
            // evaluated before ReplaceState swaps it. The default is set by name afterwards, so it
            // resolves to the wrapper.
            m_animSM.ReplaceState("idle", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("idle")));
            m_animSM.SetDefaultState("idle");

            State = new AnimState_Idle("ACTIVATED_AP_1_Sword");
            State.SetOwner(m_animSM);
            m_animSM.ReplaceState("idle_activated_AP", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("idle_activated_AP")));

            State = new AnimState_PlayCustom("Select_bump_idle_1_Sword");
            State.SetOwner(m_animSM);
            m_animSM.ReplaceState("select_idle", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("select_idle")));

            State = new AnimState_PlayCustom("Select_bump_neutral_1_Sword");
            State.SetOwner(m_animSM);
            m_animSM.ReplaceState("select_neutral", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("select_neutral")));

            State = new AnimState_PlayCustom("ATTACK_targeting_1_Sword");
            State.SetOwner(m_animSM);
            m_animSM.ReplaceState("select_activated", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("select_activated")));

            State = new AnimState_AttackRush("ATTACK_rush_1_Sword");
            State.SetOwner(m_animSM);
            m_animSM.ReplaceState("attack_rush", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("attack_rush")));

            State = new AnimState_PlayCustomSynced("CUTSCENE_talking_unit_1_sword");
            // The talk clip loops until another state is requested, because Looping is set.
            State.Looping = true;
            State.SetOwner(m_animSM);
            m_animSM.ReplaceState("talk", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("talk")));

            State = new AnimState_PlayCustom("ATTACK_hit_1_Sword");
            State.SetOwner(m_animSM);
            // After the hit clip plays, the state machine chains into "targeting_loop", which
            // keeps the unit in its targeting pose after it strikes.
            State.NextStateName = "targeting_loop";
            m_animSM.ReplaceState("attack_hit", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("attack_hit")));

            State = new AnimState_PlayCustom("ATTACK_targeting_1_Sword");
            State.SetOwner(m_animSM);
            State.NextStateName = "targeting_loop";
            m_animSM.ReplaceState("targeting", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("targeting")));

            State = new AnimState_Idle("targeting_LOOP_1_Sword");
            State.SetOwner(m_animSM);
            m_animSM.ReplaceState("targeting_loop", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("targeting_loop")));

            State = new AnimState_PlayCustom("ATTACK_targeting_1_Sword");
            State.SetOwner(m_animSM);
            State.NextStateName = "targeting_loop";
            m_animSM.ReplaceState("target_counter_attack", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("target_counter_attack")));

            // An empty exit clip name is passed here, so the haunt state has an enter clip and a
            // loop clip only.
            State = new AnimState_PlayStagedLoop("Haunt_Enter_1_Sword", "Haunt_Loop_1_Sword", "");
            State.SetOwner(m_animSM);
            m_animSM.ReplaceState("haunt", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("haunt")));

            AnimState_PlayCustom hitSleepingState = new AnimState_PlayCustom("HIT_sleeping");
            hitSleepingState.SetOwner(m_animSM);
            // Unlike the other states, "hit" passes the existing state twice plus a third state, a
            // sleeping hit. This uses the chooser's three-argument form with no new sword clip.
            m_animSM.ReplaceState("hit",new AnimState_GeneralSwordChooser(m_animSM.GetState("hit"),
                                                                          m_animSM.GetState("hit"),
                                                                          hitSleepingState));

            State = new AnimState_PlayCustom("HIT_1_1_Sword");
            State.SetOwner(m_animSM);
            State.NextStateName = "targeting_loop";
            m_animSM.ReplaceState("hit_counter", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("hit_counter")));

            State = new AnimState_PlayCustom("Eat_Skull_1_Sword");
            State.SetOwner(m_animSM);
            m_animSM.ReplaceState("eat_skull", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("eat_skull")));

            State = new AnimState_PlayCustom("Potion_Drink_1_Sword");
            State.SetOwner(m_animSM);
            m_animSM.ReplaceState("drink_potion", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("drink_potion")));

            // Builds a move loop from three clips: enter, loop and exit. Its Name is set to
            // "loco_AP" to match the slot it replaces.
            AnimState_PlayStagedLoop generalLocoAPState = new AnimState_PlayStagedLoop("Move_Enter_AP_1_Sword",
                                                                                       "Move_Loop_AP_1_Sword",
                                                                                       "Move_Exit_AP_1_Sword");
            generalLocoAPState.SetOwner(m_animSM);
            generalLocoAPState.Name = "loco_AP";

            // Takes the existing "loco_AP" state before it is replaced. If that state is not an
            // AnimState_PlayStagedLoop, the `as` cast yields null.
            AnimState_PlayStagedLoop generalLocoState = (m_animSM.GetState("loco_AP") as AnimState_PlayStagedLoop);

            (m_animSM as UnitAnimSM).SetGeneralLocoAPStates(generalLocoAPState, generalLocoState);

            // The same two states were just given to UnitAnimSM. m_animSM must be a UnitAnimSM, or
            // the `as` cast on the line above yields null and the call throws.
            m_animSM.ReplaceState("loco_AP", new AnimState_GeneralSwordChooser(generalLocoAPState,
                                                                                generalLocoState));

            State = new AnimState_NoInterrupt("Cheer_onesword");
            State.SetOwner(m_animSM);
            AnimState alternateState = new AnimState_NoInterrupt("Cheer_twosword");
            alternateState.SetOwner(m_animSM);
            // The cheer wrapper is built from two new clips, one-sword and two-sword, and does not
            // keep the previous "cheer" state.
            m_animSM.ReplaceState("cheer", new AnimState_GeneralSwordChooser(State,alternateState));

            State = new AnimState_PlayCustomSynced("CUTSCENE_talking_unit_sleeping");
            State.Looping = true;
            // AddState registers a new name, not a replacement, so "talk_sleeping" has no earlier
            // state to wrap.
            m_animSM.AddState("talk_sleeping", State);

            State = new AnimState_PlayCustom("put_away_weapon_1_Sword");
            State.SetOwner(m_animSM);
            State.NextStateName = "idle_activated_noAP";
            m_animSM.ReplaceState("put_away_weapon", new AnimState_GeneralSwordChooser(State, m_animSM.GetState("put_away_weapon")));


            State = new AnimState_PlayStagedLoop("Sleep_into_wince", "Sleep_wince", "");
            State.SetOwner(m_animSM);
            // As with "hit", the old wince state fills the first two positions and the new
            // sleep-wince staged loop is the third option.
            m_animSM.ReplaceState("wince", new AnimState_GeneralSwordChooser(m_animSM.GetState("wince"),
                                                                               m_animSM.GetState("wince"),
                                                                               State));


            State = new AnimState_PlayCustom("Jump");
            State.Looping = false;
            m_animSM.AddState("Jump", State);
            // NextStateName is set after AddState. It still takes effect because the state machine
            // holds a reference to this same object.
            State.NextStateName = "idle";

            // Charging skull power up animation
            State = new AnimState_NoInterrupt("HP_Charge");
            m_animSM.AddState("charge", State);

            // Death is replaced outright, with no chooser, so every unit uses the same "Death"
            // clip.
            State = new AnimState_Dead("Death");
            m_animSM.ReplaceState("death", State);

            State = new AnimState_PlayCustomHold("Death_Return_to_head");
            m_animSM.AddState("death_keep_head", State);

            State = new AnimState_Dead("Death_Ledge");
            m_animSM.AddState("death_ledge", State);

            State = new AnimState_PlayCustomHold("Death_Ledge_Return_to_head");
            m_animSM.AddState("death_ledge_keep_head", State);

            State = new AnimState_GeneralVictory("win");
            State.Looping = false;
            m_animSM.AddState("win", State);
        }

        /// <summary>
        /// Returns the current target whatever its type, for targets that need not be units.
        /// </summary>
        public ITargetable GetRawTarget()
        {
            return m_target;
        }

        public Unit GetTarget()
        {
           // Returns null when the current target is not a Unit, for example a non-unit
           // ITargetable.
           return m_target as Unit;
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
       [Polenter.Serialization.ExcludeFromSerialization]
        public bool IsOrderable
        {
            // Script flags can make a unit non-orderable; the property is the inverse of
            // m_bScriptNonOrderable.
            get { return !m_bScriptNonOrderable; }
        }

        /// <summary>
        /// Runtime-only order flag. It is excluded from XML and from Polenter serialization, so a
        /// reloaded unit starts with it false.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerialization]
        [System.ComponentModel.Browsable(false)]
        public bool IsExecutingOrder { get; set; }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        [Polenter.Serialization.ExcludeFromSerialization]
        public bool CanCancelOrder
        {
            get 
            {
                // An order can be cancelled only while it is running, before any action has been
                // used, before the unit has moved on purpose, and only if this unit was the last
                // one ordered this round. Once an action is spent or a move is made, cancel is
                // refused.
                return IsExecutingOrder &&
                       ActionCount == 0 &&
                       m_bCanCancelOrder &&
                       !m_bHasMovedIntentionally &&
                       ScreenPlayLevel.IsLastOrdered(this) &&
                       ScreenPlayLevel.HasBeenIssuedOrders(this);
            }
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
       [Polenter.Serialization.ExcludeFromSerialization]
        public bool CanCancelMove
        {
            get
            {
                // The counterpart to CanCancelOrder. Only an intentional move with budget still
                // left (m_moveLeft > 0) can be undone, and only for the last unit ordered.
                return IsExecutingOrder &&
                       m_moveLeft > 0.0f &&
                       m_bHasMovedIntentionally &&
                       ScreenPlayLevel.IsLastOrdered(this) &&
                       ScreenPlayLevel.HasBeenIssuedOrders(this);
            }
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        [Polenter.Serialization.ExcludeFromSerialization]
        public bool AcceptsMultipleOrders
        {
            get
            {
                // Units take only one order at a time.
                return false;
            }
        }

        #region Accessors
        public Modes GetMode()
        {
            return m_mode;
        }

        /// <summary>
        /// The maximum range for an action type. Attacks use the archetype attack range, and skull,
        /// item, haunt and resurrect actions use DefendRange. Spells use fixed distances of 18, 21
        /// or 22. Any other type falls back to AttackRangeMax.
        /// </summary>
        public float GetActionRangeMax(UnitAction.Types actionType)
        {
            switch (actionType)
            {
                case UnitAction.Types.ATTACK:
                    return AttackRangeMax;

                case UnitAction.Types.HAUNT:
                case UnitAction.Types.PICKUP_SKULL:
                case UnitAction.Types.PICKUP_ITEM:
                case UnitAction.Types.PURIFYSKULL:
                case UnitAction.Types.RESURRECT:
                    return DefendRange;

                case UnitAction.Types.GUST:
                case UnitAction.Types.TYPHOON:
                case UnitAction.Types.MISSCHANCE:
                case UnitAction.Types.STEAL_RICE:
                case UnitAction.Types.LIGHTNING_SHIELD:
                    return 18.0f;
                case UnitAction.Types.TELEPORT:
                case UnitAction.Types.STONE_FORM:
                case UnitAction.Types.ICE_PUDDLE:
                case UnitAction.Types.TAUNT:
                    return 21.0f;

                case UnitAction.Types.SUMMON_ONI:
                    return 22.0f;
                default:
                    break;
            }

            return AttackRangeMax;
        }

        /// <summary>
        /// Only attacks have a minimum range. Every other action can be used at distance zero.
        /// </summary>
        public float GetActionRangeMin(UnitAction.Types actionType)
        {
            switch (actionType)
            {
                case UnitAction.Types.ATTACK:
                    return AttackRangeMin;
                default:
                    break;
            }

            return 0.0f;
        }

        public float GetMoveRemaining()
        {
            // The remaining budget is the straight-line distance from m_startMovePos, not the path
            // walked. Example: m_moveLeft 10 and displacement (3,4) give 10 - 5 = 5. The value is
            // not clamped, so a unit pushed beyond its budget gets a negative result.
            return m_moveLeft - (m_startMovePos - Position).Length();
        }

        public void CompleteMove()
        {
            // Zeroes the budget, so CanCancelMove becomes false, and resets the move-radius
            // display.
            m_moveLeft = 0.0f;
            ResetMoveRadiusActorSize(false);
        }

        public void AIStop()
        {
            m_boid.Stop();
            // Terrain is re-tested after stopping, so miss bonuses use the tile the unit ended on.
            ChangeTerrainType(TestTerrain());
        }

        public void AIMoveReset()
        {
            m_boid.Reset();
        }

        public void AINavGridInit()
        {
            // Without a current map page there is no nav graph, and the boid keeps its previous
            // map.
            if (Map.Instance.CurrentPage == null)
                return;

            // The graph is looked up by archetype name. The `as` cast gives null if that graph is
            // not a NavigationGrid.
            m_navGrid = Map.Instance.CurrentPage.GetArchetypeNavGraph(m_archetype.Name) as NavigationGrid;

            m_boid.Map = m_navGrid;
        }
        public void AIUpdateMoveSpeed()
        {
            m_boid.UpdateMoveSpeed();
        }

        public void AIMoveTo(Vector2 pos)
        {
            AIMoveTo(pos, false);
        }

        public void AIMoveTo(Vector2 pos, bool bStopOnStuck)
        {
            // An unselected unit may have a static body. Making it dynamic lets the physics step
            // move it along the boid's path.
            if ( !m_bSelected && m_physBody != null && m_physBody.BodyType == FarseerPhysics.Dynamics.BodyType.Static )
                m_physBody.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;

            // When StopOnStuck is true, the boid ends the move if it gets stuck. The plain
            // overload passes false.
            m_boid.StopOnStuck = bStopOnStuck;

            m_boid.MoveTo(pos);
        }

        // Use this when a boss or unit is destructing the terrain beneath him.  This function will try to move the boss away before the fracture points blow up there.
        public void AIAvoidLedge()
        {
            m_boid.StopOnStuck = true;
            m_boid.AvoidLedge();
        }

        public void AISeekBamboo()
        {
            // Like AIAvoidLedge, bamboo seeking stops when stuck. The target-relative moves below
            // set StopOnStuck to false.
            m_boid.StopOnStuck = true;
            m_boid.SeekBamboo();
        }
        public void AIMoveToAttack(Unit u, bool bUnavailable)
        {
            m_boid.StopOnStuck = false;
            m_boid.MoveToAttack(u, bUnavailable);
        }

        public void AIMoveToGust(Unit u)
        {
            m_boid.StopOnStuck = false;
            m_boid.MoveToGust(u);
        }

        public void AIMoveToLedge(Unit u)
        {
            m_boid.StopOnStuck = false;
            m_boid.MoveToLedge(u);
        }

        public void AIAvoidLedgeNearTarget(Unit u)
        {
            m_boid.StopOnStuck = false;
            m_boid.AvoidLedgeNearTarget(u);
        }

        public TBSSteeringBoid Boid { get { return m_boid;} }

        public bool IsPathfinding()
        {
            // A FINISHED path still counts as pathfinding. CAN_SKIP, which IsPathFinished tests,
            // does not count.
            return m_boid.Path.Status == Path.StatusType.FOLLOW || 
                   m_boid.Path.Status == Path.StatusType.SEARCHING ||
                   m_boid.Path.Status == Path.StatusType.FINISHED;
        }

        public bool IsPathFailed()
        {
            // A FINISHED status counts as having a path even if HasPath is false. The move has
            // failed only while the boid is moving and has either no path or is stuck.
            bool bHasPath = m_boid.HasPath || m_boid.Path.Status == Path.StatusType.FINISHED;
            return m_boid.IsMoving && (!bHasPath || m_boid.IsStuck);
        }

        public bool IsPathValid()
        {
            return m_boid.HasPath;
        }

        public bool IsPathFinished()
        {
            return m_boid.Path.Status == Path.StatusType.CAN_SKIP;
        }

        public bool WantsToMove()
        {
            if (m_boid.IsMoving)
            {
                Vector2 v = m_boid.GetVelocity();
                // A squared speed threshold of 0.000001 means any speed above 0.001 counts as
                // moving. If the boid's own velocity is below it, the physics body's velocity is
                // checked instead.
                if (v.LengthSquared() > 0.000001f)
                    return true;

                return m_physBody.LinearVelocity.LengthSquared() > 0.000001f;
            }

            // While the boid is idle, player-owned units report a cached flag set elsewhere. AI
            // units report false.
            if (m_owner is UnitOwner_Player)
                return m_bWantsToMoveCached;

            return false;
        }

        public bool IsDead()
        {
            return m_healthLeft <= 0;
        }

        public bool CanAct()
        {
            // A unit can act while it has actions left this round and is alive. Health at or below
            // zero counts as dead.
            return m_actionCount < ActionsPerRound && !IsDead();
        }

        /// <summary>
        /// Caches the result for each target in m_canAttackThruCollisionCache. Bit 0x1 means
        /// computed and bit 0x2 means the line is clear. Example: the first call adds 0, the test
        /// passes, val becomes 2 and 3 is stored, and later calls return true without ray casting.
        /// </summary>
        public bool CanAttackThruCollision(Unit target)
        {
            if (target == null)
                return false;

            int val = 0;
            // A zero entry is added before the test runs, so the indexer assignment below always
            // finds the key.
            if (!m_canAttackThruCollisionCache.TryGetValue(target, out val))
                m_canAttackThruCollisionCache.Add(target, 0);

            if ((val & 0x1) == 0x1)
            {
                return ((val & 0x2) == 0x2);
            }

            Vector2 pos;
            // The ray starts from the collision offset, and the ranged flag comes from the
            // archetype. TestAttackCollision returns true when nothing blocks the line.
            if (TestAttackCollision(Position + CollisionOffset, this, target, m_archetype.CanAttackThruCollision(), null, out pos))
                val = 0x2;

            m_canAttackThruCollisionCache[target] = (val | 1);

            return ((val & 0x2) == 0x2);
        }

        /// <summary>
        /// Returns true when the line from myPos to the target's collision point is unobstructed.
        /// collidePos receives the ray hit point, or the spirit wall's normal output. A null target
        /// or missing map page returns false with collidePos zeroed.
        /// </summary>
        public static bool TestAttackCollision(Vector2 myPos, Unit instigator, Unit target, bool bRangedAttack, object ignoreObj, out Vector2 collidePos)
        {
            collidePos = Vector2.Zero;

            if (target == null || Map.Instance.CurrentPage == null)
                return false;

            bool bCollided = false;

            Vector2 normal;
            // Test for level collision
            int flag = 0;
            // Ranged attacks pass mask 2 to the ray cast. Melee passes 14 (2|4|8), which includes
            // the ranged bit plus two more.
            if (bRangedAttack)
                flag = 2;
            else
                flag = 14;

            if (Physics.RayCastClosestPoint(myPos, (target.Position + target.CollisionOffset), flag, ignoreObj, out collidePos))
            {
                bCollided = true;
            }

            // Check for collision against spirit walls
            if (!bCollided && instigator != null)
            {
                // Also test for spirit walls
                if ( (instigator.GetOwner() == ScreenPlayLevel.GetPlayer()) ||
                     bRangedAttack || target.GetArchetype().CanAttackThruCollision())
                {
                    if (target.GetOwner() != null && target.GetOwner().SpiritWallMgr.TestCollision(myPos, instigator, target, out normal))
                    {
                        collidePos = normal;
                        bCollided = true;
                    }
                }
            }

            return !bCollided;
        }

        /// <summary>
        /// Gust line of sight for any ITargetable. It shares the cache with CanAttackThruCollision,
        /// keyed by target, so a result cached by either method is returned by both. instigator
        /// must not be null, because its cache is read before any null check.
        /// </summary>
        public static bool TestGustCollision(Vector2 myPos, Unit instigator, ITargetable target)
        {
            if (target == null || Map.Instance.CurrentPage == null)
                return false;

            int val = 0;
            if (!instigator.m_canAttackThruCollisionCache.TryGetValue(target, out val))
                instigator.m_canAttackThruCollisionCache.Add(target, 0);

            if ((val & 0x1) == 0x1)
            {
                return ((val & 0x2) == 0x2);
            }

            bool bCollided = false;
            int flag = 2;
            Vector2 normal;
            Vector2 myTargetPos = target.GetPos();
            Unit targetUnit = target as Unit;
            if (targetUnit != null)
                myTargetPos += targetUnit.CollisionOffset;

            // Points closer than 0.1 units (squared 0.01) return false before anything is cached.
            if ((myPos - myTargetPos).LengthSquared() < 0.01f)
                return false;

            // An exception thrown by the ray cast is swallowed, and the line is then treated as
            // unblocked by level geometry.
            try
            {
                if (Physics.RayCastClosestPoint(myPos, myTargetPos, flag, null, out normal))
                {
                    bCollided = true;
                }
            }
            catch
            {
            }

            // Spirit walls matter here only for unit targets of player-owned instigators. Unlike
            // attacks, ranged status and archetype are not considered.
            if (targetUnit != null && !bCollided )
            {
                if (instigator != null)
                {
                    if (instigator.GetOwner() == ScreenPlayLevel.GetPlayer())
                    {
                        // Also test for spirit walls
                        if (targetUnit.GetOwner() != null && targetUnit.GetOwner().SpiritWallMgr.TestCollision(myPos, instigator, targetUnit, out normal))
                        {
                            bCollided = true;
                        }
                    }
                }
            }

            // val is still the zero placed in the cache above, so it becomes 2 only for a clear
            // line. Bit 0x1 is then added to mark the entry as computed.
            if (!bCollided)
                val = 0x2;

            instigator.m_canAttackThruCollisionCache[target] = (val | 1);

            return !bCollided;
        }

        public bool IsInAttackRange(float targetDist)
        {
            // Both bounds are inclusive. A unit with min 2 and max 6 can hit targets at exactly 2
            // and exactly 6.
            return (targetDist <= AttackRangeMax && targetDist >= AttackRangeMin);
        }

        public int GetDistMissPercent(Unit target)
        {
            return GetDistMissPercent(target, false);
        }

        /// <summary>
        /// Adds a flat 20% miss chance when the target is beyond the archetype's solid-hit fraction
        /// of maximum range. Example: AttackRangeMax 10, m_solidHitRange 0.7, distance 8 gives a
        /// ratio of 0.8 &gt; 0.7, so the result is 20. A distance of 6 gives 0.6, so 0. The
        /// distance can be measured from where the action started.
        /// </summary>
        public int GetDistMissPercent(Unit target, bool bUseActionStartDist)
        {
            if (target == null)
                return 0;

            float dist;
            if ( bUseActionStartDist )
                dist = (StartActionPosition - target.Position).Length();
            else
                dist = (Position - target.Position).Length();
            float distPct = dist / (AttackRangeMax);

            int missPct = 0;
            if (distPct > m_archetype.m_solidHitRange)
                missPct = 20;

            return missPct;
        }

        public int GetMissPercent(Unit target)
        {
            return GetMissPercent(target, false, false);
        }

        public int GetMissPercent(Unit target, bool bTestDisableFlag, bool bUseActionStartPos)
        {
            // When bTestDisableFlag is set and the level disables missing, the result is zero. A
            // null target also gives zero.
            if (target == null || (bTestDisableFlag && ScreenPlayLevel.DisableMissing))
                return 0;

            // The distance part uses the action start position when bUseActionStartPos is set.
            int miss = GetDistMissPercent(target, bUseActionStartPos);

            // The attacker's terrain and the defender's terrain each add a bonus, and MissChance
            // on the target adds 50. Example: 20 (distance) + 0 + 10 + 50 = 80. The total is
            // clamped to 0–100.
            miss += Terrain.GetAttackMissPercentBonus(m_terType);
            miss += Terrain.GetDefenseMissPercentBonus(target.m_terType);

            if ( UnitFX.HasFX(UnitFX.FXType.MissChance, target) )
                miss += 50;

            return MathUtil.Clamp(miss, 0, 100);
        }

        /// <summary>
        /// Defence-side miss chance only: the unit's own terrain plus a MissChance effect. It has
        /// no distance term and, unlike GetMissPercent, is not clamped.
        /// </summary>
        public int GetMissPercentSelf()
        {
            int miss = Terrain.GetDefenseMissPercentBonus(m_terType);

            if (UnitFX.HasFX(UnitFX.FXType.MissChance, this))
                miss += 50;

            return miss;
        }

        public TargetingState GetTargetingState()
        {
            return m_targetingState;
        }

        /// <summary>
        /// Runs in two phases. The first phase runs on every call and keeps
        /// m_bTargetableAndMissable and the miss bubble in step with whether an attack from
        /// targeter could miss. The second phase runs only when the state actually changes, and
        /// handles size, layer, the skull and the timestamp.
        /// </summary>
        public void SetTargetingState(TargetingState value, Unit targeter, UnitAction.Types actionType, bool allowOutline)
        {
            m_bDisableTargetOutlineTooManyUnits = !allowOutline;
            // Only attacks can miss. Because GetMissPercent is called on targeter, targeter must
            // not be null when the action is an attack.
            bool bMissable = actionType == UnitAction.Types.ATTACK && targeter.GetMissPercent(this) > 0;


            if (value == TargetingState.SELECTED ||
                value == TargetingState.NOTSELECTED)
            {
                // HACK-ing in a MISS display
                if (bMissable)
                {
                    // Went from not targeted to targeted, update the miss percent
                    if (m_targetingState == TargetingState.SELECTED && !m_bTargetableAndMissable)
                    {
                        UpdateMissBubble( targeter );
                    }
                    m_bTargetableAndMissable = true;
                }
                else
                {
                    if (m_bTargetableAndMissable)
                    {
                        m_bTargetableAndMissable = false;
                        RemoveMissBubble();
                    }
                }
            }
            else
            {
                if (m_bTargetableAndMissable)
                {
                    m_bTargetableAndMissable = false;
                    RemoveMissBubble();
                }
            }
            

            if (m_targetingState != value)
            {
                // Targeting a dead unit for resurrection also passes the same state to its skull,
                // and outlines are always allowed on the skull.
                if (actionType == UnitAction.Types.RESURRECT)
                {
                    // If we're a dead unit, we should try to resurrect the skull too
                    Skull skull = Skull.Find(this);
                    if ( skull != null)
                        skull.SetTargetingState(value, targeter, actionType, true);
                }

                // change my state
                if (!m_bSelected)
                {
                    // another Hack, we want selected units at normal size
                    if (value == TargetingState.SELECTED ||
                        value == TargetingState.ACTING)
                    {
                        ChangeSizeTo(DefaultSize * SELECT_SIZE_MULT, SELECT_SIZE_TIME, true);
                    }
                    else if (m_targetingState == TargetingState.SELECTED ||
                             m_targetingState == TargetingState.ACTING)
                    {
                        ChangeSizeTo(DefaultSize, SELECT_SIZE_TIME, true);
                    }
                }

                m_targetingState = value;

                // Records when the new state began. Effects that depend on how long the unit has
                // been targeted measure from this time.
                m_targetedStartTime = World.Instance.GetElapsedSeconds();

                if ( m_targetingState == TargetingState.SELECTED )
                {
                    // HACK, move this to the highest layer for the duration
                    World.Instance.UpdateLayer(this, "UnitTargeted");
                    World.Instance.UpdateLayer(Flag, "UnitTargeted"); // still ugly
                }
                else 
                {
                    // This hack can go away when we remove the HUD render targets from world
                    if ( Layer != null && Layer.Name == "UnitTargeted")
                    {
                        World.Instance.UpdateLayer(this, "Units");
                        World.Instance.UpdateLayer(Flag, "Units");
                    }
                }

                if (m_targetingState == TargetingState.SELECTED ||
                    m_targetingState == TargetingState.NOTSELECTED)
                {
                    // The bubble is shown only when SELECTED. A NOTSELECTED target that could be
                    // missed loses it.
                    if (bMissable)
                    {
                        if ( m_targetingState == TargetingState.SELECTED )
                            UpdateMissBubble( targeter );
                        else 
                            RemoveMissBubble();
                    }
                }
                else
                {
                    if ( m_targetingState != TargetingState.SELECTED )
                        RemoveMissBubble();
                    // Returning to NONE clears the missable flag as well as the bubble.
                    if ( m_targetingState == TargetingState.NONE )
                        m_bTargetableAndMissable = false;
                }
            }
        }

        public bool IsPossibleTarget(UnitAction.Types actionType, Unit targeter)
        {
            // An Oni waiting for its turn cannot be targeted by any action.
            if (IsOniWaitingForTurn)
                return false;

            if (actionType == UnitAction.Types.GUST ||
                actionType == UnitAction.Types.TYPHOON)
            {
                if (m_archetype is UnitArchetype_WinterGoddess)
                    return false;
            }

            // A taunted targeter may use attacks, gusts, typhoons and lightning only on a
            // TanukiMonk. Other action types are not affected.
            if (UnitFX.HasFX(UnitFX.FXType.Taunt, targeter))
            {
                if (actionType == UnitAction.Types.ATTACK ||
                    actionType == UnitAction.Types.GUST ||
                    actionType == UnitAction.Types.TYPHOON ||
                    actionType == UnitAction.Types.GUST ||
                    actionType == UnitAction.Types.TYPHOON ||
                    actionType == UnitAction.Types.SPELL_LIGHTNING)
                {
                    if (!(m_archetype is UnitArchetype_TanukiMonk))
                        return false;
                }
            }

            switch (actionType)
            {
                case UnitAction.Types.ATTACK:
                    if (targeter != this && !IsDead())
                        return true;
                    break;
                case UnitAction.Types.HEAL:
                    if (!IsDead() && Health < HealthMax)
                        return true;
                    break;
                case UnitAction.Types.PURIFYSKULL:
                case UnitAction.Types.RESURRECT:
                case UnitAction.Types.PICKUP_SKULL:
                    // Skull actions need a dead unit whose skull has not been consumed and has not
                    // been blocked by script. Oni never qualify.
                    if (IsDead() && !SkullConsumed && !(GetArchetype() is UnitArchetype_Oni) && !ScriptSkullNoEat)
                        return true;
                    break;
                case UnitAction.Types.BIND:
                    if (targeter != this && !IsDead())
                        return true;
                    break;
                case UnitAction.Types.TAUNT:
                    if (targeter != this && !IsDead() && !UnitFX.HasFX(UnitFX.FXType.Taunt, this))
                        return true;
                    break;
                case UnitAction.Types.TELEPORT:
                    if (targeter != this && !IsDead() && HauntingBuilding == null)
                    {
                        // A Shogun can be teleported only by a friendly unit. A unit haunting a
                        // building can never be teleported.
                        if (!(m_archetype is UnitArchetype_Shogun) ||
                             IsFriendly(targeter))
                            return true;
                    }
                    break;
                case UnitAction.Types.GUST:
                    if (targeter != this && !IsDead())
                    {
                        // Friendly units inside a building are immune to gust. Only archetypes
                        // with a positive m_attackImpulseReduce can be gusted.
                        if ( (!IsFriendly(targeter) || HauntingBuilding == null) &&
                             m_archetype.m_attackImpulseReduce > 0)
                            return true;
                    }
                    break;
                case UnitAction.Types.BLESS_DEFENSE:
                case UnitAction.Types.LIGHTNING_SHIELD:
                case UnitAction.Types.MISSCHANCE:
                case UnitAction.Types.SUMMON_ONI:
                    if (!IsDead())
                        return true;
                    break;
                case UnitAction.Types.TYPHOON:
                case UnitAction.Types.SPELL_LIGHTNING:
                    if (targeter != this && !IsDead())
                        return true;
                    break;
                case UnitAction.Types.STONE_FORM:
                    // A unit that already has StoneForm cannot receive it again.
                    if (!IsDead() && !UnitFX.HasFX(UnitFX.FXType.StoneForm, this))
                        return true;
                    break;
                case UnitAction.Types.ICE_PUDDLE:
                    if (targeter != this && !IsDead())
                        return true;
                    break;
            }
            return false;
        }

        public Vector2 GetPos()
        {
            return Position;
        }

        public string GetHUDText(UnitAction.Types actionType, Unit instigator)
        {
            switch (actionType)
            {
                case UnitAction.Types.ATTACK:
                    // A SalamanderMonk's attack is labelled as a fireball. The other labels depend
                    // only on the action type, and unknown actions get an empty string.
                    if (instigator != null && instigator.m_archetype is UnitArchetype_SalamanderMonk)
                        return Properties.AllResources.HUD_TARGET_FIREBALL;
                    else
                    return Properties.AllResources.HUD_TARGET_ATTACK;
                case UnitAction.Types.HEAL:
                    return Properties.AllResources.HUD_TARGET_HEAL;
                case UnitAction.Types.RESURRECT:
                    return Properties.AllResources.HUD_TARGET_RESURRECT;
                case UnitAction.Types.BLESS_DEFENSE:
                    return Properties.AllResources.HUD_TARGET_BLESS_DEFENSE;
                case UnitAction.Types.GUST:
                    return Properties.AllResources.HUD_TARGET_GUST;
                case UnitAction.Types.STEAL_RICE:
                    return Properties.AllResources.HUD_TARGET_STEALRICE;
                case UnitAction.Types.TYPHOON:
                    return Properties.AllResources.HUD_TARGET_TYPHOON;
                case UnitAction.Types.LIGHTNING_SHIELD:
                    return Properties.AllResources.HUD_TARGET_LIGHTNING_SHIELD;
                case UnitAction.Types.MISSCHANCE:
                    return Properties.AllResources.HUD_TARGET_MISSCHANCE;
                case UnitAction.Types.SUMMON_ONI:
                    return Properties.AllResources.HUD_TARGET_ONI;
                case UnitAction.Types.SPELL_LIGHTNING:
                    return Properties.AllResources.HUD_TARGET_LIGHTNING;
                case UnitAction.Types.TELEPORT:
                    return "Teleport";
                case UnitAction.Types.ICE_PUDDLE:
                    return "Ice Puddle";
                case UnitAction.Types.TAUNT:
                    return "Taunt";
                case UnitAction.Types.STONE_FORM:
                    return "Stone Form";
                default:
                    return "";
            }
        }

        public string GetInfoString()
        {
            return m_archetype.GetInfoString();
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
       [Polenter.Serialization.ExcludeFromSerialization]
        public bool IsSelected
        {
            get { return m_bSelected; }
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
       [Polenter.Serialization.ExcludeFromSerialization]
        public bool IsPlayerControlled
        {
            // A unit counts as player-controlled only while it is selected, owned by the local
            // player, and running an order.
            get { return m_bSelected && ScreenPlayLevel.GetPlayer() == m_owner && IsExecutingOrder; }
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
       [Polenter.Serialization.ExcludeFromSerialization]
        public bool IsSelectable
        {
            get
            {
                // Dead units and units with selection disabled cannot be selected.
                return !IsDead() && !m_bSelectDisabled;
            }
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
       [Polenter.Serialization.ExcludeFromSerialization]
        public Vector2 SelectHighlightPosition
        {
            // The selection highlight sits 0.5 units off the unit position on Y.
            get { return new Vector2(Position.X, Position.Y - 0.5f); }
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
       [Polenter.Serialization.ExcludeFromSerialization]
        public Vector2 DefaultSize
        {
            get 
            {
                // Demon form uses its own scale. The sign of the current Size.X is kept, so a
                // mirrored sprite stays mirrored. Example: Size.X = -2 and scale 1.5 give (-1.5,
                // 1.5).
                float scale = m_archetype.DefaultScale;
                if (IsDemon())
                    scale = m_archetype.DemonScale;

                return new Vector2(Size.X < 0 ? -scale : scale, scale);
            }
        }

        #endregion

    }
}
