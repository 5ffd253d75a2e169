/*
 * Tears down a play session and runs the start handshake for network games. In the handshake, each
 * machine switches to WAITING_FOR_NET_PLAYERS and sends START_PLAYER_LOADED. The host records each
 * sender's machine in m_loadedNetMachines. Once every remote gamer's machine is recorded, the host
 * sends START_ALL_READY and item state; clients begin the round display when that packet reaches
 * them. Stop undoes the session in a fixed order: abort loading, detach input and events, end each
 * game system, call base.Stop, remove HUD actors, reset player states, then free physics, content
 * and subscriptions. CanSaveGame decides from the owners still alive.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.AI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Level;
using AngelXNA.Messaging;
using AngelXNA.Net;
using AngelXNA.PlacementTool;
using AngelXNA.UI;

namespace TBS
{
    public partial class ScreenPlayLevel : Screen, IMessageListener, IGestureListener
    {
        /// <summary>
        /// Each removal names the same button or key, the same delegate and this screen as owner. A
        /// binding missed here keeps calling this screen after Stop.
        /// </summary>
        public void RemoveInputHandlers()
        {
            // End turn is bound to gamepad A and the configurable Key_EndTurn, with both down and
            // up handlers removed.
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnEndTurnButtonDown, this);
            InputManager.Instance.RemoveOnButtonUpDelegate(InputManager.GamePadButton.A, OnEndTurnButtonUp, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_EndTurn, OnEndTurnKeyDown, this);
            InputManager.Instance.RemoveOnKeyUpDelegate(TBSOptionsCampaign.Instance.Key_EndTurn, OnEndTurnKeyUp, this);

            // Gamepad X, Key_Attack and NumPad1 all feed the primary handlers, so all three pairs
            // go.
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, OnPrimaryButtonDown, this);
            InputManager.Instance.RemoveOnButtonUpDelegate(InputManager.GamePadButton.X, OnPrimaryButtonUp, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack, OnPrimaryKeyDown, this);
            InputManager.Instance.RemoveOnKeyUpDelegate(TBSOptionsCampaign.Instance.Key_Attack, OnPrimaryKeyUp, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.NumPad1, OnPrimaryKeyDown, this);
            InputManager.Instance.RemoveOnKeyUpDelegate(Keys.NumPad1, OnPrimaryKeyUp, this);

            // Gamepad Y, Key_Use and NumPad3 share the secondary handlers in the same way.
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, OnSecondaryButtonDown, this);
            InputManager.Instance.RemoveOnButtonUpDelegate(InputManager.GamePadButton.Y, OnSecondaryButtonUp, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Use, OnSecondaryKeyDown, this);
            InputManager.Instance.RemoveOnKeyUpDelegate(TBSOptionsCampaign.Instance.Key_Use, OnSecondaryKeyUp, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.NumPad3, OnSecondaryKeyDown, this);
            InputManager.Instance.RemoveOnKeyUpDelegate(Keys.NumPad3, OnSecondaryKeyUp, this);


            // Tertiary and cancel have only key-down and button-down bindings, so there are no up
            // handlers to remove.
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.LeftShoulder, OnTertiaryButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order, OnTertiaryKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.NumPad0, OnTertiaryKeyDown, this);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, OnCancelKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Decimal, OnCancelKeyDown, this);

            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_ChangeUnits, OnChangeSelectableKeyDown, this);
            // Key_AsyncChat is bound to the handlers of two different chat buttons, and both are
            // removed under this screen as owner.
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_AsyncChat, MobileButton_AsyncChat.Instance.OnChatKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_AsyncChat, MobileButton_OnlineChat.Instance.OnChatKeyDown, this);
            // Unit changing uses four handlers reached four ways: option keys, arrow keys, numpad
            // 4/6/8/2 and the d-pad.
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Left, OnChangeUnitLeftKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Right, OnChangeUnitRightKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Up, OnChangeUnitUpKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Down, OnChangeUnitDownKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Left, OnChangeUnitLeftKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Right, OnChangeUnitRightKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Up, OnChangeUnitUpKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Down, OnChangeUnitDownKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.NumPad4, OnChangeUnitLeftKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.NumPad6, OnChangeUnitRightKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.NumPad8, OnChangeUnitUpKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.NumPad2, OnChangeUnitDownKeyDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.DPadLeft, OnChangeUnitLeftButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.DPadRight, OnChangeUnitRightButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.DPadUp, OnChangeUnitUpButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.DPadDown, OnChangeUnitDownButtonDown, this);

            // Start and Back share OnStartButtonDown, while Escape has its own quit handler.
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnStartButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnQuitGameKeyDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnStartButtonDown, this);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.LeftStick, OnInfoButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_PlayerInfo, OnInfoKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.NumPad9, OnInfoKeyDown, this);

            // Zoom listens to both the numpad and the main-row plus and minus keys.
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Add, OnZoomInKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemPlus, OnZoomInKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Subtract, OnZoomOutKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemMinus, OnZoomOutKeyDown, this);
        }

        /// <summary>
        /// Only CheckAllNetPlayersLoaded calls this, on the host. START_ALL_READY goes to all
        /// machines before the item state is sent.
        /// </summary>
        protected void SendInitialNetState()
        {            
            //Send & Sync Start Round Message, Net Pump...
            World.Instance.NetGameManager.SendAll(TBSNetPacket.CreatePacket(TBSNetPacket.PacketType.START_ALL_READY));
            
            UnitItem.SendItemNetState();
        }

        /// <summary>
        /// Machines that have told this one they loaded the map; kept until the round starts.
        /// </summary>
        private readonly List<Microsoft.Xna.Framework.Net.NetworkMachine> m_loadedNetMachines = new List<Microsoft.Xna.Framework.Net.NetworkMachine>();

        /// <summary>
        /// This machine has loaded the map: it tells the others and waits until the host has heard
        /// from every machine and sends START_ALL_READY.
        /// </summary>
        protected void WaitForNetPlayers()
        {
            // The mode must change before the send and the check. CheckAllNetPlayersLoaded returns
            // early in any other mode, and HandleNetData ignores START_ALL_READY outside it.
            ChangeMode(Mode.WAITING_FOR_NET_PLAYERS);
            World.Instance.NetGameManager.SendAll(TBSNetPacket.CreatePacket(TBSNetPacket.PacketType.START_PLAYER_LOADED));
            // This covers a host that finishes loading last. For example, two clients' packets
            // arrive while the host still loads; their machines are recorded, but the check
            // returns on mode. This call then finds both and starts the round. With no remote
            // gamers the loop is empty and the host starts at once.
            CheckAllNetPlayersLoaded();
        }

        /// <summary>
        /// The host starts the round once it is waiting and every other machine has loaded.
        /// </summary>
        private void CheckAllNetPlayersLoaded()
        {
            // Clients always return here, so only the host decides when the round starts.
            if (m_roundMode != Mode.WAITING_FOR_NET_PLAYERS || !World.Instance.NetGameManager.IsHost)
                return;
            // The test is per machine, not per gamer. Several remote gamers on one machine need
            // only that machine's one packet, and local gamers are not in RemoteGamers.
            foreach (Microsoft.Xna.Framework.Net.NetworkGamer gamer in World.Instance.NetworkSession.RemoteGamers)
            {
                if (!m_loadedNetMachines.Contains(gamer.Machine))
                    return;
            }
            // The list is emptied before starting, so a later handshake counts only fresh packets.
            m_loadedNetMachines.Clear();
            SendInitialNetState();
            GoToModeRoundDisplayNum();
        }

        /// <summary>
        /// The packets of the other machines during play: the start handshake, and the moves,
        /// actions and turn ends each packet applies when dispatched.
        /// </summary>
        public override bool HandleNetData(Microsoft.Xna.Framework.Net.NetworkGamer receiver, Microsoft.Xna.Framework.Net.PacketReader reader, Microsoft.Xna.Framework.Net.NetworkGamer sender)
        {
            // A packet that ReadNet cannot turn into a TBSNetPacket is reported back as unhandled.
            TBSNetPacket pkt = TBSNetPacket.ReadNet(reader);
            if (pkt == null)
                return false;

            if (pkt.PktType == TBSNetPacket.PacketType.START_PLAYER_LOADED)
            {
                // The Contains test keeps each machine in the list once, even if it sends the
                // packet again.
                if (!m_loadedNetMachines.Contains(sender.Machine))
                    m_loadedNetMachines.Add(sender.Machine);
                // Each arrival retries the check; on a client it returns at once.
                CheckAllNetPlayersLoaded();
            }
            else if (pkt.PktType == TBSNetPacket.PacketType.START_ALL_READY)
            {
                // START_ALL_READY counts only while waiting, so a repeated or late copy does not
                // restart the round display.
                if (m_roundMode == Mode.WAITING_FOR_NET_PLAYERS)
                    GoToModeRoundDisplayNum();
            }
            else
            {
                // Every other packet type applies itself through Dispatch, and all read packets
                // report true.
                pkt.Dispatch();
            }
            return true;
        }
        protected void InitRenderingResources()
        {
            // Unit rendering resources are set up first; then every world layer is updated with
            // UpdateLayerBatchable.
            Unit.InitRenderingResources();

            World.Instance.UpdateAllLayers(World.Instance.UpdateLayerBatchable);
        }

        /// <summary>
        /// The overlay is a static shared by all instances, so callers can fade without a screen
        /// reference.
        /// </summary>
        public static void Fade(Microsoft.Xna.Framework.Color from, Microsoft.Xna.Framework.Color to, float duration, bool autoRemoveOnFinish)
        {
            s_roundOverlay.Fade(from, to, duration, autoRemoveOnFinish);
        }

        public static void StopFade()
        {
            // Stopping a fade removes the shared overlay from the world.
            s_roundOverlay.Remove();
        }

        public static void GameOverPlayerLabel()
        {
            // Does nothing unless the current screen is a ScreenPlayLevel. The label goes onto the
            // "PlayerScroll" layer, and Stop removes it again.
            ScreenPlayLevel levelScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (levelScreen != null)
            {
                World.Instance.Add(levelScreen.m_roundPlayerLabel, "PlayerScroll");
            }
        }

        public static void AllianceMessage(DialogAllianceMsg.Message msg, UnitArchetype.TeamColor t1, UnitArchetype.TeamColor t2)
        {
            // Accepted forms the alliance and Rejected shows a rejection; any other message value
            // is shown as a break.
            if (msg == DialogAllianceMsg.Message.Accepted)
            {
                s_roundOverlay.AllianceForm(t1, t2);
            }
            else if (msg == DialogAllianceMsg.Message.Rejected)
            {
                s_roundOverlay.AllianceReject(t1, t2);
            }
            else
            {
                s_roundOverlay.AllianceBreak(t1, t2);
            }
        }

        public override void Stop()
        {
            // this has to go before everything, because the loading display 
            // is actually displayed from a different thread and will struggle to deconstruct stuff if it is part way through construction.
            // worse case is that it will hang the application.
            if (LoadingDisplay.Instance.IsActive)
            {
                LoadingDisplay.Instance.AbortLoad();
            }

			//clear disconnection state
			m_bDisconnectSelf = false;
			// Both disconnection fields are reset here, and m_disconnectedNetPlayer is set to null
			// again near the end of Stop.
			m_disconnectedNetPlayer = null;
			
			// Pending path requests are cancelled before the units and navigation data they use
			// are torn down.
			Pathfinder.Instance.CancelAll();

            // The F12 and N bindings are not in RemoveInputHandlers, so Stop removes them
            // separately.
            RemoveInputHandlers();
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F12, OnBeautyModeKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.N, OnNextBookmarkKeyDown, this);

            // These events live on the player-list singleton, which outlasts this screen; left
            // attached, they would keep calling it.
            TBSPlayerList.Instance.OnPlayerJoin -= OnPlayerJoin;
            TBSPlayerList.Instance.OnPlayerLeave -= OnPlayerLeave;
            TBSPlayerList.Instance.OnPlayerControllerDisconnect -= OnPlayerControllerDisconnect;
            TBSPlayerList.Instance.OnLiveDisconnect -= OnLiveDisconnect;
            TBSPlayerList.Instance.OnSecondaryPlayerSignInChange -= OnPlayerSignInChange;

            TBSMouseCursor.Instance.Cursor = TBSMouseCursor.CursorType.Normal;
            
            DeathFX.StopAll();

            Unit.PreSave();

            // The turn is ended while players, units and the map script still exist, since all
            // three are torn down below.
            EndTurn(true);

            // ask the mapscript to clean up after itself (minus queueserver stuff)
            if (MapScript != null)
            {
                MapScript.Exit(true);
            }

            // The contact handler is detached here, well before the physics objects are destroyed
            // further down.
            Physics.World.ContactManager.PreSolve -= Unit.PhysicsPreSolve;
            
            //REGION game specific manager ending calls
            foreach (UnitOwner owner in m_players)
            {
                owner.EndGame();
            }

            Unit.StaticEndGame();
            Building.StaticEndGame();

            UnitItem.StaticEndGame();
            IcePuddle.StaticEndGame();
            CleansingShrine.StaticEndGame();
            SelectedActor.Instance.EndGame();
            TBS.ScriptCommands.SpeechBubbleActor.EndGame(); //HACK: Needs to be here after MapScript.Exit() 

            Terrain.EndGame();
            WeatherManager.Instance.EndGame();
            DamageNumber.EndGame();
            SpriteAnimInstanceCache.StaticEndGame();
            
            // The play timer is removed only in campaign mode, as is the film grain further down.
            if (InCampaignMode == true)
            {
                World.Instance.Remove(MapPlayTimer.Instance);
            }

            UnitActionManager.Instance.EndGame();

            InfluenceMapManager.Instance.EndGame();

            AsyncTurnLog.Instance.EndGame();

            // base.Stop runs after the game systems have ended and before the map page and HUD
            // actors are removed.
            base.Stop();


            // The map page is removed from Map first, then this screen drops its references to it
            // and to m_APTdata.
            Map.Instance.RemovePage(m_map);
            m_map = null;
            m_APTdata = null;
            m_players.Clear();
            Skull.EndGame();

            World.Instance.SoundManager.StopAll();

            World.Instance.Remove(MobileButton_AIFastForward.Instance);
            World.Instance.Remove(MobileButton_StoryForward.Instance);
            World.Instance.Remove(MobileButton_EndTurn.Instance);
            World.Instance.Remove(MobileButton_Cycle.Instance);
            World.Instance.Remove(MobileButton_Order.Instance);
            World.Instance.Remove(MobileButton_Attack.Instance);
            World.Instance.Remove(MobileButton_Acquire.Instance);
            World.Instance.Remove(MobileButton_Cancel.Instance);
            World.Instance.Remove(MobileButton_PlayerInfoMenu.Instance);
            World.Instance.Remove(MobileButton_PauseMenu.Instance);
            World.Instance.Remove(MobileUnitDragArrow.Instance);
            World.Instance.Remove(MobileButton_AsyncChat.Instance);
            World.Instance.Remove(MobileButton_OnlineChat.Instance);
            World.Instance.Remove(MobileButton_SelectionInfoBubble.Instance);

            World.Instance.Remove(PlayerScroll.Instance);
            World.Instance.Remove(OrdersHUD.Instance);
            World.Instance.Remove(RoundTimer.Instance);
            World.Instance.Remove(m_roundNumLabel);
            World.Instance.Remove(m_roundPlayerLabel);
            World.Instance.Remove(m_roundTeamLabel);

            // Each equipped emblem icon is stopped one by one.
            foreach (EmblemIcon icon in m_equippedEmblems)
            {
                icon.Stop();
            }

            World.Instance.Remove(SelectedActor.Instance);
            World.Instance.Remove(SelectedActor.Proxy);
            World.Instance.Remove(SelectedTargetActor.Instance);
            World.Instance.Remove(SelectedTargetActor.Proxy);
            World.Instance.Remove(KnockbackIndicator.Instance);

            // The static overlay is removed only if it exists.
            if (s_roundOverlay != null)
            {
                s_roundOverlay.Remove();
            }

            if (InCampaignMode == true)
            {
                World.Instance.Remove(s_filmGrain);
            }

            World.Instance.Remove(ScriptCommands.ScreenUtil.Fader);

            TutorialTipManager.Instance.Reset();
            TutorialTipManager.Instance.Enabled = false;
            TutorialTipManager.Instance.Visible = false;
            TutorialTipManager.Instance.UnRegisterAll();

            //UEE_FOUND_IN_BUILD Crash Report: #1900, User Report #397, #404, #412.
            UnitActionManager.Instance.Clear();

            // The camera is reset only if one exists: zoom off at level 0, no actor followed
            // (applied instantly) and no offset.
            if (World.Instance.Camera != null)
            {
                World.Instance.Camera.ZoomEnabled = false;
                World.Instance.Camera.ZoomLevel = 0;
                World.Instance.Camera.SetFollowActor(null, Vector2.Zero, instantly: true);
                World.Instance.Camera.ClearOffset();
            }

            m_orders.Clear();

            // Each non-null player gets a new state for whatever comes next. In a local versus
            // game, a PLAYING non-hotseat player becomes JOINED, while a hotseat player falls
            // through to DISCONNECTED.
            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; ++i)
            {
                TBSPlayer player = TBSPlayerList.Instance.Players[i];
                if (player == null)
                {
                    continue;
                }

                // In async or campaign play, restarting the map returns PLAYING players to
                // CONFIRMED and skips the rest of the loop body.
                if (IsAsyncGame || InCampaignMode)
                {
                    if (IsRestartingMap && player.State == TBSPlayer.PlayerState.PLAYING)
                    {
                        player.State = TBSPlayer.PlayerState.CONFIRMED;
                        continue;
                    }
                }

                // In a net game or a plain local game, non-hotseat players are never disconnected.
                // Only PLAYING ones change, to JOINED, and other states stay as they are.
                if (World.Instance.IsNetGame || (!InCampaignMode && !IsAsyncGame))
                {
                    // We'll try to re-use hotseat players
                    if (!player.IsHotseat)
                    {
                        if (player.State != TBSPlayer.PlayerState.PLAYING)
                        {
                            continue;
                        }

                        // Their state changed in the previous map;
                        // they show up as relevant in this map (since it from our perspective)
                        // though, so we should set their state back to JOINED
                        TBSPlayerList.Instance.Players[i].State = TBSPlayer.PlayerState.JOINED;
                        continue;
                    }
                }

                // Busted player for the next levels
                TBSPlayerList.Instance.Players[i].State = TBSPlayer.PlayerState.DISCONNECTED;
            }

            // Clear old hotseat players so that we can have many different names
            if (!(!InCampaignMode && !IsAsyncGame && !World.Instance.IsNetGame &&
                World.Instance.GameManager.GetNextScreen() is ScreenPlayLevel))
            {
                // This block is skipped only for a local game (not campaign, async or net) whose
                // next screen is another ScreenPlayLevel. In that one case, teams and hotseat
                // players carry over.
                List<TBSPlayer> removeTheseGuys = null;
                for (int i = 0; i < TBSPlayerList.Instance.Players.Count; ++i)
                {
                    TBSPlayer player = TBSPlayerList.Instance.Players[i];
                    if (player == null)
                    {
                        continue;
                    }

                    // Teams are cleared in every case except an async game restarting its map.
                    if (!IsAsyncGame || !IsRestartingMap)
                    {
                        // Clear the player's team
                        player.Team = -1;
                    }

                    // Hotseat players need to be removed
                    if (player.IsHotseat)
                    {
                        // The list is made only when a hotseat player is found. Removal waits
                        // until the indexed loop is done, so Players is not changed while it is
                        // walked.
                        if (removeTheseGuys == null)
                        {
                            removeTheseGuys = new List<TBSPlayer>();
                        }

                        removeTheseGuys.Add(player);
                    }
                }
                if (removeTheseGuys != null)
                {
                    for (int i = 0; i < removeTheseGuys.Count; ++i)
                    {
                        TBSPlayerList.Instance.RemovePlayer(removeTheseGuys[i]);
                    }
                }
            }           

            // Every remaining player loses its AI owners and its UnitOwner, which belonged to this
            // session.
            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; i++)
            {
                TBSPlayer player = TBSPlayerList.Instance.Players[i];
                if (player == null)
                {
                    continue;
                }

                player.AIUnitOwners.Clear();

                player.UnitOwner = null;
            }

            // Physics objects go first, then the boundaries, and finally the physics world itself
            // is cleared.
            Physics.DestroyPhysicsObjects();
            DestroyPhysicsBoundaries();
            Physics.Clear();

            // The static UnitOwner.Players slots are set to null; the array keeps its length.
            for (int i = 0; i < UnitOwner.Players.Length; ++i)
            {
                UnitOwner.Players[i] = null;
            }
            // The level content slot is unloaded only after everything above that used it has been
            // removed.
            World.Instance.UnloadContentSlot(TBSGameManager.LevelContentSlot);
            TBS.ScriptCommands.SpeechScroll.UnloadPropSprites();


            // The five message subscriptions are dropped so the Switchboard stops delivering to
            // this screen.
            Switchboard.Instance.Unsubscribe(Messages.StartBattle.Name, this);
            Switchboard.Instance.Unsubscribe(Messages.ModeScriptOnly.Name, this);
            Switchboard.Instance.Unsubscribe(Messages.ModeLevelComplete.Name, this);
            Switchboard.Instance.Unsubscribe(Messages.DeathByFalling.Name, this);
            Switchboard.Instance.Unsubscribe(Messages.DisplayEquippedEmblem.Name, this);

            // Actor names, spawn points and the static navigation structures are per level, so
            // they are reset here for the next one.
            Actor.ClearNames();
            SpawnPoint.UnregisterAll();
            ScreenPlayLevel.NavQuadTree = null;
            ScreenPlayLevel.NavGraph = null;

            // The mode is set to INVALID, so a late START_ALL_READY no longer matches
            // WAITING_FOR_NET_PLAYERS.
            m_roundMode = Mode.INVALID;

            // The list is cleared under a lock taken on the list itself.
            lock (m_mpPlayersAIConvert)
            {
                m_mpPlayersAIConvert.Clear();
            }

            // When restarting the map, the map script is kept; otherwise it is dropped.
            if (MapScript != null)
            {
                // if we are restarting a live network game, then we keep the mapscript alive
                if (!IsRestartingMap)
                {
                    MapScript = null;
                }
            }
            else if (World.Instance.Camera is ScenarioCamera)
            {
                // With no map script, a ScenarioCamera is replaced by a plain Camera of the same
                // window size, at z 50 looking toward z -10.
                World.Instance.Camera = new Camera(
                    World.Instance.Camera.WindowWidth, World.Instance.Camera.WindowHeight,
                    new Vector3(0f, 0, 50), new Vector3(0, 0, -10));
            }

            m_disconnectedNetPlayer = null;

            Rumble.Instance.Clear();

            // Only the first local player, if any, has its name refreshed.
            TBSPlayer tp = TBSPlayerList.Instance.GetFirstLocalPlayer();
            if (tp != null)
            {
                tp.UpdateLocalPlayerName();
            }
        }

        /// <summary>
        /// Counts owners that are not null, not UnitOwner_Oni, not defeated, and whose General is
        /// absent or not FALLING. More than one gives true and none gives false. For example, three
        /// owners with one defeated and one general falling leave one, and exactly one living owner
        /// needs the campaign case below.
        /// </summary>
        public bool CanSaveGame()
        {
            int livingPlayers = 0;
            UnitOwner player = null;
            for (int i = 0; i < m_players.Count; ++i)
            {
                UnitOwner p = m_players[i];
                if (p == null || (p is UnitOwner_Oni))
                {
                    continue;
                }

                if (!m_players[i].IsDefeated() &&
                    ((m_players[i].General == null) ||
                     (m_players[i].General.GetMode() != Unit.Modes.FALLING)))
                {
                    ++livingPlayers;
                    player = m_players[i];
                }
            }

            if (livingPlayers > 1)
            {
                return true;
            }

            // With one owner left, saving is allowed only in campaign mode with a map script still
            // running, and only if that owner's first alive unit is in collection mode.
            return livingPlayers == 1 && InCampaignMode && MapScript != null && !MapScript.IsComplete() &&
                player != null && player.AliveUnits[0].InCollectionMode;
        }
    } // end ScreenPlayLevel
} // end TBS namespace
