/*
 * Runs one frame of a unit's behaviour: physics placement checks, movement, targeting highlights,
 * colour dimming, movement sounds, animation facing and the on-screen move radius. Update is the
 * entry point, and it returns early when the game is loading, paused or the unit is dead.
 * Otherwise it sends control to a movement path for scripted play, networked movement or local
 * round play, and the local path then runs the target and brightness passes. Several static actors
 * and lists, such as the message bubble, the outline proxies, the hittable and missable lists and
 * the radius actors, are shared by all units, and only the selected unit rewrites them each frame.
 * UpdateNavReservation, UpdateFalling, FallEnd and UpdateAnimDirection are helpers that Update
 * calls at the end of the frame or from inside its movement dispatch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Messaging;
using AngelXNA.Net;
using AngelXNA.PlacementTool;
using AngelXNA.UI;

namespace TBS
{
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    {
        /// <summary>
        /// Size of the force applied along negative Y on every UpdateFalling call while the unit's
        /// animation is in the "falling" state.
        /// </summary>
        protected const float FALLING_SPEED = 100f;

        /// <summary>
        /// Rebuilds the world-space bounding box m_bb by offsetting the local extents m_bbMin and
        /// m_bbMax by the current Position. For example, Position (10,5) with m_bbMin (-1,-2) gives
        /// m_bb.Min (9,3). Anything that moves the unit must call this again, and in this file the
        /// dead-unit path is where it is refreshed.
        /// </summary>
        private void UpdateCachedBB()
        {
            Vector2 pos = Position;
            m_bb.Min = new Vector2(pos.X + m_bbMin.X, pos.Y + m_bbMin.Y);
            m_bb.Max = new Vector2(pos.X + m_bbMax.X, pos.Y + m_bbMax.Y);
        }

        /// <summary>
        /// The order of the steps below matters. Physics placement runs first so the pause and
        /// death paths still see a corrected position. Movement runs before the target and
        /// brightness passes because those read the new Position. Sound and animation facing come
        /// after movement, and UpdateAlways, UpdateNet and nav reservation run last, only on
        /// unpaused frames for living units.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            // Nothing in this unit updates outside the play screen or while loading, not even the
            // physics velocity handling below.
            if (playScreen == null || LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            // The thorn-damage flag is cleared on every frame the unit is outside ACTION mode, so
            // it can only remain set while an action is playing.
            if (m_mode != Modes.ACTION)
            {
                m_hasThornDamageApplied = false;
            }

            // collision check stuff
            if (m_physBody != null)
            {
                // Read before any velocity is zeroed below, so it reflects the velocity the last
                // physics step left on the body.
                m_bIsPhysMoving = m_physBody.LinearVelocity.LengthSquared() > 0;

                if (m_bHasImpulse) // if there was an impulse applied at the beginning of last step, check to see if we're still moving, if not, stop forces
                {
                    // The impulse stays tracked while squared speed exceeds 0.0001, a speed of
                    // about 0.01. Tracking also stops when the body is not Dynamic or is disabled.
                    m_bHasImpulse = m_physBody.LinearVelocity.LengthSquared() > 0.0001f;
                    if (!m_bHasImpulse || m_physBody.BodyType != FarseerPhysics.Dynamics.BodyType.Dynamic || !m_physBody.Enabled)
                    {
                        m_bHasImpulse = false;
                    }
                }

                // always zero out velocity, since we're merely applying an impulse on start up
                if (!m_bHasImpulse)
                {
                    // Any velocity from contacts in the last step is discarded, so the body only
                    // keeps velocity while an impulse is being tracked.
                    m_physBody.LinearVelocity = Vector2.Zero;
                }

                // only do placement checks is our selected
                if (m_bSelected)
                {
                    if (m_mode == Modes.MOVING || m_mode == Modes.TARGET_SELECT) // these are the only times we should be checking placement (avoiding always retest our placement on an impulse)
                    {
                        // get all fixtures for positions, and ignore ourselves
                        s_unitInsideFixtureList.Clear();

                        // Monitor.Enter with a ref flag sets bLocked only when the lock was
                        // actually taken, so the finally block releases the physics world only if
                        // this thread holds it.
                        bool bLocked = false;
                        FarseerPhysics.Dynamics.World physWorld = AngelXNA.Physics.World;
                        try
                        {
                            Monitor.Enter(physWorld, ref bLocked);
                            try
                            {
                                // Fills the list with every fixture that contains the body's
                                // centre point, this unit's own fixtures included.
                                AngelXNA.Physics.World.TestPointAll(m_physBody.Position, s_unitInsideFixtureList);
                            }
                            catch  // this is necessary since the physics system throws exceptions when multiple threads access it
                            {

                            }
                        }
                        finally
                        {
                            if (bLocked)
                                Monitor.Exit(physWorld);
                        }

                        // Fixtures whose UserData is this unit are skipped. The first
                        // blocking-category fixture ends the scan as an invalid spot. A
                        // character-category fixture only raises bCharCollision, and a fixture in
                        // both categories counts as blocking because that test comes first.
                        bool isValidCollPos = true; // assume position is true, unless another unit is in our collision
                        bool bCharCollision = false;
                        for (int i = 0; i < s_unitInsideFixtureList.Count; i++)
                        {
                            FarseerPhysics.Dynamics.Fixture fixture = s_unitInsideFixtureList[i];
                            if (fixture.UserData != this)
                            {
                                if ((fixture.CollisionFilter.CollisionCategories & s_movementBlockingCollisionCat) != 0)
                                {
                                    isValidCollPos = false;
                                    break;
                                }
                                else if ((fixture.CollisionFilter.CollisionCategories & s_characterCollisionCat) != 0)
                                {
                                    bCharCollision = true;
                                }
                            }
                        }
                        // A valid spot clears the blocking state. The fallback position is
                        // recorded only when no other character overlaps, so snapping back never
                        // puts the unit inside another unit.
                        if (isValidCollPos)
                        {
                            m_bInBlockingCollision = false;
                            if (!bCharCollision)
                            {
                                m_lastValidEnvironmentPosition = m_physBody.Position;
                            }
                        }
                        else
                        {
                            // Only local units snap back, and remote units keep whatever position
                            // the network gives them. The actor Position is the body position
                            // minus CollisionOffset; for example, a last valid position of (5,5)
                            // with an offset of (0,1) puts the actor at (5,4).
                            if (!IsRemote)
                            {
                                m_bInBlockingCollision = true;
                                m_physBody.Position = m_lastValidEnvironmentPosition;
                                Position = m_lastValidEnvironmentPosition - CollisionOffset;
                            }
                        }
                    }
                }
            }
            // end collision check stuff

            if (playScreen.IsPaused())
            {
                // While paused only UpdateAlways runs. The base actor update also runs while the
                // async turn-complete dialog is up and no game-over animation plays. Movement, net
                // sync and nav reservation are all skipped.
                UpdateAlways(gameTime);

                //stop movement stuff
                if (World.Instance.GameManager.HasDialog(typeof(DialogAsyncTurnComplete)) && !ScreenPlayLevel.GameOverAnim)
                {
                    base.Update(gameTime);
                }

                return;
            }

            // dt is in seconds. m_lastMoveDir is reset every unpaused frame, before any movement
            // code runs.
            float dt = (float)(gameTime.ElapsedGameTime.TotalSeconds);
            m_lastMoveDir = Vector2.Zero;

            // Targeting rings flash for a while before going static
            if (m_targetingState == TargetingState.SELECTED && World.Instance.GetElapsedSeconds() - m_targetedStartTime > 0.7f && Layer != null && Layer.Name == "UnitTargeted")
            {
                World.Instance.UpdateLayer(this, "Units");
                World.Instance.UpdateLayer(Flag, "Units");
            }

            // Dead units still animate, follow remote movement and refresh their bounding box.
            // Their error bubble is hidden at once, and none of the targeting, sound or nav logic
            // below runs.
            if (IsDead())
            {
                base.Update(gameTime);
                UpdateRemoteMovement(dt);
                UpdateCachedBB();

                if (m_drawMsgTimer > 0)
                {
                    m_drawMsgTimer = 0;
                    s_errorMsgBubble.Visible = false;
                }

                return;
            }

            Vector2 oldPos;

            // Kept so UpdateAnimDirection can fall back to facing along this frame's displacement,
            // Position - oldPos.
            oldPos = Position;

            // The bubble is static and shared. While this unit's timer runs, the bubble is kept at
            // the unit with a fixed offset of (0,-2.5); when the timer reaches zero the bubble is
            // hidden.
            if (m_drawMsgTimer > 0)
            {
                m_drawMsgTimer -= dt;
                if (m_drawMsgTimer <= 0)
                {
                    s_errorMsgBubble.Visible = false;
                }
                else
                {
                    s_errorMsgBubble.Position = Position;
                    s_errorMsgBubble.Offset = new Vector2(0, -2.5f);
                }
            }


            // Dirty out all cached ray checks
            if (m_bPosDirtyForAttack)
            {
                // The keys are walked before Clear because they are the only record of which units
                // to flag. Each cached Unit is marked dirty so its own cache, which may hold
                // results against this unit, is flushed on its next update.
                foreach (ITargetable targ in m_canAttackThruCollisionCache.Keys)
                {
                    Unit u = targ as Unit;
                    if (u != null)
                    {
                        u.m_bPosDirtyForAttack = true;
                    }
                }

                m_canAttackThruCollisionCache.Clear();

                m_bPosDirtyForAttack = false;
            }
            else if (m_bSelected && GetArchetype() is UnitArchetype_CrowMonk)
            {
                bool bDirty = false;
                // Test if raycast will now succeed where it failed before
                foreach (ITargetable targ in m_canAttackThruCollisionCache.Keys)
                {
                    // Dirty out to recheck cached raycasts for this target when the target changes height to something higher than the crow monk.
                    if (targ.RaycastCacheNeedsUpdate())
                    {
                        bDirty = true;
                    }
                }

                if (bDirty)
                {
                    m_canAttackThruCollisionCache.Clear();
                }
            }

            // The unit wants to move only when it is selected and the stick's squared length
            // exceeds 1e-6, a length of about 0.001.
            m_bWantsToMoveCached = m_bSelected && GetMoveStickDirection().LengthSquared() > 1e-6f;

            bool updatedMovementThisUpdate = false; // if this is false by the end of the moving checks in the update function, we'll set the "AnimState" from moving to not (change to some specific set of them)

            // handle cached boid stuff
            bool isMoving = false;
            // A unit counts as controllable when its owner is a UnitOwner_Player that is not
            // remote. This later lets it show the walk animation even with no move distance left.
            bool bIsControllableUnit = m_owner is UnitOwner_Player && !m_owner.IsRemote;
            // Every unit starts each frame BRIGHT. A selected unit's passes below may then darken
            // others, and ApplyColorModeChanges only runs for the selected unit.
            m_colorMode = ColorMode.BRIGHT;
            if (ScreenPlayLevel.IsRunningScript)
            {
                // During scripts the boid drives movement, and terrain is re-tested only while the
                // boid is moving.
                if (m_boid.IsMoving)
                {
                    m_boid.Update(dt);
                    ChangeTerrainType(TestTerrain());
                }
                (m_animSM as UnitAnimSM).IsMoving = m_boid.IsMoving && m_boid.GetVelocity().LengthSquared() > 1e-6f;
                // In scripts, movement counts toward the move sound only in async games.
                isMoving = (m_animSM as UnitAnimSM).IsMoving && ScreenPlayLevel.IsAsyncGame;

                // Only calculate anim direction when not doing an InMoveTo/MoveToColHand along a line.
                if (!InMoveTo())
                {
                    m_animSM.Direction = m_boid.AnimDir;
                }
                else if (!DisableMovementAnims)
                {
                    (m_animSM as UnitAnimSM).IsMoving = true;
                }

                // Set true outside ACTION so UpdateAnimDirection is skipped, because the direction
                // was already taken from the boid above.
                updatedMovementThisUpdate = !(m_mode == Modes.ACTION);

                if (m_mode == Modes.FALLING)
                {
                    UpdateFalling(dt);
                }
                else if (ScreenPlayLevel.IsRunningAsyncScript && m_bNetMoving)
                {
                    isMoving = UpdateRemoteMovement(dt);
                }
            }
            else
            {

                // Net game movement stuff
                if (m_bNetMoving)
                {
                    // A unit moving from net data takes only the remote path, and none of the
                    // local round-play logic below runs.
                    isMoving = UpdateRemoteMovement(dt);
                }
                else
                {
                    if (playScreen.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY)
                    {
                        // Falling, entering a building and avoiding a unit take priority over
                        // everything else, so a selected unit in one of these modes skips its own
                        // movement.
                        if (m_mode == Modes.FALLING)
                        {
                            UpdateFalling(dt);

                        }
                        else if (m_mode == Modes.MOVING_INTO_BLDG)
                        {
                            UpdateMoveIntoBldg(dt);
                        }
                        else if (m_mode == Modes.AVOIDING_UNIT)
                        {
                            UpdateAvoidUnit(dt);
                        }
                        else if (m_bSelected)
                        {
                            if (m_mode == Modes.TARGET_SELECT)
                            {
                                UpdateSelectedTarget(false);
                                updatedMovementThisUpdate = false;
                            }
                            else if (m_mode != Modes.ACTION)
                            {
                                // The boid advances only while an order is executing. Without a
                                // boid path, stick movement needs a controllable unit that is not
                                // in a blocking collision, so a unit snapped back by the placement
                                // check stays still until a later check finds a valid spot.
                                if (m_boid.IsMoving)
                                {
                                    if (IsExecutingOrder)
                                    {
                                        m_boid.Update(dt);
                                        isMoving = m_boid.IsMoving && m_boid.GetVelocity().LengthSquared() > 1e-6f;
                                        TestMoveIntoBldg(dt, true);
                                    }
                                }
                                else if (m_mode == Modes.MOVING)
                                {
                                    if (bIsControllableUnit && !m_bInBlockingCollision)
                                    {
                                        isMoving = UpdatePlayerMove(dt);
                                    }
                                }
                            }

                            // Terrain is re-tested every frame for the selected unit, whatever its
                            // mode.
                            ChangeTerrainType(TestTerrain());
                        }

                        if (m_bSelected)
                        {
                            // The shared lists and outline proxies are emptied each frame by the
                            // selected unit before being refilled. When no order is executing,
                            // NotifyTargetsValidity receives this empty list.
                            s_hittableTargets.Clear();
                            s_missableTargets.Clear();
                            if (!IsExecutingOrder)
                            {
                                NotifyTargetsValidity(s_hittableTargets);
                            }
                            s_outlineProxy1.SetData(this, null, m_actionType);
                            s_outlineProxy2.SetData(this, null, m_actionType);
                        }

                        // Targets are recomputed only while the unit has actions left this round,
                        // for example with m_actionCount 1 and ActionsPerRound 2.
                        if (m_bSelected && IsExecutingOrder && m_actionCount < ActionsPerRound)
                        {
                            if (m_mode == Modes.MOVING || m_mode == Modes.MOVING_INTO_BLDG || m_mode == Modes.TARGET_SELECT)
                            {
                                UnitAction action = GetAction(m_actionType);

                                // The current ValidTargets are copied into m_prevTargets before
                                // UpdateTargets below replaces them, so the previous set survives
                                // the recompute.
                                if (m_mode == Modes.TARGET_SELECT)
                                {
                                    m_prevTargets.Clear();
                                    for (int i = 0; i < action.ValidTargets.Count; i++)
                                    {
                                        m_prevTargets.Add(action.ValidTargets[i]);
                                    }
                                }

                                // Every primary, secondary and tertiary action recomputes its
                                // targets from this unit's current position.
                                for (int i = 0; i < m_priActions.Length; i++)
                                {
                                    m_priActions[i].UpdateTargets(this);
                                }

                                for (int i = 0; i < m_secActions.Length; i++)
                                {
                                    m_secActions[i].UpdateTargets(this);
                                }

                                for (int i = 0; i < m_terActions.Length; i++)
                                {
                                    m_terActions[i].UpdateTargets(this);
                                }

                                // In target selection the radius actors follow the unit and the
                                // previous target is shown as SELECTED again. For ATTACK, targets
                                // with any miss chance go to the missable list and all others are
                                // hittable.
                                if (m_mode == Modes.TARGET_SELECT)
                                {
                                    s_actionRadiusActor.Position = Position;
                                    s_missableActionRadiusActor.Position = Position;
                                    NotifyTargetsValidity(action.ValidTargets);

                                    // Select previously selected target
                                    if (m_target != null)
                                    {
                                        m_target.SetTargetingState(TBS.TargetingState.SELECTED, this, m_actionType, true);
                                    }

                                    for (int i = 0; i < action.ValidTargets.Count; i++)
                                    {
                                        if (m_actionType == UnitAction.Types.ATTACK && GetMissPercent(action.ValidTargets[i] as Unit) > 0)
                                        {
                                            s_missableTargets.Add(action.ValidTargets[i]);
                                        }
                                        else
                                        {
                                            s_hittableTargets.Add(action.ValidTargets[i]);
                                        }
                                    }

                                    // proxy1 draws hittable targets in the action's base colour,
                                    // and proxy2 draws the missable ones.
                                    s_outlineProxy1.Color = GetBaseTargetOutlineColor(m_actionType);
                                    s_outlineProxy1.SetData(this, s_hittableTargets, m_actionType);
                                    s_outlineProxy2.SetData(this, s_missableTargets, m_actionType);
                                }
                                else if (IsExecutingOrder)
                                {
                                    for (int i = 0; i < m_priActions.Length; i++)
                                    {
                                        action = m_priActions[i];
                                        if (action.ActionType == UnitAction.Types.ATTACK)
                                        {
                                            for (int j = 0; j < action.ValidTargets.Count; j++)
                                            {
                                                if (GetMissPercent(action.ValidTargets[j] as Unit) > 0)
                                                {
                                                    s_missableTargets.Add(action.ValidTargets[j]);
                                                }
                                                else
                                                {
                                                    s_hittableTargets.Add(action.ValidTargets[j]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            for (int j = 0; j < action.ValidTargets.Count; j++)
                                            {
                                                s_hittableTargets.Add(action.ValidTargets[j]);
                                            }
                                        }
                                    }
                                    for (int i = 0; i < m_secActions.Length; i++)
                                    {
                                        for (int j = 0; j < m_secActions[i].ValidTargets.Count; j++)
                                        {
                                            s_hittableTargets.Add(m_secActions[i].ValidTargets[j]);
                                        }
                                    }
                                    for (int i = 0; i < m_terActions.Length; i++)
                                    {
                                        for (int j = 0; j < m_terActions[i].ValidTargets.Count; j++)
                                        {
                                            s_hittableTargets.Add(m_terActions[i].ValidTargets[j]);
                                        }
                                    }

                                    NotifyTargetsValidity(s_hittableTargets);

                                    // Missable targets are set to GLEAM after the hittable ones
                                    // are notified, so they show a different marker from sure
                                    // hits.
                                    for (int i = 0; i < s_missableTargets.Count; i++)
                                    {
                                        s_missableTargets[i].SetTargetingState(TargetingState.GLEAM, this, m_actionType, false);
                                    }
                                }
                            }
                        }

                        if (m_bSelected)
                        {
                            // The current map page must be a TerritoryMap; the cast assumes it.
                            ReadOnlyCollection<Unit> allUnits = ((TerritoryMap)(AngelXNA.Level.Map.Instance.CurrentPage)).AllUnits;

                            // This code darkens units that can't be seen if they are not a target
                            if (IsExecutingOrder)
                            {
                                // Gust, typhoon and lightning actions in progress are lit like
                                // target selection, with everything dark except the units the
                                // action affects.
                                bool bGustOrTyphoonOrSpellLightning = m_mode == Modes.ACTION && (m_actionType == UnitAction.Types.GUST || m_actionType == UnitAction.Types.TYPHOON || m_actionType == UnitAction.Types.SPELL_LIGHTNING);

                                if (m_mode != Modes.TARGET_SELECT && !bGustOrTyphoonOrSpellLightning)
                                {
                                    UpdatePossibleTargetsBrightness();
                                    UpdateAlliesBrightness();
                                }
                                else
                                {
                                    // Every unit is darkened first, and the loops below then
                                    // brighten only the relevant ones.
                                    for (int i = 0; i < allUnits.Count; i++)
                                    {
                                        allUnits[i].m_colorMode = ColorMode.DARK;
                                    }

                                    UnitAction act = GetAction(m_actionType);
                                    if (act != null)
                                    {
                                        if (m_mode == Modes.ACTION)
                                        {
                                            if (m_actionType == UnitAction.Types.GUST)
                                            {
                                                // A gust lights its target unit, or, when the target
                                                // is a skull, the skull's corpse unit.
                                                if (act.TargetUnit != null)
                                                {
                                                    act.TargetUnit.m_colorMode = ColorMode.BRIGHT;
                                                }
                                                else if (act.TargetSkull != null && act.TargetSkull.CorpseUnit != null)
                                                {
                                                    act.TargetSkull.CorpseUnit.m_colorMode = ColorMode.BRIGHT;
                                                }
                                            }
                                            else if (m_actionType == UnitAction.Types.SPELL_LIGHTNING || m_actionType == UnitAction.Types.TYPHOON)
                                            {
                                                // These casts assume GetAction returns the matching
                                                // concrete action type for these action types;
                                                // otherwise the cast throws. Only the units in its
                                                // Enemies list are lit.
                                                List<Unit> units = null;
                                                if (m_actionType == UnitAction.Types.SPELL_LIGHTNING)
                                                {
                                                    units = ((UnitAction_SpellLightning)act).Enemies;
                                                }
                                                if (m_actionType == UnitAction.Types.TYPHOON)
                                                {
                                                    units = ((UnitAction_Typhoon)act).Enemies;
                                                }

                                                if (units != null)
                                                {
                                                    for (int i = 0; i < units.Count; i++)
                                                    {
                                                        units[i].m_colorMode = ColorMode.BRIGHT;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // In target selection every valid target is lit. Skull
                                            // targets light their corpse unit instead.
                                            for (int i = 0; i < act.ValidTargets.Count; i++)
                                            {
                                                Unit u = act.ValidTargets[i] as Unit;
                                                if (u != null)
                                                {
                                                    u.m_colorMode = ColorMode.BRIGHT;
                                                }
                                                else
                                                {
                                                    Skull skull = act.ValidTargets[i] as Skull;
                                                    if (skull != null && skull.CorpseUnit != null)
                                                    {
                                                        skull.CorpseUnit.m_colorMode = ColorMode.BRIGHT;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no order executing, only allies are adjusted, and opponents
                                // keep the BRIGHT set at frame start.
                                UpdateAlliesBrightness();
                            }

                            // This code makes units that are in positions where they would obscure this one dim
                            Unit targetUnit = GetTarget();
                            // This runs after the brightness passes, so darkening for obscuring
                            // units stacks on whatever mode those passes set. The current target
                            // is skipped here and forced bright just after.
                            for (int i = 0; i < allUnits.Count; i++)
                            {
                                if (allUnits[i] != targetUnit && allUnits[i].CanObscureUnits())
                                {
                                    // If this unit could be covered by another unit
                                    if (ObscuredObjectManager.IsObscuredBy(this, allUnits[i]) || (targetUnit != null && ObscuredObjectManager.IsObscuredBy(targetUnit, allUnits[i])))
                                    {
                                        allUnits[i].m_colorMode++; // Move 1 increment darker in color
                                    }
                                }
                            }
                            if (targetUnit != null)
                            {
                                // Restores the target if the darken-all loop above changed it.
                                targetUnit.m_colorMode = ColorMode.BRIGHT;
                            }

                            // Make my unit not be covered by other units
                            m_colorMode = ColorMode.BRIGHT;
                        }
                    }
                }//end else (if not remote)

                if (IsRemote)
                {
                    // A remote unit active on the net counts as moving, but never outside
                    // ROUND_PLAY.
                    if (m_bNetActive)
                    {
                        isMoving = true;
                    }

                    if (playScreen.GetMode() != ScreenPlayLevel.Mode.ROUND_PLAY)
                    {
                        isMoving = false;
                    }
                }

                (m_animSM as UnitAnimSM).IsMoving = isMoving && (m_moveLeft > 1e-4f || bIsControllableUnit);

            }// end else (if isn't running a script)

            // if we where moving and we no longer are, then make the stop move noise, otherwise if we weren't moving and are now, make that move noise
            if (!m_bWasMoving && isMoving != false)
            {
                World.Instance.SoundManager.PlayInGameSound(m_archetype.m_moveSoundCue, this);   
            }
            else if (m_bWasMoving && !isMoving)
            {
                World.Instance.SoundManager.Stop(m_archetype.m_moveSoundCue, this, SoundManager.AudioStopOptions.Immediate);    
            }
            m_bWasMoving = isMoving;

            if (isMoving)
            {
                // Latched true and never cleared in this file.
                m_bHasMovedIntentionally = true;
            }

            if (!updatedMovementThisUpdate)
            {
                // Skipped when the scripted path already set the direction from the boid.
                UpdateAnimDirection(oldPos);
            }

            // While a Bind effect is on the unit, its base actor update, and with it the
            // animation, does not run.
            if (!UnitFX.HasFX(UnitFX.FXType.Bind, this))
                    {
                        base.Update(gameTime);
                    }


            // UI particle stuff
            if (s_moveRadiusActor != null && m_bSelected)
            {
                // The inner radius stays at the move start point unless it is playing a MoveTo.
                if (!s_moveRadiusActor.InMoveTo())
                {
                    s_moveRadiusActor.Position = m_startMovePos;
                }

                RadiusActor moveOut = s_moveRadiusLeftActor;
                RadiusActor moveIn = s_moveRadiusActor;

                // dist is the move distance left minus the distance already covered from the start
                // point. For example, m_moveLeft 10 after moving 4 gives dist 6, diam 12 and an
                // outline of 15 by 15, where 3 is padding. Below PLAYER_MOVE_THRESHOLD the outline
                // size is zero.
                float dist = m_moveLeft - (m_startMovePos - Position).Length();
                float diam = dist * 2;

                Vector2 moveOutSize;
                if (dist >= PLAYER_MOVE_THRESHOLD)
                {
                    moveOutSize = new Vector2(diam + 3, diam + 3);
                }
                else
                {
                    moveOutSize = Vector2.Zero;
                }

                // Hide the move outline if the unit can't act or is at it's move limit
                s_moveRadiusLeftActor.Visible = s_moveRadiusActor.Visible && CanAct();

                if (s_moveRadiusLeftActor.Visible)
                {
                    moveOut.Size = moveOutSize;
                    moveOut.Position = Position;
                }
                // The inner ring is resized only when it is not already animating a size change,
                // so its tween is not overwritten.
                if (m_moveLeft >= PLAYER_MOVE_THRESHOLD && !moveIn.InChangeSizeTo())
                {
                    moveIn.Size = Vector2.One * (m_moveLeft * 2 + 3);
                }
            }

            // only applies colors if we're selected, otherwise notmal color :)
            if (m_bSelected)
            {
                ApplyColorModeChanges(false);
            }


            // Reached only on unpaused frames for living units, since the paused and dead paths
            // return earlier.
            UpdateAlways(gameTime);

            UpdateNet();
            UpdateNavReservation(false);
        }

        /// <summary>
        /// Drives the single shared move-preview actor, and only from a selected unit. The preview
        /// shows during round play when battle is allowed, the unit is in a movement mode and no
        /// order is executing. It stays hidden for the local player's units that cannot take
        /// orders.
        /// </summary>
        public void UpdateMoveRadiusPreview()
        {
            // only show preview move radius on selected units
            if (!m_bSelected) 
            { 
                return; 
            }

            bool isDisplaying = s_moveRadiusPreviewActor.Visible;
            bool wantsDisplay = ((ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_PLAY && (ScreenPlayLevel.MapScript == null || ScreenPlayLevel.MapScript.AllowBattle)) &&  m_bSelected && (m_mode == Unit.Modes.MOVING || m_mode == Unit.Modes.MOVING_INTO_BLDG || m_mode == Unit.Modes.AVOIDING_UNIT) && !IsExecutingOrder);

            if (wantsDisplay && m_owner == ScreenPlayLevel.GetPlayer() && !ScreenPlayLevel.CanBeIssuedOrders(this))
            {
                wantsDisplay = false;
            }

            // Visible is written only when it changes.
            if (!isDisplaying && wantsDisplay)
            {
                s_moveRadiusPreviewActor.Visible = true;
            }
            else if (isDisplaying && !wantsDisplay)
            {
                s_moveRadiusPreviewActor.Visible = false;
            }

            // The player's own units anchor the preview at the move start point, and other units
            // anchor it at their current position.
            if (GetOwner() == ScreenPlayLevel.GetPlayer())
            {
                s_moveRadiusPreviewActor.Position = m_startMovePos;
            }
            else
            {
                s_moveRadiusPreviewActor.Position = Position;
            }
        }

        /// <summary>
        /// Only living units owned by someone other than the local player keep a nav-graph
        /// reservation, and only while stuck in a wall with the boid still. In every other case the
        /// reservation is dropped. bForceReReserve is passed through to ReserveNavGraph.
        /// </summary>
        public void UpdateNavReservation(bool bForceReReserve)
        {
            // Do not reserve stuff for units in fog of war
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            if (m_owner != null && player != m_owner && !IsDead())
            {                
                // A unit that is stuck in a wall, reserve it's nav graph spot so it doesn't get stuck in a wall
                if (IsInWall && !m_boid.IsMoving)
                {
                    ReserveNavGraph(bForceReReserve);
                }
                else
                {
                    // Don't constantly dirty the nav graph. It makes chatter and it
                    // re-calculates routes every time a unit moves, which is very expensive.
                    bool bReserved = m_bRsrvdNavGrid;
                    UnreserveNavGraph();

                    // Recalculate routes for other units that might be affected by this change in small div nav graph cost.
                    if (bReserved)
                    {
                        for (int i = 0; i < m_owner.AliveUnits.Count; i++)
                        {
                            // Squared distance is compared with 10 * 10 to avoid a square root,
                            // meaning same-owner units closer than 10.
                            if ((m_owner.AliveUnits[i].Position - Position).LengthSquared() < 10 * 10) // If this unit is pretty close
                            {
                                if (m_owner.AliveUnits[i].m_bRsrvdNavGrid)
                                {
                                    // Recalculate her route.
                                    m_owner.AliveUnits[i].UnreserveNavGraph();
                                    // Nearby units that hold a reservation release it and take it
                                    // again with force, so their routes take account of the freed
                                    // spot.
                                    m_owner.AliveUnits[i].ReserveNavGraph(true);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // The local player's units, ownerless units and dead units never hold a
                // reservation.
                UnreserveNavGraph();
            }
        }

        /// <summary>
        /// Pushes the body with FALLING_SPEED along negative Y while the falling animation plays.
        /// When the animation leaves that state, FallEnd runs, and it switches the mode to MOVING,
        /// so this method is not reached again from Update's FALLING dispatch.
        /// </summary>
        protected void UpdateFalling(float dt)
        {
            if (m_animSM.IsInState("falling"))
            {
                m_physBody.ApplyForce(Vector2.UnitY * -FALLING_SPEED);
            }
            else
            {
                FallEnd();
            }
        }

        private void FallEnd()
        {
            // Set up for unit death sequence.
            // Do this before radial fade out starts so radial won't be colored red.
            m_killedByActor = m_lastAttackedByUnit;
            // The killer is taken from the last attacker, so a fall caused by another unit's
            // action is credited to that unit.
            KilledByActorName = LastAttackedByUnitName;
            bool bSoul = !(m_archetype is UnitArchetype_Shogun); // generals don't get souls
            // The unit dies at m_fallReturnPos, and its position is reset there after the mode
            // change.
            Die(bSoul, m_fallReturnPos);

            ChangeMode(Modes.MOVING);

            if (!(m_archetype is UnitArchetype_Shogun))
            {
                World.Instance.SoundManager.PlayInGameSound("DeathGong", this);
            }

            Position = m_fallReturnPos;

            // Send out message saying this unit fell.
            Messages.DeathByFalling.Sender = this;
            Switchboard.Instance.BroadcastImmediate(Messages.DeathByFalling);

            // Track death by falling if we're doing that Campaign Events work
            if (ScreenPlayLevel.InCampaignMode)
            {   // do this before unit changes state
                ((TerritoryMap)(AngelXNA.Level.Map.Instance.CurrentPage)).GoldSkullProgress.OnDeathByFalling(this);

                // Campaign "Gen Killed Subtracto"
                if (m_archetype is UnitArchetype_Shogun)
                {
                    // Tell GoldSkullProgress that a general was killed and who killed him.
                    ((TerritoryMap)(AngelXNA.Level.Map.Instance.CurrentPage)).GoldSkullProgress.OnGeneralKilled(this, m_killedByActor);
                }
            }
        }

        /// <summary>
        /// Sets the facing direction. A unit that cannot take orders faces the player's selected
        /// unit when that unit is attacking it, or faces its own target when it is remote and
        /// acting; otherwise its direction is zero. An orderable unit faces its target while acting
        /// or selecting a target, and otherwise faces the boid's direction, the stick or this
        /// frame's displacement.
        /// </summary>
        protected void UpdateAnimDirection(Vector2 oldPos)
        {
            if (!ScreenPlayLevel.CanBeIssuedOrders(this))
            {
                m_animSM.Direction = Vector2.Zero;

                // Point toward the unit or skull the player is targeting
                Unit pSelectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
                if (pSelectedUnit != null && pSelectedUnit.GetRawTarget() == this)
                {
                    if (pSelectedUnit.m_actionType == UnitAction.Types.ATTACK)
                    {
                        m_animSM.Direction = pSelectedUnit.Position - Position;
                    }
                }
                else if (IsRemote && m_mode == Unit.Modes.ACTION && m_actionType != UnitAction.Types.PICKUP_SKULL && m_actionType != UnitAction.Types.PICKUP_ITEM && m_target != null)
                {
                    // Assumes m_target is an Actor; the cast throws otherwise.
                    m_animSM.Direction = ((Actor)m_target).Position - Position;
                }
            }
            else
            {
                // Pickups are excluded, so picking up a skull or item does not turn the unit
                // toward it.
                if ((m_mode == Modes.ACTION && m_actionType != UnitAction.Types.PICKUP_SKULL && m_actionType != UnitAction.Types.PICKUP_ITEM) || m_mode == Modes.TARGET_SELECT)
                {
                    Actor pActor = m_target as Actor;
                    if (pActor != null)
                    {
                        m_animSM.Direction = pActor.Position - Position;
                    }
                    else
                    {
                        m_animSM.Direction = Vector2.Zero;
                    }
                    return;
                }
                else // Else pointed toward movement direction.
                {
                    if (IsExecutingOrder && m_boid.IsMoving)
                    {
                        // The boid's direction is used only when its squared length is above 1e-7;
                        // otherwise the fallbacks below apply.
                        if (m_boid.AnimDir.LengthSquared() > 1e-7f)
                        {
                            m_animSM.Direction = m_boid.AnimDir;
                            return;
                        }
                    }

                    // If player's unit(player or ally), allow manual direction change in this state.
                    if (m_owner is UnitOwner_Player && IsExecutingOrder && !ScreenPlayLevel.IgnoreLeftStickDirection() && !IsRemote)
                    {
                        m_animSM.Direction = GetMoveStickDirection();
                    }
                    else if (!World.Instance.IsNetGame || !IsRemote)
                    {
                        // Faces along this frame's displacement; for example, a move from (2,3) to
                        // (2.5,3) gives (0.5,0). In net games remote units keep their current
                        // direction.
                        m_animSM.Direction = Position - oldPos;
                    }
                }
            }
        }

        /// <summary>
        /// Within each primary action that has fewer valid than possible targets,
        /// possible-but-invalid units go DARK and valid ones go BRIGHT. When every possible target
        /// is valid, all of them go BRIGHT. Later actions overwrite earlier ones for units they
        /// share.
        /// </summary>
        public void UpdatePossibleTargetsBrightness() {
            for (int i = 0; i < m_priActions.Length; i++)
            {
                if (m_priActions[i].PossibleTargets.Count > m_priActions[i].ValidTargets.Count)
                {
                    for (int j = 0; j < m_priActions[i].PossibleTargets.Count; j++)
                    {
                        ITargetable t = m_priActions[i].PossibleTargets[j];
                        Unit u = t as Unit;
                        if (u != null)
                        {
                            if (!(m_priActions[i].ValidTargets.Contains(t)))
                            {
                                u.m_colorMode = ColorMode.DARK;
                            }
                            else
                            {
                                u.m_colorMode = ColorMode.BRIGHT;
                            }
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < m_priActions[i].PossibleTargets.Count; j++)
                    {
                        Unit u = m_priActions[i].PossibleTargets[j] as Unit;
                        if (u != null)
                        {
                            u.m_colorMode = ColorMode.BRIGHT;
                        }
                    }
                }
            }

            // Color each opponent unit that couldn't possibly be targeted by this unit a bit more faded out
            ColorMode baseMode = m_mode == Modes.TARGET_SELECT ? ColorMode.MID : ColorMode.DARK;
            // Opponents that no primary action could ever target are set to DARK, or to
            // MID while choosing a target. This overrides the passes above for those
            // units.
            UnitOwner owner = GetOwner();
            if (owner != null)
            {
                for (int i = 0; i < owner.Opponents.Count; i++)
                {
                    ReadOnlyCollection<Unit> units = owner.Opponents[i].AllUnits;
                    for (int j = 0; j < units.Count; j++)
                    {
                        bool bTarget = false;
                        // Contains is linear, so this costs opponent units times primary actions
                        // times the size of each PossibleTargets list.
                        for (int k = 0; k < m_priActions.Length; k++)
                        {
                            bTarget |= m_priActions[k].PossibleTargets.Contains(units[j]);
                        }

                        if (!bTarget)
                        {
                            units[j].m_colorMode = baseMode;
                        }
                    }
                }
            }
        }

    }
}
