#define BOOST_SAKE
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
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
using AngelXNA.Util;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;

using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    {
        /// <summary>
        /// This method is a hack that allows us to take a default unit and put it
        /// into demon mode without a set of settings.  This is used to spawn a demon
        /// shogun for a shogunOftheDead army.
        /// </summary>
        public void PowerUpDemon()
        {
            // force demon mode ...
            m_bDemonOverride = true;

            // modify the archetype
            m_archetype.PowerUpDemon(this);

            // reset the healthMax string
            m_healthMaxString = HealthMax.ToString();

            // reset the health
            Health = HealthMax;
        }

        public void Fall(Vector2 pos, Vector2 dir)
        {
            // A unit that already fell to its death ignores further falls, so kills are counted
            // and the fall packet is sent once.
            if (IsDead() && m_bFellToDeath)
                return;

            m_fallReturnPos = pos;

            // play anim
            if (!m_animSM.IsInState("falling"))
                m_animSM.GoToState("falling");

            // A zero direction is left as zero rather than divided by zero; the knockback impulse
            // is then zero too.
            Vector2 normDir = dir;
            float len = dir.Length();
            if (len > 0.0f)
                normDir /= dir.Length();

            // have to reset the dynamics to avoid the weird flickering up on death (patch)
            ResetDynamics();

            // for online games, we need to update the body (so the knockback can happen)
            if (ScreenPlayLevel.IsAsyncGame)
            {
                // apply a little knock back while falling
                normDir *= Terrain.GetImpulseMultiplier(m_terType);
                // Async games push the body directly and flag m_bHasImpulse so the knockback is
                // carried by the physics body; other games queue it through AddImpulse.
                m_physBody.ApplyLinearImpulse(normDir * 250.0f, m_physBody.Position);

                m_bHasImpulse = true;
            }
            else
            {
                // apply a little knock back while falling
                AddImpulse(normDir * 250.0f);
            }

            // need this for when a unit is knock back slowly (fairly rare occurance)
            if (!m_bFellToDeath && !IsDead() && m_lastAttackedByUnit != null && m_lastAttackedByUnit.m_owner != null)
            {
                m_lastAttackedByUnit.m_owner.StatManager.Add("Kills");

                if (GetArchetype() is UnitArchetype_Shogun)
                    m_lastAttackedByUnit.GetOwner().StatManager.Add("GeneralKills");
            }


            // Set after the kill check above, which depends on it still being false.
            m_bFellToDeath = true;

            // Only the machine that controls the unit broadcasts the fall; remote copies receive
            // it.
            if (!IsRemote && World.Instance.IsNetGame)
                World.Instance.NetGameManager.SendMachines(NetPkt_UnitFall.CreatePacket(this));

            if (m_shadow != null)
                m_shadow.Visible = false;
        }

        public void Resurrect()
        {
            // Revives with at least 3 health: Heal(3) adds to what is left, and the check below
            // raises anything lower to 3.
            Heal(3);

            if (Health < 3)
                Health = 3;

            // need to re-setup all the movement state (to prevent bugs)
            ResumePhysics();
            // Movement is reset to the full archetype range from the current position, as at the
            // start of a turn.
            m_moveLeft = m_archetype.m_moveRange;
            m_startMovePos = Position;

            if (m_avoidSensorBody != null)
                m_avoidSensorBody.Enabled = true;

            // this is a nasty test for demon general resurrection
            bool wasDemon = IsDemon();

            // need to make sure he gets back on his feet as a normal knight
            m_bDemonOverride = false;
            m_bDead = false;

            // also clear the skulls
            m_numSkulls = 0;
            // Skull list access is locked here, so it is also read from other threads; Die clears
            // it without the lock.
            lock (m_consumedSkulls)
            {
                m_consumedSkulls.Clear();
            }

            m_consumedSkullSaveNames.Clear();

            // need to rebuild the army state ...
            m_owner.ResurrectUnit(this);

            // in the case of the Nekomata army, we need to re-demonify the
            // resurrected shogun...
            if (m_owner != null && m_owner.General != null && m_owner.General.GetArchetype() is UnitArchetype_ShogunOfTheDead)
            {
                // A general of a ShogunOfTheDead army is always brought back in demon form; every
                // other unit gets its normal primary actions back and is undemonified if it was a
                // demon.
                PowerUpDemon();
            }
            else
            {
                // need to power back down!
                m_priActions = m_archetype.GetPrimaryActions();
                if (wasDemon)
                {
                    m_archetype.Undemonify(this);
                }
            }

            // clean up the skull
            Skull.Destroy(this);

            m_animSM.GoToDefaultState();

            // Reset the renderable's layer
            World.Instance.UpdateLayer(this, "Units");
            // Layer changes are deferred by default; processing them now puts the unit back on the
            // Units layer before the shadow is re-added.
            World.Instance.ProcessDeferredLayerChanges();

            if (m_shadow != null)
            {
                World.Instance.Add(m_shadow, "Skulls");
                m_shadow.Visible = true;
            }

            if (m_flag != null)
            {
                m_flag.Visible = true;
                m_flag.Enabled = true;
            }

            // Refreshed last, since PowerUpDemon or Undemonify above can change HealthMax.
            m_healthMaxString = HealthMax.ToString();
        }

        public void Die(bool bSpawnFX)
        {
            Die(bSpawnFX, Position);
        }

        public void Die(bool bSpawnFX, Vector2 lastValidPos)
        {
            // A second Die call does nothing but push the network state again.
            if (m_bDead)
            {
                UpdateNet();
                return;
            }

            // Read before any state changes below, because mode is used later to pick the ledge
            // death animation and death FX.
            bool fellToDeath = (m_mode == Modes.FALLING);

            // explicitly remove any current orders
            // this must happen before m_bDead set to true
            if (IsExecutingOrder)
                OrderExecuteStop();

            // unreserve before death, since this unit may no longer be executing
            // an order (SceneFX::FlattenMe)
            UnreserveNavGraph();

            // Since this unit is removed from the owner's NavGraph but is not in the
            // owner's UnitList, we need to inform the owner so that it removes the
            // unit from its unitsWithOrders list when traversing same (DEC #455)
            m_owner.UpdateNavReservations(true);

            // now really chain down
            m_bDead = true;

            // dirty anyone who was targeting me for canAttackThruCollisions
            foreach (ITargetable t in m_canAttackThruCollisionCache.Keys)
            {
                Unit unitT = t as Unit;
                if (unitT != null)
                    unitT.m_bPosDirtyForAttack = true;
            }
            m_canAttackThruCollisionCache.Clear();
            m_bPosDirtyForAttack = false;

            // this guy is dead, so update if I'm in a wall
            m_bSpiritWallPosDirty = true;
            if(m_owner != null && m_owner.SpiritWallMgr != null)
                m_owner.SpiritWallMgr.DirtyWallUnitsConnectedTo(this);

            if (bSpawnFX)
            {
                // this is so if shogun falls, he doesn't pop off his platform...
                if (!(m_archetype is UnitArchetype_Shogun) || m_mode == Modes.FALLING)
                    DeathFX.Play(this, fellToDeath);
            }

            Health = 0;

            // death FX
            if (m_archetype.m_bCreateSkull && !m_owner.IsOnlineRemote)
            {
                Skull skull = Skull.Create(this, -1);
                skull.Position = lastValidPos;
            }

            Deselect();

            SetTargetingState(TargetingState.NONE, null, UnitAction.Types.NONE, false);

            if (m_physBody != null)
            {
                m_physBody.Enabled = false;
                // The disabled body is moved to the last valid spot so a unit that fell off the
                // map leaves its body where the skull is.
                m_physBody.Position = lastValidPos;
            }

            if (m_avoidSensorBody != null)
                m_avoidSensorBody.Enabled = false;

            if (IsGeneralAndTalksAfterDeath)
            {
                if (m_archetype is UnitArchetype_Shogun && fellToDeath != false)
                {
                    m_animSM.GoToState("death_ledge_keep_head");
                }
                else
                {
                    m_animSM.GoToState("death_keep_head");
                }
            }
            else
            {
                if (m_archetype is UnitArchetype_Shogun && fellToDeath != false)
                {
                    m_animSM.GoToState("death_ledge");
                }
                else
                {
                    m_animSM.GoToState("death");
                }
            }

            // cleanup any shrine or haunting building, since this guy is dead ...
            if (Shrine != null)
            {
                Shrine.OnLost();
                Shrine = null;
            }

            if (HauntingBuilding != null)
            {
                HauntingBuilding.CancelHaunting();
                HauntingBuilding = null;
            }

            if (m_insideBldg != null)
            {
                if (!IsRemote && World.Instance.IsNetGame)
                    World.Instance.NetGameManager.SendMachines(
                        NetPkt_BuildingOccupied.CreatePacket(this, m_insideBldg, false));

                // DiedOnCount is pre-incremented, so the first unit to die in a building gets
                // offset 1, the second 2, and so on; the building keeps the count across deaths.
                DiedOnBldgOffset = ++m_insideBldg.DiedOnCount;
                InsideBuilding = null;
            }

            World.Instance.Remove(m_shadow);

            Vector2 vAdjust = lastValidPos - Position;

            // Skulls carried by the unit are moved by the same offset as the corpse (lastValidPos
            // - Position), so a unit that died off a ledge drops its skulls near where it last
            // stood validly.
            for (int i = 0; i < m_consumedSkulls.Count; ++i)
            {
                Skull s = m_consumedSkulls[i];

                Vector2 skullPos = s.Position;
                if (Position != lastValidPos)
                    skullPos += vAdjust;

                // If no safe spot is found within 2.0, the skull is nudged randomly by 0.2 to 1.0
                // on each axis, in a random direction, so several skulls don't stack on one point.
                if (!((TerritoryMap)Map.Instance.CurrentPage).FindSafePositionSkull(ref skullPos, s, 2.0f))
                {
                    if (MathUtil.RandomInt(0, 2) == 0)
                        skullPos.X += (0.2f + MathUtil.RandomFloat(0.8f));
                    else
                        skullPos.X -= (0.2f + MathUtil.RandomFloat(0.8f));

                    if (MathUtil.RandomInt(0, 2) == 0)
                        skullPos.Y += (0.2f + MathUtil.RandomFloat(0.8f));
                    else
                        skullPos.Y -= (0.2f + MathUtil.RandomFloat(0.8f));
                }

                s.SetFollowUnit(null);
                s.NextState = Skull.SkullState.SKULLDEATH;

                // In a net game only the machine that owns the skull sets its position; remote
                // skulls keep the position the network gives them.
                if (!World.Instance.IsNetGame || !s.IsRemote)
                    s.Position = skullPos;
            }

            m_consumedSkulls.Clear();
            m_consumedSkullSaveNames.Clear();

            // visualized sacred ground
            // removing sacred ground now happens in UnitFX.RemoveAllEffects
            UnitFX.RemoveAllEffects(this);

            m_effects.Clear();
            m_savedEffectTypes.Clear();

            // check the win condition, but for general's only!
            if (m_archetype is UnitArchetype_Shogun)
            {
                // A general's death defeats the owner; other units release their objectives
                // instead.
                m_owner.Defeated = true;
            }
            else
            {
                // need to release all my octants
                while (m_objectives.Count > 0)
                    m_objectives[0].Unassign(this);

                // Alert the owner's General; this is used to e.g.
                //  handle the case where all of an owner's units except his General
                //  have unequipped
                if ((m_owner.AliveUnits.Count == 2) && (m_owner.General != null))
                    m_owner.General.ActionStart(UnitAction.Types.AWAKEN_SHOGUN);
            }

            // track kills (for in-game display)
            // For campaign mode only, track player deaths for gold skulls
            if (ScreenPlayLevel.InCampaignMode)
            {
                if (m_owner is UnitOwner_Player)
                {
                    // This "this" Unit was a player-owned unit
                    ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumPlayerDeaths++;
                }
                else if ((m_owner is UnitOwner_Oni) && (m_killedByActor is Unit) && (((Unit)m_killedByActor).GetOwner() is UnitOwner_Player))
                {
                    // This "this" Unit was an Oni-owned unit (Oni who currently has an advantage)
                    // and this Unit was killed by a player-owned Unit
                    ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumPlayerOniKills++;
                }
            }

            // Broadcast after all cleanup, so listeners see the unit fully dead.
            Switchboard.Instance.Broadcast(new Message(Messages.UnitDeath.Name, this));

            // if the remote unit changes state, update the network
            UpdateNet();
        }

        /// <summary>
        /// Turns on the shogun ability, increases his strength.
        /// </summary>
        public void ActivateShogun(AwakenPurpose purpose)
        {
            TerritoryMap territoryMap = Map.Instance.CurrentPage as TerritoryMap;
            // don't activate if already active
            if (territoryMap == null || territoryMap.PlayerShogunActive[m_owner.MapPlacement])
            {
                return;
            }
            // ----------------------------------------------------
            if (m_archetype is UnitArchetype_Shogun)
            {
                // for map movement
                territoryMap.PlayerShogunActive[m_owner.MapPlacement] = true;

                // power up the shogun!
                m_priActions = (m_archetype as UnitArchetype_Shogun).GetActivatedPrimaryActions();
                m_secActions = (m_archetype as UnitArchetype_Shogun).GetActivatedSecondaryActions();
                m_terActions = (m_archetype as UnitArchetype_Shogun).GetActivatedTertiaryActions();

                // Rumble and camera shake only for normal or AI-script awakenings; other purposes
                // power up silently.
                if (purpose == AwakenPurpose.NORMAL || purpose == AwakenPurpose.AI_SCRIPT)
                {
                    // Goes through the four controller indexes and rumbles only local, playing,
                    // non-remote human players.
                    for (int i = 0; i < 4; i++)
                    {
                        TBSPlayer p = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)i);
                        if (p != null && p.State == TBSPlayer.PlayerState.PLAYING &&
                            p.UnitOwner is UnitOwner_Player &&
                            !p.UnitOwner.IsRemote)
                        {
                            Rumble.Instance.SetRumble((PlayerIndex)i, 1f, 1f, 1f);
                        }
                    }
                    World.Instance.Camera.Shake(5f, 0.75f);
                }

                // and activate the hat!
                m_animSM.GoToDefaultState();
            }
        }

        /// <summary>
        /// Turns off the shogun ability.
        /// </summary>
        public void DeactivateShogun()
        {
            TerritoryMap territoryMap = Map.Instance.CurrentPage as TerritoryMap;
            // don't deactivate if already inactive
            if (territoryMap == null || !territoryMap.PlayerShogunActive[m_owner.MapPlacement])
            {
                return;
            }
            // ----------------------------------------------------
            if (m_archetype is UnitArchetype_Shogun)
            {
                // for map movement
                territoryMap.PlayerShogunActive[m_owner.MapPlacement] = false;

                // power down!
                m_terActions = (m_archetype as UnitArchetype_Shogun).GetTertiaryActions();

                m_animSM.GoToDefaultState();
            }
        }

        public bool TargetPick(Vector2 worldPos)
        {
            // Oni waiting for their turn can't be picked.
            if (IsOniWaitingForTurn)
                return false;

            // check bounding box
            if (BoundingBox.Contains(worldPos))
            {
                if (m_sprite != null)
                {
                    // check spriteobject's bounding box
                    BoundingBox2D? bbUnit2 = m_sprite.GetBB();
                    if (bbUnit2 != null)
                    {
                        // The sprite box is relative to the unit, so it is shifted by Position
                        // before testing; both the actor box and the sprite box must contain the
                        // point.
                        BoundingBox2D bbUnit = new BoundingBox2D(bbUnit2.Value.Min + Position, bbUnit2.Value.Max + Position);
                        if (bbUnit.Contains(worldPos))
                        {
                            // success!
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public virtual void RenderShapeForHint(Camera aCamera, GraphicsDevice aDevice)
        {
            base.Render(aCamera, aDevice);
        }

        public void HandleNetMove(Vector2 pos, Vector2 dir, bool bActive, float knockbackOverrideVel)
        {
            m_bNetMoving = true;
            m_netMovePos = pos;
            m_animSM.Direction = dir;
            m_bNetActive = bActive;

            // Zero or a negative velocity means no knockback override.
            if (knockbackOverrideVel > 0.0f)
                m_netKnockbackSpeed = knockbackOverrideVel;
            else
                m_netKnockbackSpeed = 0.0f;
        }

        public float GetNetMoveKnockback()
        {
            if (m_bNetMoving)
            {
                return m_netKnockbackSpeed;
            }

            return 0.0f;
        }

        /// <summary>
        /// Returns true only while a network move is pending; otherwise netPos is the current
        /// position.
        /// </summary>
        public bool GetNetMovePosition(out Vector2 netPos)
        {
            if (m_bNetMoving)
            {
                netPos = m_netMovePos;
                return true;
            }
            else
            {
                netPos = Position;
            }

            return false;
        }

        public bool IsRemoteMoving() { return IsRemote && m_bNetMoving; }

        public void BlockRemoteMovement(bool bBlock)
        {
            bool bOnline = false;
            if (m_owner != null)
                bOnline = m_owner.IsOnlineRemote;

            // Blocking only applies to online remote owners; for anyone else the flag is always
            // cleared.
            if (!bOnline)
            {
                m_bBlockRemoteMove = false;
                return;
            }

            if (m_bBlockRemoteMove != bBlock)
            {
                if (bBlock)
                {
                    // user got sneaky and is trying to move a remote unit
                    // see updateRemoteMovement
                    UpdateRemoteMovement(100000.0f);
                }

                m_bBlockRemoteMove = bBlock;
            }
        }

        private bool ResetMoveRadiusActorSize(bool bAnimate)
        {
            // Diameter is twice the move left, plus 3 for the stroke; e.g. 4 left gives a size of
            // 11. Below 0.0001 the circle is hidden.
            float size = m_moveLeft * 2.0f;
            Vector2 size2;

            if (m_moveLeft >= 0.0001f)
                size2 = new Vector2(size + 3.0f, size + 3.0f);  // account for stroke width
            else
                size2 = Vector2.Zero;

            s_moveRadiusPreviewActor.Size = size2;
            if (!bAnimate)
                s_moveRadiusActor.Size = size2;
            else if (size2 != s_moveRadiusActor.Size)
            {
                s_moveRadiusActor.ChangeSizeTo(size2, MOVE_RADIUS_INTERP_SPEED, false);
                // Returns true only when an animated resize started.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reserves a rectangle around the unit's position for its army's NavGraph.
        /// The rectangle's size and the reservation flag will be set at construction.
        /// Will unreserve and re-reserve a unit that's already reserved, but whose
        /// position has changed by more than a small delta.
        /// The forceReserve flag forces the reservation to occur even if the last
        /// reserve position is within the position delta.
        /// ---
        /// Note that you can never guarantee complete accuracy with the reserved nodes, 
        /// since the units can stop anywhere in-between nodes. Thus, we need to be
        /// generous with our reservation rectangles.
        /// </summary>
        /// 
        public void ReserveNavGraph(bool bForceReserve)
        {
            // Cleared first so a dead unit reports no reservation group.
            m_rsrvdNavGridGroup = 0;

            // don't reserve if this unit is dead
            if (IsDead())
            {
                return;
            }

            // reserve at updated unit position
            Vector2 newPos = Position + CollisionOffset;
            // One bit per team colour, so reservations from different armies can be told apart.
            ushort newFlag = (ushort)(1 << (int)m_owner.TeamColor);

            // reserve the location Avoiding units will end up in
            // if they don't finish avoiding and remove reservation
            if (m_mode == Modes.AVOIDING_UNIT)
            {
                // An avoiding unit reserves where its avoid sensor is, which is where it ends up
                // if avoidance stops.
                newPos = m_avoidSensorBody.Position;
            }

            // If we're already reserved, and the reservation would only apply
            // to the same location within an error delta, then do nothing.
            // Otherwise, unreserve the existing reservation and continue on.
            if (!bForceReserve && m_bRsrvdNavGrid)
            {
                Vector2 distance = (m_rsrvdNavGridPos - newPos);
                // A move under 0.001 units keeps the old reservation unless forced.
                if (distance.LengthSquared() < 1e-06f)
                {
                    return;
                }
            }

            if (m_bRsrvdNavGrid)
            {
                UnreserveNavGraph();
            }

            m_bRsrvdNavGrid = true;
            m_rsrvdNavGridPos = newPos;
            m_rsrvdNavGridFlag = newFlag;

            if (ScreenPlayLevel.NavGraph != null)
            {
                // Size is saved with the reservation so the unreserve call uses the same
                // rectangle.
                m_rsrvdNavSize = NAVGRAPH_RESERVE_SIZE;

                // Due to async timing issues (on remote clients), the sizes are only 
                // reliable on the local client. All remote clients are playing back 
                // actions on the local client, so just adapt to the local client's 
                // state
                if (ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.HasTurnPlayback)
                {
                    m_rsrvdNavSize = NAVGRAPH_RESERVE_SIZE_ASYNCREPLAY;
                }

                // +30% size for units in stone form
                if (UnitFX.HasFX(UnitFX.FXType.StoneForm, this))
                {
                    // Stone form reserves 30% more on each axis, e.g. a reserve size of (2, 2)
                    // becomes (2.6, 2.6).
                    m_rsrvdNavSize *= 1.3f;
                }

                ScreenPlayLevel.NavGraph.ReserveNodes(m_rsrvdNavGridPos, m_rsrvdNavSize.X, m_rsrvdNavSize.Y, m_rsrvdNavGridFlag, out m_rsrvdNavGridGroup);
            }
        }

        public void UnreserveNavGraph()
        {
            if (m_bRsrvdNavGrid)
            {
                if (ScreenPlayLevel.NavGraph != null)
                {
                    // Unreserves with the stored position, size and flag, so it must run before
                    // those are cleared.
                    ScreenPlayLevel.NavGraph.UnreserveNodes(m_rsrvdNavGridPos, m_rsrvdNavSize.X, m_rsrvdNavSize.Y, m_rsrvdNavGridFlag);
                }
                m_bRsrvdNavGrid = false;
                m_rsrvdNavGridPos = Vector2.Zero;
                m_rsrvdNavSize = Vector2.Zero;
                m_rsrvdNavGridFlag = 0;
                m_rsrvdNavGridGroup = 0;
            }
        }

        public void OnOrderIssue()
        {
            Switchboard.Instance.Broadcast(new Message(Messages.UnitOrdered.Name, this));
        }
        public void OnOrderCancel()
        {
            s_moveRadiusActor.Visible = false;
            s_moveRadiusLeftActor.Visible = false;

            ScreenPlayLevel.SetLastOrdered(null);

            // this deals with the case of the Monk's deactivation.
            // When the unit is selected and then reverted back to his original state,
            // we want it to go back to the default state rather than the "select_no_ap", "talk", etc.

            // if the unit has been issued orders and the player has chosen to cancel them,
            // go back to default state.
            m_animSM.GoToDefaultState();
        }

        public void StartTalk()
        {
            if (IsDead())
            {
                m_animSM.GoToState("talk_dead");
            }
            else if (IsSleepingShogun())
            {
                if (ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY)
                {
                    m_animSM.GoToState("talk_sleeping");
                }
                else
                {
                    m_animSM.GoToState("talk");
                }
            }
            else if (m_archetype is UnitArchetype_WinterGoddess)
            {
                WinterGoddess.StartTalk(this);
            }
            // scripted cutscenes playing on the Map - no weapons
            else if (m_bScriptCutsceneNoWeapon)
            {
                m_animSM.GoToState("talk_no_weapon");
            }
            // in script battles - always show weapons
            else if (ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY || ScreenPlayLevel.HasBeenIssuedOrders(this) &&
                CanAct())
                m_animSM.GoToState("talk");
            else
                m_animSM.GoToState("talk_no_weapon");
        }

        public override float GetNormalizedPhaseLength(SpriteAnim anim)
        {
            if (m_archetype != null)
                return m_archetype.GetNormalizedPhaseLength(anim);

            return 1.0f;
        }

        public void StopTalk()
        {
            if (m_archetype is UnitArchetype_WinterGoddess)
            {
                WinterGoddess.StopTalk(this);
            }
            // go back to default state
            // assumes the states will never chain off of eachother
            else if (m_animSM.IsInState("talk") ||
                m_animSM.IsInState("talk_no_weapon") ||
                m_animSM.IsInState("talk_sleeping") ||
                m_animSM.IsInState("talk_dead"))
            {
                // we need to capture the normalized time and then reapply it
                // after resetting to the default anim
                SpriteAnim anim = SpriteObject.GetCurrentAnim();
                // -1 marks that no anim was captured, so the time isn't restored.
                float normTime = -1.0f;

                if (anim != null)
                    normTime = GetPhaseNormalizedTime(anim);

                // NOTE: Need to account for different action types (ie: Focus) because
                // otherwise a "talk" will cause a "select_activated_default"
                m_animSM.GoToDefaultState();

                if (normTime >= 0.0f)
                    anim.SetTime(normTime * GetNormalizedPhaseLength(anim) * anim.GetDuration());
            }
        }

        public void AddMoveRadiusJoints()
        {
            //can't add joints until we're instantiate
            if (m_physBody == null)
                return;

            // Joint length is never negative, even after overspending movement.
            m_moveRadiusJoint.MaxLength = Math.Max(m_moveLeft, 0.0f);
            m_moveRadiusJoint.LocalAnchorA = Vector2.Zero;
            m_moveRadiusJoint.LocalAnchorB = Vector2.Zero;
            m_startPosBody.Position = m_startMovePos;

            // Remote units keep joint data current but never add the joint themselves.
            if (IsRemote)
            {
                // keep joint data up to date, since we will need to enable the joint
                // later on...
                return;
            }

            // DON'T add the joints if we're performing an async playback!
            if (ScreenPlayLevel.IsAsyncGame && LoadingDisplay.Instance.IsActive)
                return;

            m_startPosBody.Enabled = true;

            if (!m_bMoveRadiusJointAdded)
            {
                AngelXNA.Physics.World.AddJoint(m_moveRadiusJoint);
                m_bMoveRadiusJointAdded = true;
            }
        }

        public void RemoveMoveRadiusJoints()
        {
            if (m_physBody == null)
                return;

            if (IsRemote)
            {
                // nothing for now, since to re-add the stuff we'd
                // have to change billions of bools...
                return;
            }

            // Velocity is zeroed so the unit doesn't drift once the leash is gone.
            m_startPosBody.Enabled = false;
            m_physBody.LinearVelocity = Vector2.Zero;

            if (m_bMoveRadiusJointAdded)
            {
                AngelXNA.Physics.World.RemoveJoint(m_moveRadiusJoint);
                m_bMoveRadiusJointAdded = false;

                // force the processing to avoid problems with re-adding the joint again...
                AngelXNA.Physics.World.ProcessChanges();
            }
        }

        public bool NeedAsyncResetBuilding()
        {
            return m_bBldgChanged;
        }

        public void AsyncResetBuildingChanged()
        {
            if (m_bBldgChanged)
            {
                // record back the building change
                if (ScreenPlayLevel.IsAsyncGame && !IsRemote && AsyncTurnLog.Instance.IsRecording)
                {
                    AsyncTurnLog.Instance.RecordPacket(
                        NetPkt_BuildingOccupied.CreatePacket(this, m_insideBldg, (m_insideBldg != null)));
                }

                m_bBldgChanged = false;
            }
        }
        #region IOrderExecutor
        public void OrderExecuteStart()
        {
            if (!IsExecutingOrder)
            {
                s_moveRadiusActor.Visible = true;
                s_moveRadiusActor.Color = Color.White;

                World.Instance.SoundManager.PlayInGameSound("2D_IssueOrder", this);

                // activate the OrdersHUD ...
                OrdersHUD.Instance.Activate(this);

                // reset the size of the move circle since moveLeft is going to be at its max
                float size = m_moveLeft - (m_startMovePos - Position).Length();
                float size2 = size * 2.0f;

                if (size >= PLAYER_MOVE_THRESHOLD)
                    s_moveRadiusLeftActor.Size = new Vector2(size2 + 3.0f, size2 + 3.0f);
                else
                    s_moveRadiusLeftActor.Size = Vector2.Zero;
                s_moveRadiusLeftActor.Position = Position;
                s_moveRadiusLeftActor.UpdateVerts();

                m_bHasMovedIntentionally = false;

                SelectedActor.Instance.DisappearShrink();
            }

            Color = s_brightnessFull;
            ScreenPlayLevel.SetLastOrdered(this);

            // Snapshot used to put the unit back if the order is cancelled.
            m_cancelMovePos = Position;
            m_cancelMoveLeft = m_moveLeft;

            // enable future movement ...
            EnableMovement();

            IsExecutingOrder = true;

            // make sure CanAttackThru pickups dirty on the new pos immediately
            ButtonHints.Instance.ForceButtonReBounce();

            if (m_physBody != null && (m_owner is UnitOwner_Player))
                AddMoveRadiusJoints();

            if (!IsRemote)
                TestMoveIntoBldg(0.0f, false);

            // deal with AP vs selection
            if (ActionCount >= ActionsPerRound)
            {
                m_animSM.GoToState("select_noAP");
            }
            else
            {
                m_animSM.GoToState("select_activated");
            }

            World.Instance.SoundManager.PlayInGameSound(m_archetype.GetActivateSoundCue(), this);

            if (m_APLeftBubble.Layer != null)
                World.Instance.Remove(m_APLeftBubble);
        }

        public void OrderExecuteStop()
        {
            if (IsExecutingOrder)
            {
                World.Instance.
                    SoundManager.PlayInGameSound("Player_Deselect",
                    this);

                OrdersHUD.Instance.Deactivate(this);

                SelectedActor.Instance.AppearGrow();
            }

            IsExecutingOrder = false;

            s_moveRadiusActor.Visible = false;
            s_moveRadiusLeftActor.Visible = false;

            // Once the unit has moved on purpose, the order can no longer be cancelled.
            if (m_bHasMovedIntentionally)
                m_bCanCancelOrder = false;

            // lastly, test to see if this unit needs to interact with a building
            if (m_insideBldg == null && m_hauntingBldg == null && !m_owner.IsRemote)
            {
                TestMoveIntoBldg(0.0f, false);
                if (m_mode == Modes.MOVING_INTO_BLDG)
                    UpdateMoveIntoBldg(100.0f);
            }

            // entering a building switches you into a new mode (which gets rid of your
            // previous movement and should not be interferred with)
            if (m_mode != Modes.MOVING_INTO_BLDG)
                ChangeMode(Modes.MOVING);

            if (m_physBody != null)
            {
                if (m_owner is UnitOwner_Player)
                {
                    RemoveMoveRadiusJoints();
                }
                if (!IsRemote)
                {
                    m_physBody.LinearVelocity = Vector2.Zero;
                }
            }

            m_drawMsgTimer = 0.0f;
            s_errorMsgBubble.Visible = false;

            DisableMovement(false);
        }
        #endregion
        public void UpdateItemTint()
        {
            // create a new tint color
            Color tintColor = Color.White;

            bool bAttack = m_items.Contains(UnitItem.ItemType.AttackSake);
            bool bRecharge = m_items.Contains(UnitItem.ItemType.RechargeSake);

            // Both sake items give a mixed tint; monks get lighter colours in each case.
            if (bAttack && bRecharge != false)
            {
                if (m_archetype is UnitArchetype_Monk)
                    tintColor = new Color(203, 150, 60);
                else
                    tintColor = new Color(203, 104, 8);
            }
            else if (bAttack)
            {
                if (m_archetype is UnitArchetype_Monk)
                    tintColor = new Color(255, 80, 80);
                else
                    tintColor = new Color(255, 32, 32);
            }
            else if (bRecharge)
            {
                if (m_archetype is UnitArchetype_Monk)
                    tintColor = new Color(80, 255, 80);
                else
                    tintColor = new Color(32, 255, 32);
            }

            UpdateItemTint(tintColor);
        }

        public void UpdateItemTint(Color c)
        {
            SpritePart sp = SpriteObject.FindPart(m_archetype.GetSkullPartName(this));
            SpritePart sp2 = SpriteObject.FindPart(m_archetype.GetJawPartName(this));
            SpritePart blink = SpriteObject.FindPart(m_archetype.GetBlinkPartName(this));

            if (sp != null)
                sp.Tint = c;

            if (sp2 != null)
                sp2.Tint = c;

            if (blink != null)
                blink.Tint = c;

            if (m_archetype is UnitArchetype_Monk)
            {
                SpritePart sp3 = SpriteObject.FindPart("Units\\ARMY_parts\\army_SKULL");
                if (sp3 != null)
                    sp3.Tint = c;
            }

            if (m_archetype is UnitArchetype_CrowMonk)
            {
                SpritePart sp3 = SpriteObject.FindPart("Units\\Crow\\Crow_Beak_bottom");
                if (sp3 != null)
                    sp3.Tint = c;

                sp3 = SpriteObject.FindPart("Units\\Crow\\Crow_Beak_top");
                if (sp3 != null)
                    sp3.Tint = c;

                sp3 = SpriteObject.FindPart("Units\\Crow\\Crow_Beak_mid");
                if (sp3 != null)
                    sp3.Tint = c;
            }
            else if (m_archetype is UnitArchetype_FoxMonk)
            {
                for (int i = 0; i < SpriteObject.Parts.Count; i++)
                {
                    if (string.Compare(SpriteObject.Parts[i].Data.FileName,
                        "Units\\FOX_parts\\fox_EAR", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        SpriteObject.Parts[i].Tint = c;
                    }
                }

                SpritePart sp3 = SpriteObject.FindPart("Units\\FOX_parts\\fox_jaw");
                if (sp3 != null)
                    sp3.Tint = c;
            }
            else if (m_archetype is UnitArchetype_Shogun)
            {
                // Shogun tinting addresses sprite parts by fixed index, and the first index is
                // MAX_HEALTH, not a literal; any change to the shogun sprite's part order or to
                // MAX_HEALTH changes which parts are tinted, and an index past Parts.Count throws.
                SpriteObject.Parts[MAX_HEALTH].Tint = c;
                SpriteObject.Parts[19].Tint = c;
                SpriteObject.Parts[109].Tint = c;
                SpriteObject.Parts[20].Tint = c;
                SpriteObject.Parts[94].Tint = c;
                SpriteObject.Parts[95].Tint = c;
                SpriteObject.Parts[104].Tint = c;
                SpriteObject.Parts[105].Tint = c;
                SpriteObject.Parts[106].Tint = c;
                SpriteObject.Parts[110].Tint = c;
                SpriteObject.Parts[111].Tint = c;
                SpriteObject.Parts[112].Tint = c;
                SpriteObject.Parts[113].Tint = c;
                SpriteObject.Parts[114].Tint = c;
                SpriteObject.Parts[61].Tint = c;
                SpriteObject.Parts[62].Tint = c;
                SpriteObject.Parts[63].Tint = c;
                SpriteObject.Parts[60].Tint = c;
                SpriteObject.Parts[64].Tint = c;
                SpriteObject.Parts[93].Tint = c;
                SpriteObject.Parts[96].Tint = c;
                SpriteObject.Parts[107].Tint = c;
                SpriteObject.Parts[108].Tint = c;
                SpriteObject.Parts[116].Tint = c;
                SpriteObject.Parts[117].Tint = c;
                SpriteObject.Parts[118].Tint = c;
                SpriteObject.Parts[119].Tint = c;
                SpriteObject.Parts[103].Tint = c;                
            }            
        }

        public void AddParticles(UnitParticleFX p)
        {
            if (p == null)
                return;

            if (m_particles == null)
                m_particles = new List<UnitParticleFX>();

            m_particles.Add(p);
        }
    }
}
