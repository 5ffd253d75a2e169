/*
 * Drives a unit's per-turn and per-game lifecycle, and the targeting and radius display that goes
 * with its mode changes. EndTurn settles any fall or pending building entry, hides the shared
 * static radius and bubble actors, resets movement and target state, and picks a resting
 * animation. EndGame and StaticEndGame undo per-unit and shared state between games. ChangeMode
 * compares the new mode against m_mode, which it assigns only at its end, to decide targeting
 * states, camera framing, radius visibility and spirit walls. Target highlighting darkens
 * environment actors into a shared color manager, which RestoreAllBrightness later fades back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.AI;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Messaging;
using AngelXNA.Net;
using AngelXNA.PlacementTool;
using Message = AngelXNA.Messaging.Message;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    {
        /// <summary>
        /// Puts the unit into its idle between-turns state. The order matters: pending movement is
        /// settled first, then UI and physics are reset and the body made static, then the
        /// selection is dropped and any executing order deactivated, before the movement allowance
        /// and target lists are reset.
        /// </summary>
        public void EndTurn()
        {
            // Trip if we're still falling
            if (m_mode == Modes.FALLING)
            {
                // A unit still in the air when the turn ends has its fall finished immediately.
                FallEnd();
            }
            else
            {
                // Finish moving into a building if an order is still executing
                if (!m_owner.IsOnlineRemote && m_hauntingBldg == null)
                {
                    // The building entry is settled only for units controlled on this machine (not
                    // IsOnlineRemote) that are not haunting a building, and only while an order is
                    // still running.
                    if (IsExecutingOrder)
                    {
                        if (m_mode == Modes.MOVING && m_insideBldg == null)
                        {
                            TestMoveIntoBldg(0.0f,false);
                        }
                        // The mode is checked again after the test, so if TestMoveIntoBldg has
                        // switched it to MOVING_INTO_BLDG, UpdateMoveIntoBldg runs with 100.0f in
                        // this same call.
                        if (m_mode == Modes.MOVING_INTO_BLDG)
                        {
                            UpdateMoveIntoBldg(100.0f);
                        }
                    }
                }
            }

            // A non-null Layer is how this code tells that the AP-left bubble is currently in the
            // world, so removal is attempted only then.
            if (m_APLeftBubble.Layer != null)
                World.Instance.Remove(m_APLeftBubble);

            if (s_spellUnlockBubble != null)
            {
                s_spellUnlockBubble.Visible = false;
            }

            // The radius actors are static and shared by all units, so they are hidden here
            // regardless of which one this unit last used.
            ResetDynamics();
            s_moveRadiusActor.Visible = false;
            s_moveRadiusLeftActor.Visible = false;
            s_moveRadiusPreviewActor.Visible = false;
            s_circleActionRadiusActor.Visible = false;
            s_donutActionRadiusActor.Visible = false;
            s_missableActionRadiusActor.Visible = false;
            m_startMovePos = Position;
            RemoveMoveRadiusJoints();

            // A static body is not moved by the physics simulation, so contacts from other bodies
            // cannot shove this unit between turns.
            if (m_physBody != null)
                m_physBody.BodyType = BodyType.Static;

            // Clear previous UI status
            Deselect();

            AIStop();
            ActionCount = 0;

            // Any order still marked as executing is deactivated through the action manager so the
            // next turn starts without one.
            if (IsExecutingOrder)
                UnitActionManager.Instance.Immediate(UnitAction.Types.ORDER_DEACTIVATE, this, null);

            // In collection mode the allowance is set to 10000, which effectively removes the
            // limit. Otherwise it refills to the archetype's full range, so unused movement never
            // carries over.
            if (!InCollectionMode)
            {
                m_moveLeft = m_archetype.m_moveRange;
            }
            else
            {
                m_moveLeft = 10000.0f;
            }
            // Persistent action target indices need to be forgotten after every turn
            for (int i = 0; i < 29; ++i)
            {
                // All 29 slots of the static previous-target array are cleared, so no remembered
                // target survives into the next turn.
                s_actionPrevTargets[i] = null;
            }

            // Clear the target lists
            s_hittableTargets.Clear();
            // With both lists empty, the NotifyTargetsValidity call below finds nothing valid and
            // gives the other live units, skulls, buildings and items the invalid state, which is
            // NONE outside TARGET_SELECT.
            s_missableTargets.Clear();
            NotifyTargetsValidity(s_hittableTargets);

            // Pick the resting animation
            if (HauntingBuilding == null && !IsDead())
            {
                // A shogun whose owner's shogun is not active on the current territory map goes to
                // sleeping, and the method returns early. Any other living, non-haunting unit goes
                // to non_playable. Dead or haunting units keep their current animation.
                if (m_archetype is UnitArchetype_Shogun && m_owner != null && Map.Instance.CurrentPage != null &&
                    !((TerritoryMap) Map.Instance.CurrentPage).PlayerShogunActive[m_owner.MapPlacement])
                {
                    m_animSM.GoToState("sleeping");
                    return;
                }
                m_animSM.GoToState("non_playable");
            }
        }
        /// <summary>
        /// Skipped while a save is being loaded mid-turn, so round-start effects are not triggered
        /// during that load.
        /// </summary>
        public virtual void StartRound()
        {
            if (ScreenPlayLevel.IsLoadingSaveMidTurn())
                return;

            // Do friendly fx
            UnitFX.StartRound(this);
        }
        /// <summary>
        /// Empty hook; because it is virtual, derived unit types can add end-of-round behaviour.
        /// </summary>
        public virtual void EndRound()
        {
        }
        /// <summary>
        /// Returns the unit to archetype defaults after a game. Demon form is undone first, kill
        /// and attacker references and names are cleared, and the flag is told the game ended.
        /// Items are dropped and the tint recomputed from the now-empty list, size goes back to
        /// DefaultScale on both axes, animation speed goes back to 1, and the steering boid is
        /// removed.
        /// </summary>
        public void EndGame()
        {
            if (m_archetype != null && IsDemon())
            {
                m_archetype.Undemonify(this);
            }
            m_killedByActor = null;
            m_lastAttackedByUnit = null;
            LastAttackedByUnitName = null;
            KilledByActorName = null;
            SpriteObject.Actor = null;
            m_flag.EndGame();
            m_items.Clear();
            UpdateItemTint();
            Size = new Vector2(m_archetype.DefaultScale, m_archetype.DefaultScale);
            SpriteObject.AnimTimeScale = 1.0f;

            SteeringBoidManager.Instance.Remove(m_boid);
        }
        /// <summary>
        /// Static counterpart to EndGame for the actors all units share. Each radius actor is
        /// removed only if its Layer is set, and that Layer is then nulled so a second call skips
        /// it; its proxy is removed with it. The bubbles are removed whenever they exist, with
        /// their text cleared and visibility off. The selection effect is taken out of the world
        /// last.
        /// </summary>
        public static void StaticEndGame()
        {
            // So may not be the best place to put it, but we're going to put the resetting back of shared stuff here, for lack of a better place.
            if (s_donutActionRadiusActor != null)
            {
                if (s_donutActionRadiusActor.Layer != null)
                {
                    World.Instance.Remove(s_donutActionRadiusActor);
                    s_donutActionRadiusActor.Layer = null;
                    World.Instance.Remove(s_actionRadiusProxy);
                }
            }
            if (s_circleActionRadiusActor != null)
            {
                if (s_circleActionRadiusActor.Layer != null)
                {
                    World.Instance.Remove(s_circleActionRadiusActor);
                    s_circleActionRadiusActor.Layer = null;
                    World.Instance.Remove(s_actionRadiusProxy);
                }
            }
            if (s_missableActionRadiusActor != null)
            {
                if (s_missableActionRadiusActor.Layer != null)
                {
                    World.Instance.Remove(s_missableActionRadiusActor);
                    s_missableActionRadiusActor.Layer = null;
                    World.Instance.Remove(s_actionRadiusProxy);
                }
            }
            if (s_moveRadiusActor != null)
            {
                if (s_moveRadiusActor.Layer != null)
                {
                    World.Instance.Remove(s_moveRadiusActor);
                    s_moveRadiusActor.Layer = null;
                    World.Instance.Remove(s_moveRadiusProxy);
                }
            }
            if (s_moveRadiusLeftActor != null)
            {
                if (s_moveRadiusLeftActor.Layer != null)
                {
                    World.Instance.Remove(s_moveRadiusLeftActor);
                    s_moveRadiusLeftActor.Layer = null;
                    World.Instance.Remove(s_moveRadiusLeftProxy);
                }
            }
            if (s_moveRadiusPreviewActor != null)
            {
                if (s_moveRadiusPreviewActor.Layer != null)
                {
                    World.Instance.Remove(s_moveRadiusPreviewActor);
                    s_moveRadiusPreviewActor.Layer = null;
                    World.Instance.Remove(s_moveRadiusPreviewProxy);
                }
            }
            if (s_spellUnlockBubble != null)
            {
                World.Instance.Remove(s_spellUnlockBubble);
                s_spellUnlockBubble.TextLabel.Clear();
                s_spellUnlockBubble.Layer = null;
                s_spellUnlockBubble.Visible = false;
            }
            if (s_errorMsgBubble != null)
            {
                World.Instance.Remove(s_errorMsgBubble);
                s_errorMsgBubble.TextLabel.Clear();
                s_errorMsgBubble.Layer = null;
                s_errorMsgBubble.Visible = false;
            }

            SelectedFX.RemoveFromWorld();
        }
        /// <summary>
        /// Every read of m_mode before the final assignment sees the old mode, which is how the
        /// code tells entering a mode from leaving it. The push timer is reset even when the mode
        /// is unchanged. Camera framing, radius updates and spirit walls also run on repeated calls
        /// with the same mode.
        /// </summary>
        public void ChangeMode(Modes newMode)
        {
            m_moveThruBldgPushTime = 0.0f;

            if (m_mode != newMode)
            {
                // Make sure LOS is updated after mode changes.
                m_bPosDirtyForAttack = true;

                // Refresh the targets if just entering that mode
                if (newMode == Modes.TARGET_SELECT)
                {
                    // On entry into targeting, velocity is zeroed so the unit stops moving, and
                    // the action's target list is rebuilt.
                    UnitAction act = GetAction(m_actionType);
                    if (m_physBody != null)
                        m_physBody.LinearVelocity = Vector2.Zero;
                    if (act != null)
                        act.UpdateTargets(this);
                }
                // Reset the targeting states if coming out of targeting mode
                else if (newMode != Modes.TARGET_SELECT && m_mode == Modes.TARGET_SELECT)
                {
                    UnitAction act = GetAction(m_actionType);
                    if (act != null)
                    {
                        // Only a move into ACTION keeps targeting visuals: the chosen m_target
                        // becomes ACTING and the rest NOTACTING, with outlines only for list
                        // indices below NUM_OUTLINES_PERF_THRESHOLD. Any other destination resets
                        // each target to NONE with no outline. Null entries are skipped but still
                        // count toward the index.
                        for (int i = 0; i < act.PossibleTargets.Count; i++)
                        {
                            if (act.PossibleTargets[i] != null)
                            {
                                if (newMode == Modes.ACTION)
                                {
                                    if (act.PossibleTargets[i] == m_target)
                                        act.PossibleTargets[i].SetTargetingState(TargetingState.ACTING, this, m_actionType, i < NUM_OUTLINES_PERF_THRESHOLD);
                                    else
                                        act.PossibleTargets[i].SetTargetingState(TargetingState.NOTACTING, this, m_actionType, i < NUM_OUTLINES_PERF_THRESHOLD);
                                }
                                else
                                {
                                    act.PossibleTargets[i].SetTargetingState(TargetingState.NONE, this, m_actionType, false);
                                }
                            }
                        }
                    }

                    // GUST, TYPHOON and SPELL_LIGHTNING keep the environment darkened when going
                    // into ACTION; every other exit from targeting fades brightness back.
                    bool spiritGrenade = (newMode == Modes.ACTION && (m_actionType == UnitAction.Types.GUST || m_actionType == UnitAction.Types.TYPHOON || m_actionType == UnitAction.Types.SPELL_LIGHTNING));
                    if (!spiritGrenade)
                    {
                        // restore environment's brightness if NOT spirit grenade
                        RestoreAllBrightness();
                    }

                    RemoveMissBubble();
                }

                // Stop looking for near enemies that may be an immediate target
                if (m_mode == Modes.AVOIDING_UNIT)
                    AvoidUnitStop();

                // Trigger fall code at any stage if we're being forced into this mode
                if (newMode == Modes.FALLING)
                    Fall(Position, LinearVelocity);
            }
            
            // Handle camera framing for target selection
            if (newMode != Modes.TARGET_SELECT)
            {
                // The view is restored only when actually leaving targeting with target zoom on,
                // bringing back the zoom and offset that FrameTargets saved on entry.
                if (m_mode == Modes.TARGET_SELECT && s_bTargetZoom)
                {
                    FrameClear();
                }
            }
            else if (s_bTargetZoom)
            {
                // Runs on every call with TARGET_SELECT, repeats included. FrameTargets saves the
                // camera only when the old mode was not TARGET_SELECT, so a repeat reframes
                // without overwriting the saved view.
                FrameTargets(m_actionType);
            }

            // Set up state update for UI updates where needed
            if (m_bSelected)
            {
                // Manual override to turn off action radius actors depending on type and mode that we don't need to know about outside here
                if (newMode == Modes.TARGET_SELECT)
                {
                    UnitAction act = GetAction(m_actionType);
                    // A missing action, or one whose target type is NONE, hides the radius even in
                    // targeting mode.
                    s_actionRadiusActor.Visible = (act != null && !(act.TargetType == UnitAction.Targets.NONE));
                }
                else
                {
                    s_actionRadiusActor.Visible = false;
                }

                if (s_actionRadiusActor.Visible)
                {
                    s_actionRadiusActor.Position = Position;
                    // Example: with a max range of 10 and an m_solidHitRange of 0.6, the missable
                    // ring is 20 across with an inner radius of 6. The solid action circle is 12
                    // across, so the ring shows only the band from 6 to 10.
                    if (m_actionType == UnitAction.Types.ATTACK)
                    {
                        // Attack's missable radius actually is action radius, solid part is the min (clipping out the first few range slots)
                        float maxRadius = GetActionRangeMax(m_actionType);
                        s_missableActionRadiusActor.Size = 2.0f * maxRadius * Vector2.One;
                        s_missableActionRadiusActor.Position = Position;
                        s_missableActionRadiusActor.Visible = true;
                        s_missableActionRadiusActor.InnerRadius = (m_archetype.m_solidHitRange) * maxRadius;
                        s_actionRadiusActor.Size = m_archetype.m_solidHitRange * s_missableActionRadiusActor.Size;
                    }
                    else
                    {
                        s_actionRadiusActor.Size = 2.0f * GetActionRangeMax(m_actionType) * Vector2.One;
                        s_missableActionRadiusActor.Visible = false;
                    }
                }
                else
                    s_missableActionRadiusActor.Visible = false;
            }

            // Manual override to turn on move radius actor if needed
            if (m_bSelected)
            {
                // The move radius shows only while an order is executing in one of the moving
                // modes. When shown, its color is set to white and any pending ChangeColorTo is
                // cleared.
                s_moveRadiusActor.Visible =
                (IsExecutingOrder && (newMode == Modes.MOVING || newMode == Modes.MOVING_INTO_BLDG || newMode == Modes.AVOIDING_UNIT));
                if ( s_moveRadiusActor.Visible )
                {
                    s_moveRadiusActor.Color = Color.White ;
                    s_moveRadiusActor.ClearChangeColorTo() ;
                }

                RadiusActor a = s_moveRadiusPreviewActor;

                // The preview diameter is twice the remaining move plus 3; for example, 4 left
                // gives 11. Below PLAYER_MOVE_THRESHOLD the preview shrinks to zero size.
                if (m_moveLeft >= PLAYER_MOVE_THRESHOLD)
                {
                    a.Size = Vector2.One * (m_moveLeft*2.0f + 3.0f);
                }
                else
                {
                    a.Size = Vector2.Zero;
                }
            }

            // Spirit walls are active while acting, targeting or avoiding units
            if (m_owner != null && m_owner.SpiritWallMgr != null)
                m_owner.SpiritWallMgr.ActivateSpiritWalls(newMode == Modes.ACTION || newMode == Modes.TARGET_SELECT || newMode == Modes.AVOIDING_UNIT);

            // Remember the new state
            m_mode = newMode;
            // Runs after m_mode is assigned, so the preview update sees the new mode.
            UpdateMoveRadiusPreview();
        }
        /// <summary>
        /// The other radius is hidden first because both calls drive the same shared actors; hiding
        /// afterwards would turn off what was just shown.
        /// </summary>
        public void ShowAttackRadius(bool show)
        {
            // hide other radii
            ShowRadius(false, UnitAction.Types.PICKUP_ITEM);

            // show attack radius, with inner radius
            ShowRadius(show, UnitAction.Types.ATTACK);
        }
        /// <summary>
        /// The ATTACK radius is hidden before the pickup radius is shown, for the same shared-actor
        /// reason as in ShowAttackRadius.
        /// </summary>
        public void ShowAcquireRadius(bool show)
        {
            // hide other radii
            ShowRadius(false, UnitAction.Types.ATTACK);

            // show acquire item radius with no inner radius
            ShowRadius(show, UnitAction.Types.PICKUP_ITEM);
        }
        /// <summary>
        /// Points the shared s_actionRadiusActor at the donut actor when the action's minimum range
        /// is positive, otherwise at the plain circle, and repoints the proxy to match. Later code,
        /// such as ChangeMode and the hide branch here, acts on whichever actor was chosen.
        /// </summary>
        public void ShowRadius(bool show, UnitAction.Types actionType)
        {
            if (show)
            {
                // This is a bit ugly.  Depends on outer data formats that change with action type.
                float innerRadius = GetActionRangeMin(actionType);
                if (innerRadius > 0.0f)
                {
                    s_actionRadiusActor = s_donutActionRadiusActor;
                    s_actionRadiusActor.InnerRadius = innerRadius;
                    s_actionRadiusProxy.SourceActor = s_donutActionRadiusActor;
                }
                else
                {
                    s_actionRadiusActor = s_circleActionRadiusActor;
                    s_actionRadiusProxy.SourceActor = s_circleActionRadiusActor;
                }

                // Must show full outer radius or "missable" area, when visible, regardless of other actor sizing
                s_missableActionRadiusActor.Position = Position;

                // The missable ring is always sized to the full max range but is visible only for
                // ATTACK. The solid actor is scaled by m_solidHitRange for every action type.
                float maxRadius = GetActionRangeMax(actionType);
                s_missableActionRadiusActor.Size = 2.0f * maxRadius * Vector2.One;

                // Missable radius is present only for attack
                s_missableActionRadiusActor.Visible = (actionType == UnitAction.Types.ATTACK);
                if (actionType == UnitAction.Types.ATTACK)
                    s_missableActionRadiusActor.InnerRadius = (m_archetype.m_solidHitRange) * maxRadius;

                // Beat (and overwrite) any fading effect with new settings
                s_missableActionRadiusActor.Color = Microsoft.Xna.Framework.Color.Multiply(Microsoft.Xna.Framework.Color.DarkOrange, 0.5f);
                s_missableActionRadiusActor.FillColor = Microsoft.Xna.Framework.Color.Multiply(s_missableActionRadiusActor.Color, 0.5f);
                // SkipColorChange lets the new colors take effect at once instead of being
                // replaced by an earlier fade still in progress.
                s_missableActionRadiusActor.SkipColorChange();

                s_actionRadiusActor.Position = Position;
                s_actionRadiusActor.Size = m_archetype.m_solidHitRange * s_missableActionRadiusActor.Size;
                s_actionRadiusActor.Color = Microsoft.Xna.Framework.Color.Multiply(GetActionRadiusColor(actionType),0.5f);
                s_actionRadiusActor.FillColor = Microsoft.Xna.Framework.Color.Multiply(s_actionRadiusActor.Color, 0.5f);
                s_actionRadiusActor.Visible = true;
                s_actionRadiusActor.SkipColorChange();
            }
            else
            {
                // Hiding affects whichever actor s_actionRadiusActor refers to from the last show
                // call.
                s_actionRadiusActor.Visible = false;
                s_missableActionRadiusActor.Visible = false;
            }
        }
        /// <summary>
        /// Sets the targeting state of units, skulls, buildings and items on the current territory
        /// map from their membership in validTargets. In TARGET_SELECT, valid becomes NOTSELECTED
        /// and invalid NOTVALID; otherwise valid becomes GLEAM and invalid NONE. This unit and its
        /// current m_target are left untouched.
        /// </summary>
        public void NotifyTargetsValidity(List<ITargetable> validTargets)
        {
            ReadOnlyCollection<Unit> units = ((TerritoryMap)Map.Instance.CurrentPage).AllUnits;

            TargetingState targetType =   (m_mode == Modes.TARGET_SELECT) ? TargetingState.NOTSELECTED : TargetingState.GLEAM;
            TargetingState invalidType = (m_mode == Modes.TARGET_SELECT) ? TargetingState.NOTVALID : TargetingState.NONE;

            // Outlines are only drawn during target selection
            bool targetSelecting = (m_mode == Modes.TARGET_SELECT);

            // The resurrect action is looked up only when no action or RESURRECT is chosen, so
            // dead units can only be considered in that case.
            UnitAction resurrect = m_actionType == UnitAction.Types.NONE || m_actionType == UnitAction.Types.RESURRECT ? GetAction(UnitAction.Types.RESURRECT) : null;

            int count = 0;
            for (int i = 0; i < units.Count; ++i)
            {
                if (units[i] != this && units[i] != m_target)
                {
                    // Dead units are skipped unless the resurrect action lists them as valid
                    // targets.
                    if (!units[i].IsDead() || (null != resurrect && resurrect.ValidTargets.Contains(units[i])))
                    {
                        if (validTargets.Contains(units[i]))
                        {
                            // count is incremented before the comparison, so outlines go to at
                            // most NUM_OUTLINES_PERF_THRESHOLD - 1 valid units; a threshold of 5
                            // outlines the first 4. No outlines are drawn outside target
                            // selection.
                            ++count;
                            units[i].SetTargetingState(targetType, this, m_actionType, targetSelecting && count < NUM_OUTLINES_PERF_THRESHOLD);
                        }
                        else
                        {
                            units[i].SetTargetingState(invalidType, this, m_actionType, false);
                        }
                    }
                }
            }

            for (int i = 0; i < Skull.Skulls.Count; ++i)
            {
                if (Skull.Skulls[i] != m_target)
                {
                    // A skull whose corpse unit is already a resurrect target was handled in the
                    // unit loop, so it is skipped here. Otherwise the skull is updated only when
                    // it has no corpse or its corpse is dead.
                    if (null == resurrect || null == Skull.Skulls[i].CorpseUnit || !resurrect.ValidTargets.Contains(Skull.Skulls[i].CorpseUnit))
                    {
                        if (null == Skull.Skulls[i].CorpseUnit || Skull.Skulls[i].CorpseUnit.IsDead())
                        {
                            if (validTargets.Contains(Skull.Skulls[i]))
                            {
                                Skull.Skulls[i].SetTargetingState(targetType, this, m_actionType, true);
                            }
                            else
                            {
                                Skull.Skulls[i].SetTargetingState(invalidType, this, m_actionType, false);
                            }
                        }
                    }
                }
            }

            ReadOnlyCollection<Building> buildings = ((TerritoryMap)Map.Instance.CurrentPage).AllBuildings;

            for (int i = 0; i < buildings.Count; ++i)
            {
                if (validTargets.Contains(buildings[i]))
                {
                    buildings[i].SetTargetingState(targetType, this, m_actionType, true);
                }
                else
                {
                    buildings[i].SetTargetingState(invalidType, this, m_actionType, false);
                }
            }

            ReadOnlyCollection<UnitItem> items = ((TerritoryMap)Map.Instance.CurrentPage).AllItems;

            for (int i = 0; i < items.Count; ++i)
            {
                if (validTargets.Contains(items[i]))
                {
                    items[i].SetTargetingState(targetType, this, m_actionType, true);
                }
                else
                {
                    items[i].SetTargetingState(invalidType, this, m_actionType, false);
                }
            }

            // Darkening happens only in targeting mode; on leaving that mode, ChangeMode calls
            // RestoreAllBrightness to undo it.
            if (m_mode == Modes.TARGET_SELECT)
            {
                DarkenEnvironment();
            }
        }
        /// <summary>
        /// Use to darken all environment actors (layers and contents)
        /// </summary>
        public static void DarkenEnvironment()
        {
            // Named layers are handled only if they are not batch-rendered. Batch-rendered layers,
            // named or not, are picked up by DarkenBatchableLayers, which visits every layer.
            DarkenLayerActors("Superbottom");
            DarkenLayerActors("Base");
            DarkenLayerActors("Ground");
            DarkenLayerActors("Map Images");
            DarkenLayerActors("DrawMid");
            DarkenLayerActors("Sakura Petals");
            DarkenBatchableLayers();
        }

        /// <summary>
        /// Registers each Actor in a non-batched layer with s_worldActorColorMgr. A missing layer
        /// or a batched one is ignored, and renderables that are not Actors are skipped.
        /// </summary>
        public static void DarkenLayerActors(string layerName)
        {
            RenderLayer layer = World.Instance.GetLayer(layerName);
            if (layer != null)
            {
                if(!layer.m_bCanBatchRender)
                {
                    for (int i = 0; i < layer.Renderables.Count; ++i)
                    {
                        Actor a = layer.Renderables[i] as Actor;

                        if (a != null)
                        {
                            s_worldActorColorMgr.Add(a);
                        }
                    }
                }
            }
        }

        public static void DarkenBatchableLayers()
        {
            // UpdateAllLayers hands each layer to DarkenBatchLayer, which keeps only the
            // batch-rendered ones.
            World.Instance.UpdateAllLayers(DarkenBatchLayer);
        }

        public static void DarkenBatchLayer(RenderLayer layer)
        {
            if (layer.m_bCanBatchRender )
            {
                // Batched layers whose name contains RicePaddies are left at full brightness.
                if (layer.Name.IndexOf("RicePaddies") < 0)
                {
                    for (int i = 0; i < layer.Renderables.Count; ++i)
                    {
                        Actor a = layer.Renderables[i] as Actor;

                        if (a != null)
                        {
                            s_worldActorColorMgr.Add(a);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as DarkenLayerActors, but into s_filmActorColorMgr. Keeping a separate manager
        /// lets film coloring and targeting darkness be restored independently.
        /// </summary>
        public static void FilmColorLayerActors(string layerName)
        {
            RenderLayer layer = World.Instance.GetLayer(layerName);
            if (layer != null)
            {
                if (!layer.m_bCanBatchRender)
                {
                    for (int i = 0; i < layer.Renderables.Count; ++i)
                    {
                        Actor a = layer.Renderables[i] as Actor;

                        if (a != null)
                        {
                            s_filmActorColorMgr.Add(a);
                        }
                    }
                }
            }
        }

        public static void FilmColorBatchableLayers()
        {
            World.Instance.UpdateAllLayers(FilmColorBatchLayer);
        }

        public static void FilmColorBatchLayer(RenderLayer layer)
        {
            // Unlike DarkenBatchLayer, no layer is excluded by name here.
            if (layer.m_bCanBatchRender)
            {
                for (int i = 0; i < layer.Renderables.Count; ++i)
                {
                    Actor a = layer.Renderables[i] as Actor;

                    if (a != null)
                    {
                        s_filmActorColorMgr.Add(a);
                    }
                }
            }
        }
        public static void FilmColorEnvironment()
        {
            // Unlike DarkenEnvironment, this includes the Units layer and leaves out Superbottom
            // and Ground.
            FilmColorLayerActors("Base");
            FilmColorLayerActors("Map Images");
            FilmColorLayerActors("DrawMid");
            FilmColorLayerActors("Sakura Petals");
            FilmColorLayerActors("Units");
            FilmColorBatchableLayers();
        }

        public static void RemoveFilmColorEnvironment()
        {
            // Only the film manager is restored; actors held by s_worldActorColorMgr are not
            // touched.
            s_filmActorColorMgr.RestoreAll();
        }

        public static void RemoveGeneralFromFilmColorEnvironment(Unit general)
        {
            // A null general is ignored; otherwise only that unit is removed from the film
            // manager.
            if (general != null)
                s_filmActorColorMgr.Remove(general);
        }

        /// <summary>
        /// Removes the actor from both color managers; null is ignored.
        /// </summary>
        public static void RemoveActorFromColorManagers(Actor a)
        {
            if (a != null)
            {
                s_filmActorColorMgr.Remove(a);
                s_worldActorColorMgr.Remove(a);
            }
        }

        /// <summary>
        /// Camera framing range.
        /// </summary>
        private void FrameClear()
        {
            // Restores the view saved by FrameTargets. The camera target is released, and the
            // saved zoom is applied through the play level only when that is the current screen.
            // The offset is cleared and then set to the saved one.
            World.Instance.Camera.ClearTargetPosition();

            ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (level != null)
            {
                level.GameEventZoom(m_targetPrevCamZoom);
            }

            World.Instance.Camera.ClearOffset();
            World.Instance.Camera.AddOffset(m_targetPrevCamOffset);
        }
        /// <summary>
        /// Frames the unit together with its valid targets, and with its action range when that
        /// overlaps them.
        /// </summary>
        private void FrameTargets(UnitAction.Types actionType)
        {
            // Store camera position before any potential framings are done (avoid framing the framing).
            if (m_mode != Modes.TARGET_SELECT)
            {
                // ChangeMode calls this before assigning m_mode, so the old mode is still visible
                // here and the view is saved only on entry into targeting.
                m_targetPrevCamZoom = World.Instance.Camera.ZoomLevel;
                m_targetPrevCamOffset = World.Instance.Camera.GetOffset();
            }

            // Start by framing the active unit
            BoundingBox2D boundingBox = BoundingBox;

            UnitAction act = GetAction(actionType);
            if (act != null)
            {
                // Merge in the bounds of each valid target
                for (int i = 0; i < act.ValidTargets.Count; ++i)
                {
                    // Each target adds a box from its position minus (3, 3) to its position plus
                    // (3, 8); a target at (10, 0) adds (7, -3) to (13, 8).
                    if (act.ValidTargets[i] != null)
                    {
                        // Pad around each target's position
                        boundingBox =
                            BoundingBox2D.CreateMerged( boundingBox,
                                new BoundingBox2D( act.ValidTargets[i].GetPos() - new Vector2(3.0f, 3.0f),
                                                   act.ValidTargets[i].GetPos() + new Vector2(3.0f, 8.0f) ) )  ;
                    }
                }

                // Merge in the bounds of the selected unit's action radius
                float zMargin = 9.0f; // Zoom out a bit more

                float rangeMax = GetActionRangeMax(actionType);

                Vector2 radiusVec = new Vector2(rangeMax,rangeMax);
                BoundingBox2D boundingBoxActionRadius = new BoundingBox2D(Position - radiusVec, Position + radiusVec);
                BoundingBox2D.ContainmentType containmentType = boundingBox.Contains(boundingBoxActionRadius);
                // When Contains reports that the targets' box contains the square around the
                // action range, that square becomes the frame with the tighter margin of 5. On
                // partial overlap the two are merged, also with margin 5. If they do not meet, the
                // range square is ignored and the margin stays 9.
                if (containmentType == BoundingBox2D.ContainmentType.Contains)
                {
                    // Use the tighter zoom here
                    zMargin = 5.0f;

                    // Make the radius the actual extent of the frame
                    boundingBox = boundingBoxActionRadius;
                }
                else if (containmentType == BoundingBox2D.ContainmentType.Intersects)
                {
                    // Merge on partial overlap and zoom tighter around it
                    zMargin = 5.0f ;
                    boundingBox = BoundingBox2D.CreateMerged(boundingBox, boundingBoxActionRadius);
                }

                // Frame based on combined bounds
                World.Instance.Camera.Frame(boundingBox, zMargin);
            }
        }

        /// <summary>
        /// Acts only for units of the local player, and only once no orders remain: units not yet
        /// issued orders are set to DARK and the rest to BRIGHT. While orders remain, colors are
        /// left as they are.
        /// </summary>
        public void UpdateAlliesBrightness()
        {
            UnitOwner thisOwner = GetOwner();
            if (thisOwner == null || thisOwner != ScreenPlayLevel.GetPlayer())
                return;

            ReadOnlyCollection<Unit> units = thisOwner.AliveUnits;

            // If out of orders, dim every unit that hasn't been issued orders.
            if (ScreenPlayLevel.GetOrdersRemaining() == 0)
            {
                for (int i = 0; i < units.Count; ++i)
                {
                    if (ScreenPlayLevel.HasBeenIssuedOrders(units[i]) == false)
                    {
                        units[i].m_colorMode = ColorMode.DARK;
                    }
                    else
                    {
                        units[i].m_colorMode = ColorMode.BRIGHT;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the brightness of skulls, buildings, items and darkened environment actors.
        /// </summary>
        public static void RestoreAllBrightness()
        {
            // Snap colors when saving / saved
            if (ScreenPlayLevel.IsSaving || 
                (World.Instance.GameManager != null && World.Instance.GameManager.HasDialog(typeof(DialogSaveInProgress))))
            {
                // While a save is running, colors are snapped instead of faded, so the saved state
                // is not captured mid-fade.
                RestoreAllBrightnessInstant();
                return;
            }


            // A skull lying on the ground with a corpse recolors its corpse unit instead of
            // itself; picked-up or corpseless skulls recolor themselves.
            for (int i = 0; i < Skull.Skulls.Count; ++i)
            {
                if (Skull.Skulls[i].IsPickedUp == false && Skull.Skulls[i].CorpseUnit != null)
                {
                    Skull.Skulls[i].CorpseUnit.ChangeColorTo(s_brightnessFull, COLOR_CHANGE_TIME, true);
                }
                else
                {
                    Skull.Skulls[i].ChangeColorTo( s_brightnessFull, COLOR_CHANGE_TIME, true );
                }
            }


            ReadOnlyCollection<Building> buildings = ((TerritoryMap)Map.Instance.CurrentPage).AllBuildings;
            for (int i = 0; i < buildings.Count; ++i)
            {
                // Buildings fade back to their own OriginalColor rather than to full brightness.
                buildings[i].ChangeColorTo( buildings[i].OriginalColor, COLOR_CHANGE_TIME, true );
            }

            ReadOnlyCollection<UnitItem> items = ((TerritoryMap)Map.Instance.CurrentPage).AllItems;
            for (int i = 0; i < items.Count; ++i)
            {
                items[i].ChangeColorTo(s_brightnessFull, COLOR_CHANGE_TIME, true);
            }

            // Environment actors collected by DarkenEnvironment are restored last.
            s_worldActorColorMgr.RestoreAll();
        }

        /// <summary>
        /// Restore all brightness levels instantly.
        /// Use before saving so thumbnail photo quad looks correct.
        /// </summary>
        public static void RestoreAllBrightnessInstant()
        {
            // Covers skulls, buildings and items only; environment actors are snapped back by
            // PreSave through s_worldActorColorMgr.RestoreAllInstant.
            for (int i = 0; i < Skull.Skulls.Count; ++i)
            {
                if (Skull.Skulls[i].IsPickedUp == false && Skull.Skulls[i].CorpseUnit != null)
                {
                    Skull.Skulls[i].CorpseUnit.Color = s_brightnessFull;
                }
                else
                {
                    Skull.Skulls[i].Color = s_brightnessFull;
                }
            }

            ReadOnlyCollection<Building> buildings = ((TerritoryMap)Map.Instance.CurrentPage).AllBuildings;
            for (int i = 0; i < buildings.Count; ++i)
            {
                buildings[i].Color = buildings[i].OriginalColor;
            }

            ReadOnlyCollection<UnitItem> items = ((TerritoryMap)Map.Instance.CurrentPage).AllItems;
            for (int i = 0; i < items.Count; ++i)
            {
                items[i].Color = s_brightnessFull;
            }
        }

        /// <summary>
        /// Do what needs to be done to get the playfield into expected state "pre-save"  i.e. restore all brightness, etc.
        /// </summary>
        public static void PreSave()
        {
            s_worldActorColorMgr.RestoreAllInstant();
        }

        /// <summary>
        /// Updates compendium of Color-Changing Actors.
        /// </summary>
        public static void UpdateActorColorMgr()
        {
            s_worldActorColorMgr.Update();
        }

        /// <summary>
        /// Calculates the damage this unit deals to the defender.
        /// </summary>
        public int CalcDamage(Unit defender, bool bCounterAttack)
        {
            // Example: offense 5 against defense 4 gives 5 + 3 - 4 = 4, and as a counter with an
            // m_counterDmgReduce of 2 it becomes 2. A result of -1 is raised to 1, or to 0 if the
            // defender is blessed. A null defender takes 0.
            if(defender == null)
                return 0;

            // Indicated damage is attack + 3 - defense
            int netDamage = OffenseStat + 3 - defender.DefenseStat;

            // Counter attack weaker?
            if (bCounterAttack)
                netDamage -= defender.GetArchetype().m_counterDmgReduce;

            // All attacks are at least 1 unless blessed.
            if (UnitFX.HasFX(UnitFX.FXType.Bless, defender))
                return Math.Max(netDamage, 0);
            else
                return Math.Max(netDamage, 1);
        }

        /// <summary>
        /// Some times we need to know how much damage a unit will take without changing his health first.
        /// </summary>
        public int CalcDamageWithHealth(Unit defender, bool bCounterAttack, int testHealth)
        {
            if (defender == null || testHealth <= 0)
            {
                return 0;
            }
            // This unit's health is swapped for testHealth only for the CalcDamage call and put
            // back afterwards. A null defender or a testHealth of zero or less returns 0 without
            // touching health.
            var oldHealth = m_healthLeft;
            m_healthLeft = testHealth;
            int damage = CalcDamage(defender, bCounterAttack);
            m_healthLeft = oldHealth;
            return damage;
        }
    }
}
