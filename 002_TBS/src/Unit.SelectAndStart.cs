/*
 * Handles what a unit does when it is selected, deselected, shows an error, starts the game or
 * starts a turn. The error methods share one static bubble, and each unit's m_drawMsgTimer holds a
 * message on screen for a minimum time. Select and Deselect toggle m_bSelected, resize the sprite
 * and drive the shared static radius actors, which StaticStartGame first puts into render layers.
 * StartGame sets a unit up after a fresh start or a save load: it relinks saved names to live
 * actors, rebuilds effects, skulls and demon form, the bounding box and building occupancy.
 * StartTurn then resets the unit's per-turn move, action and healing state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Messaging;
using AngelXNA.Net;
using AngelXNA.PlacementTool;

using TBS.Properties;

using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    {
        /// <summary>
        /// Shows the no-move text in the shared bubble. The timer is refreshed on every call, even
        /// when the text is not redrawn, so repeated calls keep the message up. The hold is
        /// COLOR_CHANGE_TIME with a gamepad and 0.70 s otherwise.
        /// </summary>
        public void ErrorMsgNoMove(bool bUsingGamepad)
        {
            // A positive timer means a message is still showing, so the text is rewritten only
            // after it runs out. The bubble is rebounced only when hidden; a visible bubble just
            // swaps its text without restarting the bounce.
            if (m_drawMsgTimer <= 0.0f)
            {
                if (s_errorMsgBubble.Visible == false)
                {
                    s_errorMsgBubble.Rebounce();
                }
                s_errorMsgBubble.TextLabel.Clear();
                s_errorMsgBubble.TextLabel.AddText(AllResources.HUD_UNITMSG_NOMOVE);
                s_errorMsgBubble.EnableBubbleBits(true);
            }

            if (bUsingGamepad)
            {
                m_drawMsgTimer = COLOR_CHANGE_TIME;
            }
            else
            {
                m_drawMsgTimer = 0.70f;
            }
         }

        /// <summary>
        /// Same pattern as ErrorMsgNoMove, with a fixed 0.5 s hold. The hold is refreshed on every
        /// call, whether or not the text was redrawn.
        /// </summary>
        public void ErrorMsgNoTargets()
        {
            if (m_drawMsgTimer <= 0.0f)
            {
                if (s_errorMsgBubble.Visible == false)
                {
                    s_errorMsgBubble.Rebounce();
                }
                s_errorMsgBubble.TextLabel.Clear();
                s_errorMsgBubble.TextLabel.AddText(AllResources.HUD_UNITMSG_NOTARGETS);
                s_errorMsgBubble.EnableBubbleBits(true);
                
            }

            m_drawMsgTimer = 0.5f;
        }

        /// <summary>
        /// Same pattern as ErrorMsgNoTargets: text is drawn only once the timer has expired, and
        /// the 0.5 s hold is refreshed on every call.
        /// </summary>
        public void ErrorMsgNoTargetsValid()
        {
            if (m_drawMsgTimer <= 0.0f)
            {
                if (s_errorMsgBubble.Visible == false)
                {
                    s_errorMsgBubble.Rebounce();
                }
                s_errorMsgBubble.TextLabel.Clear();
                s_errorMsgBubble.TextLabel.AddText(AllResources.HUD_UNITMSG_NOTARGETSVALID);
                s_errorMsgBubble.EnableBubbleBits(true);
            }

            m_drawMsgTimer = 0.5f;
        }

        public void ErrorMsgNoRice()
        {
            if (m_drawMsgTimer <= 0.0f)   //normally we want a minimum display time, but for an ability we're activating, we want it to appear
            {
                // Unlike the methods above, the timer is set only when the text is drawn, so
                // repeated calls do not stretch the display time.
                m_drawMsgTimer = 0.5f;

                if (s_errorMsgBubble.Visible == false)
                {
                    s_errorMsgBubble.Rebounce();
                }

                s_errorMsgBubble.TextLabel.Clear();
                s_errorMsgBubble.TextLabel.AddText(AllResources.HUD_UNITMSG_NOTARGETSVALID);
                s_errorMsgBubble.EnableBubbleBits(true);
            }  
        }

        /// <summary>
        /// Shows the no-orders text with a 1 s hold. Like ErrorMsgNoRice, the hold is set only when
        /// the text is drawn.
        /// </summary>
        public void ErrorMsgNoOrders()
        {
            if (m_drawMsgTimer <= 0.0f)
            {
                m_drawMsgTimer = 1f;

                if (s_errorMsgBubble.Visible == false)
                {
                    s_errorMsgBubble.Rebounce();
                }

                s_errorMsgBubble.TextLabel.Clear();
                s_errorMsgBubble.TextLabel.AddText(AllResources.HUD_UNITMSG_NOORDERS);
                s_errorMsgBubble.EnableBubbleBits(true);
            }

            // The cancel sound plays on every call, even while the bubble text is held back by the
            // timer.
            World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", this);
        }

        /// <summary>
        /// Marks the unit selected and registers it with SelectedFX. It then picks a selection
        /// animation, rebuilds the move radius, shows the remaining action points and grows the
        /// sprite. Deselect reverses these steps.
        /// </summary>
        public void Select()
        {
            SelectedFX.Instance.SetUnit(this);

            // The previous value is captured before it is overwritten, so the rumble fires only
            // when the unit changes from unselected to selected, not when it is selected again.
            bool wasSelected = m_bSelected;

            m_bSelected = true;
            ChangeMode(Modes.MOVING);

            // Units the local player cannot order, or does not own, get a zero-size move radius
            // and skip the rumble.
            if (!ScreenPlayLevel.CanBeIssuedOrders(this) || ScreenPlayLevel.GetPlayer() != m_owner)
            {
                s_moveRadiusActor.Size = Vector2.Zero;
            }
            else
            {
                m_animSM.GoToDefaultState();
                ResetMoveRadiusActorSize(false);

                //local user initiates select
                if (!wasSelected && !IsRemote && m_owner is UnitOwner_Player)
                {
                    //Send a rumble pulse for the unit being selected
                    Rumble.Instance.SetRumble(m_owner.ControlPlayerIndex, 0.4f, 0.4f, 0.11f);
                }
            }

            // Animation priority: a sleeping shogun first; then neutral if the unit is not the
            // local player's or has not been issued orders; then noAP once ActionCount has reached
            // ActionsPerRound; otherwise idle. Haunting, dead or frozen units keep their current
            // animation.
            if (HauntingBuilding == null &&
                !IsDead() && !IsFrozen)
            {
                if (IsSleepingShogun())
                {
                    m_animSM.GoToState("select_sleeping");
                }
                else if (ScreenPlayLevel.GetPlayer() != m_owner || !ScreenPlayLevel.HasBeenIssuedOrders(this))
                {
                    m_animSM.GoToState("select_neutral");
                }
                else if (this.ActionCount >= this.ActionsPerRound)
                {
                    m_animSM.GoToState("select_noAP");
                }
                else
                {
                    m_animSM.GoToState("select_idle");
                }
            }

            // Pending size and move tweens are cleared before the radius is rebuilt, so leftover
            // motion from an earlier selection cannot pull it elsewhere. The radius is centred on
            // m_startMovePos, the position at turn start, not the current position.
            s_moveRadiusActor.ClearChangeSizeTo();
            s_moveRadiusActor.ClearMoveTo();
            ResetMoveRadiusActorSize(false);
            UpdateMoveRadiusPreview();
            s_moveRadiusActor.Position = m_startMovePos;

            // The shield loop plays if any of these three effects is present; Deselect stops it.
            if (UnitFX.HasFX(UnitFX.FXType.Bless, this) ||
                UnitFX.HasFX(UnitFX.FXType.LightningShield, this) ||
                UnitFX.HasFX(UnitFX.FXType.MissChance, this))
            {
                World.Instance.SoundManager.PlayInGameSound("Spell_ShieldLoop", this);
            }

            // For example, ActionsPerRound 2 and m_actionCount 1 shows "1". In collection mode,
            // where movement is set to 10000, it shows "*" instead of a count.
            if (!s_testMode && this.CanAct() && this.GetOwner() is UnitOwner_Player  && ScreenPlayLevel.HasBeenIssuedOrders(this) )
            {
                int actionsLeft = ActionsPerRound - m_actionCount;
                m_APLeftBubble.Text = InCollectionMode ? "*" : actionsLeft.ToString();
                m_APLeftBubble.Position = this.Position;
                m_APLeftBubble.Duration = 1.5f;
                m_APLeftBubble.Offset = new Vector2(0f, -2f);
                World.Instance.Add(m_APLeftBubble, "Flames");
            }

            // Grows the sprite to DefaultSize * SELECT_SIZE_MULT over SELECT_SIZE_TIME; Deselect
            // shrinks it back to DefaultSize over the same time.
            base.ChangeSizeTo(DefaultSize * SELECT_SIZE_MULT, SELECT_SIZE_TIME, true);
            UpdateMissBubble(this);
        }

        /// <summary>
        /// Undoes Select: clears the SelectedFX unit, hides the shared bubbles and radius preview,
        /// stops the shield loop, removes the AP bubble and shrinks the sprite.
        /// </summary>
        public void Deselect()
        {
            SelectedFX.Instance.SetUnit(null);

            m_bSelected = false;
            // The bubble is shared, so zeroing this unit's timer lets the next error appear at
            // once on whichever unit is selected next.
            m_drawMsgTimer = 0f;
            s_errorMsgBubble.Visible = false;
            
            // A unit walking into a building keeps that mode, so deselecting does not interrupt
            // the entry.
            if (m_mode != Modes.MOVING_INTO_BLDG)
            {
                ChangeMode(Modes.MOVING);
            }

            if (s_moveRadiusPreviewActor != null)
            {
                s_moveRadiusPreviewActor.Visible = false;
            }

            World.Instance.SoundManager.Stop("Spell_ShieldLoop", this, SoundManager.AudioStopOptions.Immediate);

            // Layer is non-null only while the bubble is in the world, so removal is guarded by
            // it.
            if (m_APLeftBubble.Layer != null)
            {
                World.Instance.Remove(m_APLeftBubble);
            }

            base.ChangeSizeTo(DefaultSize, SELECT_SIZE_TIME, true);

            // If the unit is let go while overlapping a blocking collider, it snaps back to the
            // last valid spot. The body takes that position directly, and the actor takes it minus
            // CollisionOffset, which keeps the body = Position + CollisionOffset relation used
            // throughout.
            if (m_bInBlockingCollision)
            {
                m_physBody.Position = m_lastValidEnvironmentPosition;
                Position = m_lastValidEnvironmentPosition - CollisionOffset;
            }

            if (!IsExecutingOrder)  //DANGER: Assuming attack.  This is a problem.
            {
                ShowRadius(false, UnitAction.Types.ATTACK);
            }
        }

        /// <summary>
        /// Refreshes any haunted building. If the unit is inside a building that allows healing and
        /// is below HealthMax, it queues BuildingHeal in the sequencer's start-turn Heal category
        /// with a 0.75 argument.
        /// </summary>
        public void UpdateCapture()
        {
            if (HauntingBuilding != null)
            {
                HauntingBuilding.UpdateHaunting();
            }

            if (m_insideBldg != null && m_insideBldg.AllowHeal(this) && Health < this.HealthMax)
            {
                DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnDelegateCategory.Heal, m_insideBldg, BuildingHeal, 0.75f);
            }
        }

        /// <summary>
        /// Sequencer callback: ignores the source and heals a fixed 2 points.
        /// </summary>
        void BuildingHeal(Actor source)
        {
            Heal(2);
        }

        public void ClearBuilding()
        {
            InsideBuilding = null;
            HauntingBuilding = null;
        }

        //When user right clicks while holding Unit selected, or clicks End Turn while Unit is selected
        public void CancelMove()
        {
            //If the unit is inside a building, iterate any LOS on it and clear it to decrement the num who are in it's LOS
            if (m_cancelMovePos != Position && InsideBuilding != null)
            {
                InsideBuilding = null;
            }

            // The body is placed at the cancel position plus CollisionOffset to match the actor
            // position set below. m_bHasMovedIntentionally is reset only when a body exists.
            if (m_physBody != null)
            {
                m_physBody.Position = m_cancelMovePos + CollisionOffset;
                m_bHasMovedIntentionally = false;
            }
            Position = m_cancelMovePos;
            // Restores the movement budget saved with the cancel position, so a cancelled move
            // costs nothing.
            m_moveLeft = m_cancelMoveLeft;
        }

        /// <summary>
        /// Runs once per unit when play begins, whether fresh or loaded from a save. It relinks
        /// names stored in the save to live actors, then rebuilds scale, bounding box, skulls,
        /// demon form, building state, physics and the static collision masks.
        /// </summary>
        public void StartGame()
        {
            // Seeds the last valid position in body space (Position + CollisionOffset), so
            // Deselect has a snap-back target before the unit has moved.
            m_lastValidEnvironmentPosition = Position + CollisionOffset;
            Color = Color.White;
            m_drawMsgTimer = 0f;

            // The crow monk's "talk" state is copied into the "talk_no_weapon" slot, so that state
            // name plays the normal talk animation.
            if (GetArchetype() is UnitArchetype_CrowMonk)
            {
                AnimState state = m_animSM.GetState("talk");
                m_animSM.ReplaceState("talk_no_weapon", state);
            }
            
            m_animSM.GoToDefaultState();

            // Saves store other units by name. The oni list is therefore rebuilt from
            // m_spawnedOniNames, and names that no longer resolve to a Unit are dropped.
            if (ScreenPlayLevel.IsSaveGame)
            {
                ((UnitAnimSM)m_animSM).InitSaveDirection();

                // re-link the oni list
                m_spawnedOniList.Clear();
                for (int i = 0; i < m_spawnedOniNames.Count; i++)
                {
                    Unit u = Actor.GetNamed(m_spawnedOniNames[i]) as Unit;
                    if (u != null)
                    {
                        m_spawnedOniList.Add(u);
                    }
                }

                if (IsOniWaitingForTurn)
                {
                    m_animSM.GoToState("summoned_phantom");
                }

                // The saved types are copied out and the list is cleared before effects are
                // rebuilt, so it starts empty while they are re-added. Each type becomes a fresh
                // effect object; a type with no case here leaves newFX null and is skipped.
                if (m_savedEffectTypes.Count > 0)
                {
                    UnitFX.FXType[] tempFX = m_savedEffectTypes.ToArray();
                    m_savedEffectTypes.Clear();
                    for (int i = 0; i < tempFX.Length; i++)
                    {
                        UnitFX newFX = null;
                        switch ((UnitFX.FXType)tempFX[i])
                        {
                            case UnitFX.FXType.Bless:
                                newFX = new UnitFX_BlessDefense(this);
                                break;

                            case UnitFX.FXType.Bind:
                                newFX = new UnitFX_Bind(this);
                                break;

                            case UnitFX.FXType.LightningShield:
                                newFX = new UnitFX_LightningShield(this);
                                break;

                            case UnitFX.FXType.MissChance:
                                newFX = new UnitFX_MissChance(this);
                                break;

                            case UnitFX.FXType.StoneForm:
                                newFX = new UnitFX_StoneForm(this);
                                break;

                            case UnitFX.FXType.Stun:
                                newFX = new UnitFX_Stun(this);
                                break;

                            case UnitFX.FXType.Taunt:
                                // When a save is loaded mid-turn and this unit belongs to the
                                // current player, the taunt gets one army fewer; for example, 4
                                // armies gives a count of 3.
                                int armyCount = ScreenPlayLevel.NumArmies;
                                if (ScreenPlayLevel.IsLoadingSaveMidTurn() &&
                                    ScreenPlayLevel.GetPlayer() == m_owner)
                                {
                                    armyCount--;
                                }
                                newFX = new UnitFX_Taunt(this, armyCount);
                                break;
                        }
                        if (newFX != null)
                        {
                            UnitFX.AddEffect(this, newFX);
                        }
                    }
                }
            }
            else
            {
                m_startMovePos = Position;
                ((UnitAnimSM)m_animSM).InitAuthoredDirection();
            }

            // Scale comes from the archetype, and a negative Size.X (a mirrored facing) keeps its
            // sign. For example, Size.X -1.2 with DemonScale 1.5 gives (-1.5, 1.5).
            if (IsDemon())
            {
                this.Size = new Vector2(this.Size.X < 0 ? -m_archetype.DemonScale : m_archetype.DemonScale, m_archetype.DemonScale);
            }
            else
            {
                this.Size = new Vector2(this.Size.X < 0 ? -m_archetype.DefaultScale : m_archetype.DefaultScale, m_archetype.DefaultScale);
            }

            UpdateItemTint();

            // This snapshot is the first target for CancelMove.
            m_cancelMovePos = Position;

            m_flag.StartGame();
            m_bUsesCachedBoundingBox = true;

            if (m_sprite != null && m_sprite.IsPlaying)
            {
                System.Nullable<BoundingBox2D> bb = m_sprite.GetBB();
                if (bb.HasValue)
                {
                    // Makes the box symmetric around the unit horizontally. For example, Min.X
                    // -1.2 and Max.X 0.8 give x = 1.2, so the box spans -1.2 to 1.2. It is padded
                    // 0.5 below and 3 above. Per-archetype padding follows; the crow monk's extra
                    // height applies only if it also passes the Monk test.
                    float x = System.Math.Max(System.Math.Abs(bb.Value.Min.X), System.Math.Abs(bb.Value.Max.X));
                    m_bbMin = new Vector2(-x, bb.Value.Min.Y - 0.5f);
                    m_bbMax = new Vector2(x, bb.Value.Max.Y + 3);

                    if (GetArchetype() is UnitArchetype_Cavalry)
                    {
                        m_bbMax.Y += 1.6f;
                        m_bbMin.X -= 1f;
                        m_bbMax.X += 1f;
                    }
                    else if (GetArchetype() is UnitArchetype_Archer)
                    {
                        m_bbMin.Y += 1f;
                    }
                    else if (GetArchetype() is UnitArchetype_Shogun)
                    {
                        m_bbMin.Y += 1f;
                        m_bbMax.Y += 3f;
                        m_bbMin.X -= 2f;
                        m_bbMax.X += 2f;
                    }
                    else if (GetArchetype() is UnitArchetype_Monk)
                    {
                        m_bbMax.X += 0.5f;
                        m_bbMin.X -= 0.5f;
                        if (GetArchetype() is UnitArchetype_CrowMonk)
                        {
                            m_bbMax.Y += 2f;
                        }
                    }

                }
            }

            // For dead units, only a demon override is reapplied. The early return skips skulls,
            // relinking, buildings, physics and collision setup.
            if (IsDead())
            {
                if (m_bDemonOverride)
                {
                    m_archetype.PowerUpDemon(this);
                    GetOwner().StatManager.Add("Demons");
                    UpdateItemTint();
                }

                return;
            }
            // Starts from the saved override and may be set below when the relinked skull count
            // reaches DEMON_SKULLS.
            bool powerUpDemon = m_bDemonOverride;

            // Consumed skulls are relinked by saved name under a lock on m_consumedSkulls. A skull
            // already in the list is skipped with continue, so it is counted and followed only
            // once.
            for (int i = 0; i < m_consumedSkullSaveNames.Count; i++)
            {
                Skull consumedSkull = Skull.Find(m_consumedSkullSaveNames[i]);
                if (consumedSkull != null)
                {
                    lock (m_consumedSkulls)
                    {
                        if (!m_consumedSkulls.Contains(consumedSkull))
                        {
                            m_consumedSkulls.Add(consumedSkull);
                        }
                        else
                        {
                            continue;
                        }
                    }

                    consumedSkull.SetFollowUnit(this);
                    consumedSkull.NextState = Skull.SkullState.SKULLFOLLOW;

                    if (m_numSkulls <= MAX_SKULLS)      // subtle bug, if dragging a skull causes demon form it doesn't add to other unit.  Demons don't have erase skull anyway, so ignoring.
                    {
                        m_numSkulls++;

                        // Demon form is triggered only when the count lands exactly on
                        // DEMON_SKULLS, not on later increments.
                        if (m_numSkulls == DEMON_SKULLS)
                        {
                            powerUpDemon = true;
                        }

                        // While spells are not globally unlocked, a skull may grant an archetype
                        // action. It is appended by copying m_priActions into an array one longer;
                        // for example, 3 actions become 4 with the new one at index 3.
                        if (!s_bUnlockSpells)
                        {
                            UnitAction oldestAction = m_archetype.GetNewSkullAction(m_numSkulls);
                            if (oldestAction != null)
                            {
                                UnitAction[] newPriActions = m_priActions;
                                m_priActions = new UnitAction[newPriActions.Length + 1];
                                for (int j = 0; j < newPriActions.Length; j++)
                                {
                                    m_priActions[j] = newPriActions[j];
                                }
                                m_priActions[newPriActions.Length] = oldestAction;
                            }
                        }
                    }
                }
                // Refreshes the cached HealthMax text after each saved skull is processed.
                if (m_consumedSkullSaveNames.Count > 0)
                {
                    m_healthMaxString = this.HealthMax.ToString();
                }
            }

            // Demon power-up runs once, after all skulls are counted. It also records a "Demons"
            // stat for the owner and refreshes the item tint.
            if (powerUpDemon)
            {
                m_bDemonOverride = true;
                m_archetype.PowerUpDemon(this);
                m_healthMaxString = this.HealthMax.ToString();
                GetOwner().StatManager.Add("Demons");
                UpdateItemTint();
            }

            // Shrine, killer and last attacker are relinked by saved name. A name that does not
            // resolve leaves the field as it was.
            if (!string.IsNullOrEmpty(ShrineName))
            {
                Shrine shrine = Map.Instance.FindActorByName(ShrineName) as Shrine;
                if (shrine != null)
                {
                    this.Shrine = shrine;
                }
            }

            if (!string.IsNullOrEmpty(KilledByActorName))
            {
                Actor killedByActor = Actor.GetNamed(KilledByActorName);
                if (killedByActor != null)
                {
                    m_killedByActor = killedByActor;
                }
            }

            if (!string.IsNullOrEmpty(LastAttackedByUnitName))
            {
                Unit lastAttackedByUnit = Actor.GetNamed(LastAttackedByUnitName) as Unit;
                if (lastAttackedByUnit != null)
                {
                    LastAttackedByUnit = lastAttackedByUnit;
                }
            }

            // A fresh game gets the archetype's full move range, or 10000 in collection mode. A
            // save keeps its stored m_moveLeft, and an awakened shogun has its three action sets
            // swapped for the activated versions.
            if (!ScreenPlayLevel.IsSaveGame)
            {
                if (!InCollectionMode)
                {
                    m_moveLeft = m_archetype.m_moveRange;
                }
                else
                {
                    m_moveLeft = 10000f;
                }
            }
            else if (IsAwakenedShogun())
            {
                // set the activated version of the shogun's powers
                m_priActions = (m_archetype as UnitArchetype_Shogun).GetActivatedPrimaryActions();
                m_secActions = (m_archetype as UnitArchetype_Shogun).GetActivatedSecondaryActions();
                m_terActions = (m_archetype as UnitArchetype_Shogun).GetActivatedTertiaryActions();
            }

            InitInsideBuilding();

            // A saved haunt is rebuilt: the unit is put inside the building if it is not already,
            // one action is marked used, the HAUNT order is reassigned, and the building's
            // targeting state is cleared.
            if (m_hauntingBldgName != null && m_hauntingBldgName.Length > 0)
            {
                Building bldg = Map.Instance.FindActorByName(m_hauntingBldgName) as Building;
                if (bldg != null)
                {
                    if (InsideBuilding == null)
                    {
                        InsideBuilding = bldg;
                    }
                    m_actionCount = 1;
                    ActionAssign(UnitAction.Types.HAUNT, GetAction(UnitAction.Types.HAUNT), bldg, true);
                    bldg.SetTargetingState(TargetingState.NONE, this, UnitAction.Types.HAUNT, false);
                }
            }

            // The body is made static, moved 1000 units away and back to the same spot, and the
            // terrain is tested while it is static. The body is then made dynamic again.
            if (m_physBody != null)
            {
                m_physBody.BodyType = BodyType.Static;
                m_physBody.Position = m_physBody.Position - (Vector2.One * 1000f);
                m_physBody.Position = m_physBody.Position + (Vector2.One * 1000f);
                ChangeTerrainType(TestTerrain());
                m_physBody.BodyType = BodyType.Dynamic;
            }

            // Category.None marks a category that has not been looked up yet. These fields are
            // static, so the lookups run only for the first unit that gets here. The
            // movement-blocking mask ORs three map categories together.
            if (s_triggerCollisionCategoryCat == Category.None)
            {
                s_triggerCollisionCategoryCat = Map.Instance.CollisionCategory("Trigger");
            }
            if (s_movementBlockingCollisionCat == Category.None)
            {
                s_movementBlockingCollisionCat = Map.Instance.CollisionCategory("SolidBarrier");
                s_movementBlockingCollisionCat |= Map.Instance.CollisionCategory("MoveBarrier");
                s_movementBlockingCollisionCat |= Map.Instance.CollisionCategory("Ledge");
            }
            // The shadow is placed in body space, at the same offset used for the physics body.
            if (m_shadow != null)
            {
                m_shadow.Position = Position + CollisionOffset;
            }
        }

        /// <summary>
        /// Enables movement and steps the shared physics world by SELECT_SIZE_TIME, then tests
        /// whether the unit enters a building. In an async game, a unit whose haunt spot is more
        /// than 0.05 away from its body position loses InsideBuilding. If no building is entered,
        /// the unit is restored to its position before the step. Outside async games the position
        /// after the step is kept. Any exception ends this setup silently.
        /// </summary>
        private void InitInsideBuilding()
        {
            try
            {
                bool displaceUnit = ScreenPlayLevel.IsAsyncGame;
                Vector2 pos = Position;
                EnableMovement();
                AngelXNA.Physics.World.Step(SELECT_SIZE_TIME);
                if (TestMoveIntoBldg(0f, false))
                {
                    if (displaceUnit)
                    {
                        if (displaceUnit)
                        {
                            // if the tile is occupied by another unit (moved into on another client),
                            if (InsideBuilding != null)
                            {
                                // Compares the building's haunt position with the body-space
                                // position (Position + CollisionOffset), allowing 0.05 of
                                // tolerance.
                                if ((InsideBuilding.GetHauntPosition() - (Position + this.CollisionOffset)).Length() > 0.05f)
                                {
                                    // then remove the LOS on the building, don't move
                                    InsideBuilding = null;
                                }
                            }
                            displaceUnit = false;
                        }
                        ChangeMode(Modes.MOVING);
                    }
                }
                // displaceUnit is still true only in an async game where no building was entered.
                // In that case the drift caused by the physics step is undone, and the body is
                // moved to match.
                DisableMovement(true);
                if (displaceUnit)
                {
                    Position = pos;
                    if (m_physBody != null)
                    {
                        m_physBody.Position = Position + this.CollisionOffset;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Used when a save is loaded mid-turn. Only the current player's units rerun StartTurn on
        /// their Bind effects; null entries are skipped. Every unit is allowed to cancel its order
        /// again.
        /// </summary>
        public void StartLoadSaveMidTurn()
        {
            if (ScreenPlayLevel.GetPlayer() == m_owner)
            {
                // this current player has just paid rice for active bind spells
                for (int i = 0; i < m_effects.Count; i++)
                {
                    if (m_effects[i] != null && m_effects[i].Type == UnitFX.FXType.Bind)
                    {
                        m_effects[i].StartTurn();
                    }
                }
            }

            m_bCanCancelOrder = true;
        }

        /// <summary>
        /// Adds the shared highlight, radius and bubble actors to their render layers. A null Layer
        /// means an actor is not yet in the world, so repeated calls do not add it twice. The
        /// "UnitTargeted" layer is created at 500 only if it is missing.
        /// </summary>
        public static void StaticStartGame()
        {
            if (s_missableActionRadiusActor != null && s_missableActionRadiusActor.Layer == null)
            {
                s_missableActionRadiusActor.Visible = false;
                World.Instance.Add(s_missableActionRadiusActor, "TargetHighlights");  // tweak... add to higher layer for semi-transparancy
            }
            if (s_circleActionRadiusActor != null && s_circleActionRadiusActor.Layer == null)
            {
                s_circleActionRadiusActor.Visible = false;
                World.Instance.Add(s_circleActionRadiusActor, "TargetHighlights");  // tweak... add to higher layer for semi-transparancy
                World.Instance.Add(s_actionRadiusProxy, "Flames");
            }
            if (s_donutActionRadiusActor != null && s_donutActionRadiusActor.Layer == null)
            {
                s_donutActionRadiusActor.Visible = false;
                World.Instance.Add(s_donutActionRadiusActor, "TargetHighlights");  // tweak... add to higher layer for semi-transparancy
                World.Instance.Add(s_actionRadiusProxy, "Flames");
            }
            if (s_moveRadiusActor != null && s_moveRadiusActor.Layer == null)
            {
                s_moveRadiusActor.Visible = false;
                World.Instance.Add(s_moveRadiusActor, "TargetHighlights");
                World.Instance.Add(s_moveRadiusProxy, "Flames");
            }
            if (s_moveRadiusLeftActor != null && s_moveRadiusLeftActor.Layer == null)
            {
                s_moveRadiusLeftActor.Visible = false;
                World.Instance.Add(s_moveRadiusLeftActor, "TargetHighlights");
                World.Instance.Add(s_moveRadiusLeftProxy, "Flames");
            }
            if (s_moveRadiusPreviewActor != null && s_moveRadiusPreviewActor.Layer == null)
            {
                s_moveRadiusPreviewActor.Visible = false;
                World.Instance.Add(s_moveRadiusPreviewActor, "TargetHighlights");
                World.Instance.Add(s_moveRadiusPreviewProxy, "Flames");
            }
            // Both bubbles are hidden on every call, even when they were already in a layer.
            if (s_errorMsgBubble != null)
            {
                if (s_errorMsgBubble.Layer == null)
                {
                    World.Instance.Add(s_errorMsgBubble, "Flames");
                }
                s_errorMsgBubble.Visible = false;
            }
            if (s_spellUnlockBubble != null)
            {
                if (s_spellUnlockBubble.Layer == null)
                {
                    World.Instance.Add(s_spellUnlockBubble, "Flames");
                }
                s_spellUnlockBubble.Visible = false;
            }
            RenderLayer layer = World.Instance.GetLayer("UnitTargeted");
            if (layer == null)
            {
                World.Instance.CreateLayer(500, "UnitTargeted");
            }
        }

        /// <summary>
        /// True only for a shogun on a TerritoryMap page whose owner's slot in PlayerShogunActive
        /// is false. On any other page it returns false, as IsAwakenedShogun does.
        /// </summary>
        public bool IsSleepingShogun()
        {
            if (m_archetype is UnitArchetype_Shogun)
            {
                TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
                if (map != null && map.PlayerShogunActive[m_owner.MapPlacement] == false)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Start-turn heal for a sleeping shogun. It raises the max by 1 up to MAX_HEALTH, then
        /// heals 1. For example, Health 5 and HealthMax 6 below a MAX_HEALTH of 8 become 6 of 7.
        /// </summary>
        public void HealShogun(Actor source)
        {
            if (HealthMax < MAX_HEALTH)
            {
                m_healthAddMax++;
                m_healthMaxString = HealthMax.ToString();
            }
            if (Health < HealthMax)
            {
                Health += 1;
                DamageNumber.Heal(1, this, "");
                m_animSM.GoToState("charge");  // one time animation for healing the shogun
            }
        }

        public bool IsAwakenedShogun()
        {
            if (m_archetype is UnitArchetype_Shogun)
            {
                TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
                if (map != null && map.PlayerShogunActive[m_owner.MapPlacement] == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True with a saved or earned demon override, or once m_numSkulls reaches DEMON_SKULLS.
        /// </summary>
        public bool IsDemon()
        {
            return m_bDemonOverride || m_numSkulls >= DEMON_SKULLS;
        }

        /// <summary>
        /// True for the same owner or any teammate's unit. Each teammate's AllUnits is scanned with
        /// Contains.
        /// </summary>
        public bool IsTeam(Unit u)
        {
            if (u.m_owner == m_owner)
            {
                return true;
            }

            for (int i = 0; i < m_owner.Teammates.Count; i++)
            {
                if (m_owner.Teammates[i].AllUnits.Contains(u) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same as IsTeam, but also accepts units of the owner's DynamicAllies.
        /// </summary>
        public bool IsFriendly(Unit u)
        {
            if (u.m_owner == m_owner)
            {
                return true;
            }

            for (int i = 0; i < m_owner.Teammates.Count; i++)
            {
                if (m_owner.Teammates[i].AllUnits.Contains(u) == true)
                {
                    return true;
                }
            }

            for (int i = 0; i < m_owner.DynamicAllies.Count; i++)
            {
                if (m_owner.DynamicAllies[i].AllUnits.Contains(u) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resets per-turn state. A mid-turn save load skips the budget, regeneration and effect
        /// resets so the saved values are kept.
        /// </summary>
        public virtual void StartTurn()
        {
            m_bBldgChanged = false;

            m_cancelMovePos = this.Position;
            // Outside round play, both move radius actors are hidden.
            if (ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                s_moveRadiusActor.Visible = false;
                s_moveRadiusLeftActor.Visible = false;
            }
            bool mayChangeState = true;

            if (!ScreenPlayLevel.IsLoadingSaveMidTurn())
            {
                // This position is what Select centres the move radius on, and it is the target
                // for cancelling a move twice.
                m_startMovePos = Position;   // for cancelling a move twice

                m_bCanCancelOrder = true;

                // SHOGUN UNIQUE CONDITION: shogun being ignored
                if (IsSleepingShogun())
                {
                    // A sleeping shogun queues HealShogun while it can still grow its max or
                    // recover health.
                    if (HealthMax < MAX_HEALTH || Health < HealthMax)
                    {
                        DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnDelegateCategory.Heal, this, HealShogun, 0.75f);
                    }
                }
                else if (IsOniWaitingForTurn)
                {
                    // A summoned oni waiting for its first turn stays idle. mayChangeState blocks
                    // the default-state change below, and the flag is cleared near the end, so
                    // this happens for one turn only.
                    m_animSM.GoToState("idle");
                    mayChangeState = false;
                }

                if (!IsDead())
                {
                    m_moveLeft = m_archetype.m_moveRange;
                    this.ActionCount = 0;
                    if (mayChangeState)
                    {
                        m_animSM.GoToDefaultState();
                    }
                    int itemHealthAdd = 0;

                    // Items: recalculate
                    foreach (UnitItem.ItemType item in this.m_items)
                    {
                        int itemDBItem = (int)item;
                        // Item types outside the ItemDB range are ignored. Regeneration from all
                        // items is summed; for example, items with 1 and 2 heal 3.
                        if (itemDBItem >= 0 && itemDBItem < UnitItem.ItemDB.Length)
                        {
                            itemHealthAdd += UnitItem.ItemDB[itemDBItem].RegenHealth;
                        }
                    }

                    if (itemHealthAdd > 0)
                    {
                        this.Heal(itemHealthAdd);
                    }
                }
            }

            ChangeMode(Modes.MOVING);

            // Collection mode overrides the movement budget set above.
            if (InCollectionMode)
            {
                // dual map and test map
                m_moveLeft = 10000f;
            }

            // On a mid-turn load, StartLoadSaveMidTurn runs Bind's StartTurn for the current
            // player's units instead.
            if (!ScreenPlayLevel.IsLoadingSaveMidTurn())
            {
                UnitFX.StartTurn(this);
            }

            if (IsOniWaitingForTurn)
            {
                IsOniWaitingForTurn = false;
            }

            // In async games, a unit not linked to any building retests building entry. If that
            // puts it into MOVING_INTO_BLDG, the entry is advanced at once with
            // UpdateMoveIntoBldg(100f).
            if (ScreenPlayLevel.IsAsyncGame)
            {
                if (m_hauntingBldg == null && m_insideBldg == null)
                {
                    InitInsideBuilding();
                    if(m_mode == Modes.MOVING_INTO_BLDG)
                    {
                        UpdateMoveIntoBldg(100f);
                    }
                }
            }
        }

        /// <summary>
        /// A fall in progress is finished before ResetDynamics runs, so a falling unit is not reset
        /// mid-fall.
        /// </summary>
        public void WaitTurnEnd()
        {
            if (m_mode == Modes.FALLING)
            {
                FallEnd();
            }
            ResetDynamics();
        }
    }
}
