/*
 * Runs the army-selection lobby for networked and hotseat matches. It extends the shared
 * army-select screen so that each local pick is sent to the session as a packet, and picks
 * arriving from peers are replayed through the same confirm, unconfirm and highlight paths. Start
 * hooks up input handlers, the chat button, the invite and options labels and the session's
 * host-changed event, and Stop undoes each of these, so the two must stay paired. Update shows a
 * disconnect dialog when online sign-in is lost, and tracks whether all local players are
 * confirmed so it can relabel the continue prompt on clients. The host settles clashes when two
 * players claim the same army, and only the host starts the game: it sends a start-map packet,
 * then loads the map or the save.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.Net;

namespace TBS
{
    /// <summary>
    /// Screen for local and network matchmaking screen
    /// </summary>
    public class ScreenNetArmySelect : ScreenArmySelect
    {
        /// <summary>
        /// Read by Start (to return the session to lobby and offer the options label), by
        /// CheckToInvalidateGuests (to skip guest invalidation) and by StartGame (to reshuffle the
        /// map). It is static, so its value outlives any one screen instance, and this file only
        /// reads it.
        /// </summary>
        public static bool IsReturningToLobby = false;


        /// <summary>
        /// Invite prompt bound to the Start button. Update recomputes its Visible and Enabled flags
        /// every frame, and the input and mouse handlers act only when both are set.
        /// </summary>
        private TBSFEMenuButton m_inviteLabel;
        /// <summary>
        /// Options prompt, shown only to the host. Its Enabled flag also records whether the label
        /// is currently added to the World, so Stop and OnHostChanged use it to decide whether to
        /// remove the label.
        /// </summary>
        private TBSFEMenuButton m_optionsLabel;

        /// <summary>
        /// Shared invisible anchor widget handed to GuestProfileWarning1.Add. It is built lazily on
        /// the first Start and kept across later screens because the field is static.
        /// </summary>
        public static UIWidget GuestWarnDummyTarget;

        /// <summary>
        /// Last computed "all local players confirmed" result on a client, kept so the continue
        /// label is rewritten only when that result flips.
        /// </summary>
        private bool m_bAllLocalConfirmed;

        Gamer[] m_gamers = new Gamer[4];

        /// <summary>
        /// Scratch list that UpdateContinueLabel uses to count distinct machines in the session. It
        /// is cleared before and after each use, so it holds no gamer machines between calls.
        /// </summary>
        private List<NetworkMachine> m_machines = new List<NetworkMachine>(4);

        /// <summary>
        /// Constructor for matchmaking screen
        /// </summary>
        public ScreenNetArmySelect()
        {

            // The Start gamepad button is shown as the invite prompt. Its text is set in Start so
            // that it picks up the current resources.
            m_inviteLabel = new TBSFEMenuButton(InputManager.GamePadButton.Start);
            m_inviteLabel.HorizontalAlignment = TextActor.Alignment.Center;

            // The Y gamepad button is shown as the options prompt, in a larger font than the
            // invite prompt.
            m_optionsLabel = new TBSFEMenuButton(InputManager.GamePadButton.Y);
            m_optionsLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_optionsLabel.FontName = "ShowcardGothicUIBig";

        }

        /// <summary>
        /// Called by the World when this screen should be set up and activated
        /// </summary>
        override public void Start()
        {
            base.Start();

            TBSPlayerList.Instance.OnLiveDisconnect += OnLiveDisconnect;


            m_machines.Clear();


            m_inviteLabel.Text = Properties.AllResources.FE_NET_MATCH_INVITE;
            m_optionsLabel.Text = Properties.AllResources.FE_NET_CHANGEOPTIONS;

            m_inviteLabel.LetterBox(150, 515);
            m_optionsLabel.LetterBox(150, 480);

            // The chat button is added and its key bound here, and both are removed again in Stop.
            World.Instance.Add(m_inviteLabel, "UI");
            World.Instance.Add(MobileButton_OnlineChat.Instance, "UI");
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_AsyncChat, MobileButton_OnlineChat.Instance.OnChatKeyDown, this);
            
            // The label is enabled only when returning to the lobby in a net game on the host. In
            // a first lobby it stays off even for the host until OnHostChanged moves hosting to
            // this machine.
            m_optionsLabel.Enabled = IsReturningToLobby && World.Instance.IsNetGame && World.Instance.NetGameManager.IsHost;
            if (m_optionsLabel.Enabled)
            {
                World.Instance.Add(m_optionsLabel, "UI");
            }

            // Visibility for the first frames only, because Update overwrites it. The `is` test
            // runs before the cast, so the cast cannot fail when the manager is not a
            // NetGameManager.
            m_inviteLabel.Visible = ScreenPlayLevel.SessionType == NetworkSessionType.PlayerMatch && World.Instance.GameManager is NetGameManager && ((NetGameManager)World.Instance.GameManager).NetworkSession != null && World.Instance.NetGameManager.IsProfileSignedInOnline();
            
            // Reset so that the first client Update relabels the continue prompt only if local
            // players are already all confirmed; otherwise the base text stays.
            m_bAllLocalConfirmed = false;
            // The keyboard Y key opens invites, while the gamepad Y button opens options; O is the
            // options key.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnInviteButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Y, OnInviteKeyDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, OnOptionsButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.O, OnOptionsKeyDown, this);
            
            // Created only once; later Starts reuse the static instance with its bottom-center
            // dock and 120-unit offset.
            if (GuestWarnDummyTarget == null)
            {
                GuestWarnDummyTarget = new UIWidget();
                GuestWarnDummyTarget.Color = Color.Transparent;
                GuestWarnDummyTarget.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                GuestWarnDummyTarget.ClientDock = UIWidget.ClientDockType.BottomCenter;
                GuestWarnDummyTarget.ClientPosition = new Vector2(0, 120);
            }

            // Session-specific setup runs only when a session exists. The HostChanged subscription
            // here is removed in Stop under the same condition.
            if (World.Instance.NetworkSession != null)
            {
                World.Instance.NetworkSession.HostChanged += OnHostChanged;            
                if (IsReturningToLobby)
                {
                    // After a finished match the session is put back into lobby state before its
                    // properties are uploaded and the player net IDs are refreshed.
                    World.Instance.NetworkSession.ReturnToLobby();
                }
                World.Instance.NetworkSession.UploadSessionProperties();
                World.Instance.NetworkSession.RefreshPlayerNetIDs();

                TBSPlayer localPlayer = TBSPlayerList.Instance.GetFirstLocalPlayer();
                if (localPlayer != null)
                {
                    localPlayer.UploadSteamProfileData(); /* refresh all steam profile data for this player */
                }
            }
        }

        /// <summary>
        /// Raised through TBSPlayerList when an online profile drops. It reacts only for Ranked and
        /// PlayerMatch sessions, and the HasDialog check keeps repeated events from stacking
        /// dialogs.
        /// </summary>
        void OnLiveDisconnect(object sender, PlayerEventArgs e)
        {
            if (ScreenPlayLevel.SessionType == NetworkSessionType.Ranked ||
                            ScreenPlayLevel.SessionType == NetworkSessionType.PlayerMatch)
            {
                if (!World.Instance.GameManager.HasDialog(typeof(DialogXBLDisconnect)))
                {
                    World.Instance.GameManager.AddDialog(new DialogXBLDisconnect());
                }
            }
        }

        /// <summary>
        /// Called when this screen should tear down and deactivate
        /// </summary>
        override public void Stop()
        {
            // Teardown mirrors Start: each handler, label and key binding added there is removed
            // here.
            TBSPlayerList.Instance.OnLiveDisconnect -= OnLiveDisconnect;

            if (World.Instance.NetworkSession != null)
             {
                // Any exception from unsubscribing is swallowed so that the rest of the teardown
                // still runs.
                try { World.Instance.NetworkSession.HostChanged -= OnHostChanged; }
                catch { }
            }

            m_machines.Clear();

            World.Instance.Remove(m_inviteLabel);
            World.Instance.Remove(MobileButton_OnlineChat.Instance);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_AsyncChat, MobileButton_OnlineChat.Instance.OnChatKeyDown, this);

            // Removes the options label only if Start or OnHostChanged added it, because Enabled
            // tracks that membership.
            if (m_optionsLabel.Enabled)
            {
                World.Instance.Remove(m_optionsLabel);
            }

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnInviteButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Y, OnInviteKeyDown, this);
            
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, OnOptionsButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.O, OnOptionsKeyDown, this);
            


            // base.Stop runs last, after this screen's own additions are gone, in the reverse of
            // the order used by Start.
            base.Stop();
        }

        /// <summary>
        /// Keeps the options label in step with host migration. When the new host is local, the
        /// label is added, even in a first lobby; any other host, or a null one, removes it.
        /// </summary>
        public void OnHostChanged(Object sender, Microsoft.Xna.Framework.Net.HostChangedEventArgs e)
        {
            if (e.NewHost != null && e.NewHost.IsLocal)
            {
                if (!m_optionsLabel.Enabled && World.Instance.IsNetGame)
                {
                    m_optionsLabel.Enabled = true;
                    World.Instance.Add(m_optionsLabel, "UI");
                }
            }
            else
            {
                if (m_optionsLabel.Enabled)
                {
                    World.Instance.Remove(m_optionsLabel);
                    m_optionsLabel.Enabled = false;
                }
            }
        }


        /// <summary>
        /// Called once when we are active
        /// </summary>
        /// <param name="aTime"></param>
        override public void Update(GameTime aTime)
        {
            // For online session types, a missing manager or a profile that is not signed in
            // online shows the disconnect dialog once and returns before base.Update, so the
            // screen stops updating until that is resolved.
            if (ScreenPlayLevel.SessionType == NetworkSessionType.Ranked ||
                ScreenPlayLevel.SessionType == NetworkSessionType.PlayerMatch)
            {
                if (World.Instance.NetGameManager == null || !World.Instance.NetGameManager.IsProfileSignedInOnline())
                {
                    if (!World.Instance.GameManager.HasDialog(typeof(DialogXBLDisconnect)))
                    {
                        World.Instance.GameManager.AddDialog(new DialogXBLDisconnect());
                    }
                    return;
                }
            }
            
            base.Update(aTime);

            // Runs only on a client. A local player counts as unconfirmed if it has a local
            // NetGamer and its state is anything other than DISCONNECTED, UNJOINED or CONFIRMED.
            // For example, one local CONFIRMED player plus one in TEAMSELECT gives false, and with
            // no qualifying local players the result stays true.
            if (World.Instance.IsNetGame && !World.Instance.NetGameManager.IsHost)
            {
                bool bConfirmed = true;
                for (int i = 0; i < TBSPlayerList.Instance.Players.Count; ++i)
                {
                    TBSPlayer player = TBSPlayerList.Instance.Players[i];
                    if (player != null && player.NetGamer != null && player.NetGamer.IsLocal && player.State != TBSPlayer.PlayerState.DISCONNECTED && player.State != TBSPlayer.PlayerState.UNJOINED && player.State != TBSPlayer.PlayerState.CONFIRMED)
                    {
                        bConfirmed = false;
                        break;
                    }
                }
                // Relabels only on a transition, so the label is not rebuilt every frame.
                if (m_bAllLocalConfirmed != bConfirmed)
                {
                    m_bAllLocalConfirmed = bConfirmed;
                    m_continueLabel.Clear();
                    if (m_bAllLocalConfirmed)
                    {
                        m_continueLabel.Clear();
                        m_continueLabel.AddText(TBS.Properties.AllResources.FE_NET_MATCH_READY);
                    }
                    else
                    {
                        m_continueLabel.Text = TBS.Properties.AllResources.FE_MATCH_SELECT;
                    }
                }
            }

            // Invites need a free hotseat slot and a session with a lobby. Enabled can be true
            // while Visible is false (a non-PlayerMatch session, or an offline profile), and the
            // handlers require both.
            if (CanAddHotseatPlayer() && World.Instance.NetworkSession != null && World.Instance.NetworkSession.HasLobby())
            {
                m_inviteLabel.Visible = World.Instance.NetworkSession.SessionType == NetworkSessionType.PlayerMatch && World.Instance.NetGameManager.IsProfileSignedInOnline();
                m_inviteLabel.Enabled = true;
            }
            else
            {
                m_inviteLabel.Visible = false;
                m_inviteLabel.Enabled = false;
            }
        }

        /// <summary>
        /// Guests are left alone while returning to the lobby; otherwise the base rules apply.
        /// </summary>
        protected override void CheckToInvalidateGuests()
        {
            if (IsReturningToLobby)
            {
                return;
            }

            base.CheckToInvalidateGuests();
        }

        /// <summary>
        /// Update the continue label appropriately
        /// </summary>
        protected override void UpdateContinueLabel()
        {
            /* check for any players joined, not just those confirmed, else enabling START to add "confirmatron" doesn't show */

            bool bJoinedPlayerExists = false;
            // Only signed-in gamers in JOINED or TEAMSELECT count here; CONFIRMED players and
            // guests without a SignedInGamer do not.
            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; ++i)
            {
                TBSPlayer player = TBSPlayerList.Instance.Players[i];
                if ((player == null) || (!(player.Gamer is SignedInGamer)) ||
                    (TBSPlayerList.Instance.Players[i].State != TBSPlayer.PlayerState.JOINED && 
                     TBSPlayerList.Instance.Players[i].State != TBSPlayer.PlayerState.TEAMSELECT))
                {
                    continue;
                }
                bJoinedPlayerExists = true;
            }

            // Defaults to true, so without a session the machine test never disables the continue
            // label.
            bool hasMultipleMachines = true;
            if (World.Instance.NetworkSession != null)
            {
                m_machines.Clear();
                // Collects distinct machines through Contains. For example, a host plus one remote
                // gamer who has a guest gives three gamers, two machines and a result of true.
                for (int i = 0; i < World.Instance.NetworkSession.AllGamers.Count; i++)
                {
                    NetworkGamer g = World.Instance.NetworkSession.AllGamers[i];
                    if (g != null && g.Machine != null && !m_machines.Contains(g.Machine))
                    {
                        m_machines.Add(g.Machine);
                    }
                }
                hasMultipleMachines = m_machines.Count > 1;
                m_machines.Clear();
            }

            // The label is disabled only when there is no joined local player and only one
            // machine. The base then applies its own label logic.
            if (!bJoinedPlayerExists && !hasMultipleMachines)
            {
                m_continueLabel.Enabled = false;
            }
            else
            {
                m_continueLabel.Enabled = true;
            }

            base.UpdateContinueLabel();
        }
        
        /// <summary>
        /// show digital/direct keyboard guide UI so I can invite using mouse clicks
        /// </summary>
        public void OnInviteButtonDown(Object o, InputManager.GamePadButton b, int controllerIndex)
        {
            // Gamepad invite: the screen must be enabled, the press must come from the first
            // controller, the label must be visible and enabled, a session and gamer services must
            // exist, and any exception from the guide is ignored.
            if (!this.Enabled)
            {
                return;
            }

            if (controllerIndex != (int)Screen.GetFirstController() || !(World.Instance.GameManager is NetGameManager) ||
                !m_inviteLabel.Visible || !m_inviteLabel.Enabled ||
                ((NetGameManager)World.Instance.GameManager).NetworkSession == null ||
                !World.Instance.GameManager.IsGamerServiceInitialized)
            {
                return;
            }
            try
            {
                Guide.ShowGameInvite(Screen.GetFirstController(), null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// show digital/direct keyboard guide UI so I can invite using mouse clicks
        /// </summary>
        public void OnInviteKeyDown(Object o, Keys k)
        {
            // Keyboard and mouse path for invites. It applies the same checks as the gamepad
            // version except the controller check, and always opens the invite guide for the first
            // controller.
            if (!this.Enabled)
            {
                return;
            }

            if (!(World.Instance.GameManager is NetGameManager) ||
                ((NetGameManager)World.Instance.GameManager).NetworkSession == null ||
                !m_inviteLabel.Visible || !m_inviteLabel.Enabled ||
                !World.Instance.GameManager.IsGamerServiceInitialized)
            {
                return;
            }
            try
            {
                Guide.ShowGameInvite(Screen.GetFirstController(), null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gamepad options: first controller only, host only, label enabled and gamer services
        /// ready. It then moves the game manager to the NetChangeOptions screen.
        /// </summary>
        public void OnOptionsButtonDown(Object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!this.Enabled)
            {
                return;
            }

            if (controllerIndex != (int)Screen.GetFirstController() || !(World.Instance.GameManager is NetGameManager) ||
                !m_optionsLabel.Enabled || 
                !World.Instance.IsNetGame || !World.Instance.NetGameManager.IsHost ||
                !World.Instance.GameManager.IsGamerServiceInitialized)
            {
                return;
            }
            World.Instance.GameManager.MoveTo("NetChangeOptions");
        }

        /// <summary>
        /// Keyboard and mouse path for options, with the same checks minus the controller test.
        /// MouseDownEvent also calls it.
        /// </summary>
        public void OnOptionsKeyDown(Object o, Keys k)
        {
            if (!this.Enabled)
            {
                return;
            }

            if (!(World.Instance.GameManager is NetGameManager) ||
                !m_optionsLabel.Enabled ||
                !World.Instance.IsNetGame || !World.Instance.NetGameManager.IsHost ||
                !World.Instance.GameManager.IsGamerServiceInitialized)
            {
                return;
            }
            World.Instance.GameManager.MoveTo("NetChangeOptions");
        }

        
        /// <summary>
        /// This calls base.HighlightArmy rather than the override, so highlighting here sends no
        /// packet. A networked player outside the Lobby state stops after the highlight. In team
        /// mode a confirm moves JOINED to TEAMSELECT and then TEAMSELECT to CONFIRMED; without
        /// teams it goes straight to CONFIRMED, and an already CONFIRMED player changes nothing.
        /// </summary>
        override public void ConfirmArmy(TBSPlayer player, int newArmy, bool bPlaySound)
        {
            if (player == null)
            {
                return;
            }

            base.HighlightArmy(player, newArmy, bPlaySound);

            if (World.Instance.IsNetGame && player.NetGamer != null && World.Instance.NetworkSession.SessionState != NetworkSessionState.Lobby)
            {
                return;
            }

            if (player.State != TBSPlayer.PlayerState.CONFIRMED)
            {
                if (ScreenPlayLevel.IsTeamMode() && player.State != TBSPlayer.PlayerState.TEAMSELECT)
                {
                    player.State = TBSPlayer.PlayerState.TEAMSELECT;
                }
                else
                {
                    player.State = TBSPlayer.PlayerState.CONFIRMED;
                }

                if (s_armies[player.Army] != null)
                {
                    s_armies[player.Army].Confirm(player);
                }

                if (SoundCue_Select != null && SoundCue_Select.Length > 0)
                {
                    World.Instance.SoundManager.PlayInGameSound(SoundCue_Select, this);
                }

                // Only local gamers mark themselves ready and broadcast their new state, so
                // confirmations replayed from peers are not sent back out. Any exception from
                // setting IsReady is ignored.
                if (player.NetGamer != null && player.NetGamer.IsLocal)
                {
                    try
                    {
                        player.NetGamer.IsReady = true;
                    }
                    catch { }
                    NetPkt_PlayerSelect pkt = NetPkt_PlayerSelect.CreatePacket(player);
                    World.Instance.NetGameManager.SendAll(pkt);
                }
            }
        }

        /// <summary>
        /// Rejects a null player, an army outside s_armies, and a team outside 0 or 1. In team mode
        /// the state is reset to JOINED, so the ConfirmArmy call that follows lands in TEAMSELECT
        /// even if the player was CONFIRMED; without teams it confirms directly.
        /// </summary>
        public void SetTeam(TBSPlayer player, int newTeam)
        {
            if (player == null || player.Army < 0 || player.Army >= s_armies.Length || newTeam < 0 || newTeam >= 2)
            {
                return;
            }
            player.Team = newTeam;
            if (ScreenPlayLevel.IsTeamMode())
            {
                player.State = TBSPlayer.PlayerState.JOINED;
            }
            ConfirmArmy(player, player.Army, true);
        }

        /// <summary>
        /// A local networked gamer still in the session clears IsReady, runs the base unconfirm and
        /// broadcasts its state, but only in the Lobby state. Outside the lobby, or if IsReady
        /// throws, nothing happens at all. Remote, offline and departed players get only the base
        /// unconfirm. The flag is cleared after the broadcast so the base is not run twice.
        /// </summary>
        public override void UnconfirmArmy(TBSPlayer player)
        {
            bool bStandardProcess = true;

            if (World.Instance.IsNetGame && player.NetGamer != null && player.NetGamer.IsLocal && !player.NetGamer.HasLeftSession)
            {
                try
                {
                    if (World.Instance.NetworkSession.SessionState == NetworkSessionState.Lobby)
                    {
                        player.NetGamer.IsReady = false;
                    }
                    else
                    {
                        bStandardProcess = false;
                    }
                }
                catch
                {
                    bStandardProcess = false;
                }
                if (bStandardProcess)
                {
                    base.UnconfirmArmy(player);
                    bStandardProcess = false;
                    NetPkt_PlayerSelect pkt = NetPkt_PlayerSelect.CreatePacket(player);
                    World.Instance.NetGameManager.SendAll(pkt);
                }
            }

            if (bStandardProcess)
            {
                base.UnconfirmArmy(player);
            }
        }

        /// <summary>
        /// Broadcasts a local gamer's highlight on every call, even when the base returns false, so
        /// peers always see the current cursor army.
        /// </summary>
        public override bool HighlightArmy(TBSPlayer player, int newArmy, bool bPlaySound)
        {
            bool bOk = base.HighlightArmy(player, newArmy, bPlaySound);

            if (World.Instance.IsNetGame && player.NetGamer != null && player.NetGamer.IsLocal)
            {
                NetPkt_PlayerSelect pkt = NetPkt_PlayerSelect.CreatePacket(player);
                World.Instance.NetGameManager.SendAll(pkt);
            }

            return bOk;
        }

        /// <summary>
        /// On a client or without a session this never reports all players confirmed, so only the
        /// host can proceed past this check.
        /// </summary>
        protected override bool CheckAllConfirmed()
        {
            return World.Instance.NetworkSession != null && World.Instance.NetworkSession.IsHost && base.CheckAllConfirmed();
        }

        /// <summary>
        /// Does nothing on a client. When returning to the lobby and session property 5 holds a
        /// nonzero value, a new random map is picked and the hash of its file name is stored in
        /// property 3.
        /// </summary>
        override protected void StartGame()
        {
            if (World.Instance.NetworkSession != null && World.Instance.NetworkSession.IsHost)
            {
                if (IsReturningToLobby)
                {
                    int? shuffle = World.Instance.NetGameManager.NetworkSession.SessionProperties[5];
                    if (shuffle.HasValue && World.Instance.NetGameManager.NetworkSession.SessionProperties[5].Value != 0)
                    {
                        ScreenPlayLevel.MapFileName = OptionSelectorMapList.GetRandomMap(ScreenPlayLevel.NumArmies, ScreenPlayLevel.MapFileName);
                        World.Instance.NetworkSession.SessionProperties[3] = ScreenPlayLevel.MapFileName.GetHashCode();
                    }
                }

                // Order: fix up armies, play the select sound, start the session, sort players,
                // then broadcast the start-map packet and load locally.
                FixUpArmies();
                PlaySound_Select();
                World.Instance.NetworkSession.StartGame();
                TBSPlayerList.Instance.Sort();
                
                // Save games send the packet with its load flag set to true and then load the
                // save, honoring IsAutoSave; new games send false and load the map file.
                if (ScreenPlayLevel.IsSaveGame)
                {
                    NetPkt_StartMap load_pkt = NetPkt_StartMap.CreatePacket_Initial(ScreenPlayLevel.MapFileName, ScreenPlayLevel.NumArmies, true);

                    World.Instance.NetGameManager.SendAll(load_pkt);
                    
                    TBSGameManager.LoadGame(ScreenPlayLevel.MapFileName, ScreenPlayLevel.IsAutoSave);
                    
                }
                else
                {                    
                    NetPkt_StartMap pkt = NetPkt_StartMap.CreatePacket_Initial(ScreenPlayLevel.MapFileName, ScreenPlayLevel.NumArmies, false);

                    World.Instance.NetGameManager.SendAll(pkt);

                    TBSGameManager.LoadMap(ScreenPlayLevel.MapFileName);
                }
            }
        }



        /// <summary>
        /// Process network messages
        /// </summary>
        /// <param name="reader"></param>
        override public bool HandleNetData(NetworkGamer receiver, PacketReader reader, NetworkGamer sender)
        {

            // Returns false for unreadable or unlisted packet types so the caller can treat them
            // as unhandled. Player-select packets count Confirm or TeamSelect as an army confirm,
            // but only Confirm as a team confirm.
            TBSNetPacket pkt = TBSNetPacket.ReadNet(reader);

            if (pkt == null)
            {
                return false;
            }

            TBSPlayer player = null;
            switch (pkt.PktType)
            {
                case TBSNetPacket.PacketType.JOINGAME_PLAYER_SELECT:
                    NetPkt_PlayerSelect player_select_pkt = pkt as NetPkt_PlayerSelect;
                    player = TBSPlayerList.Instance.GetPlayerByNetID(player_select_pkt.m_gamerID, player_select_pkt.m_guestID);
                    HandleNetPlayerStatus(player, player_select_pkt.m_army, player_select_pkt.m_team, (player_select_pkt.m_state == NetPkt_PlayerSelect.State.Confirm || player_select_pkt.m_state == NetPkt_PlayerSelect.State.TeamSelect), (player_select_pkt.m_state == NetPkt_PlayerSelect.State.Confirm));
                    return true;
                case TBSNetPacket.PacketType.JOINGAME_ADD_LOCAL_PLAYER:
                    // Dispatched before the lookup, so any player-list changes made by Dispatch
                    // are visible to GetPlayerByNetID. The packet's player state then maps to the
                    // two confirm flags in the same way.
                    pkt.Dispatch();
                    NetPkt_AddLocalPlayer add_local_pkt = pkt as NetPkt_AddLocalPlayer;
                    player = TBSPlayerList.Instance.GetPlayerByNetID(add_local_pkt.m_gamerID, add_local_pkt.m_guestID);
                    HandleNetPlayerStatus(player, add_local_pkt.m_army, add_local_pkt.m_team, (add_local_pkt.m_state == TBSPlayer.PlayerState.CONFIRMED || add_local_pkt.m_state == TBSPlayer.PlayerState.TEAMSELECT), (add_local_pkt.m_state == TBSPlayer.PlayerState.CONFIRMED));
                    return true;            
                case TBSNetPacket.PacketType.JOINGAME_INIT:
                case TBSNetPacket.PacketType.JOINGAME_REMOVE_LOCAL_PLAYER:
                case TBSNetPacket.PacketType.START_MAP:
                case TBSNetPacket.PacketType.GAME_MODE:
                    // These types need no screen-level work beyond their own Dispatch.
                    pkt.Dispatch();
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Applies a peer's reported selection. The host rejects an army confirm when another
        /// player already holds that army. For example, if A has confirmed army 2 and B's packet
        /// confirms 2, B is unconfirmed and re-highlighted, a Fail packet for B is broadcast, and
        /// A's current state is rebroadcast. Clients never reject; they accept whatever arrives.
        /// </summary>
        private void HandleNetPlayerStatus(TBSPlayer player, byte army, byte team, bool bArmyConfirm, bool bTeamConfirm)
        {
            if (player == null)
            {
                return;
            }

            if (bArmyConfirm)
            {
                TBSPlayer outPlayer = GetConfirmedPlayer(army);
                if (World.Instance.NetworkSession.IsHost && (outPlayer != null) && (outPlayer != player))
                {
                    UnconfirmArmy(player);
                    HighlightArmy(player, army, false);
                    NetPkt_PlayerSelect pkt = NetPkt_PlayerSelect.CreatePacket(player, NetPkt_PlayerSelect.State.Fail);
                    World.Instance.NetGameManager.SendAll(pkt);
                    NetPkt_PlayerSelect pkt2 = NetPkt_PlayerSelect.CreatePacket(outPlayer);
                    World.Instance.NetGameManager.SendAll(pkt2);

                }
                else
                {
                    // A team value of 2 or more becomes -1. On the SetTeam path, SetTeam then
                    // rejects -1, so only the Team field changes.
                    player.Team = (team >= 2 ? -1 : team);
                    // A full confirm is forced through TEAMSELECT so that ConfirmArmy advances to
                    // CONFIRMED in one call; a team-only confirm goes through SetTeam instead.
                    if (bTeamConfirm)
                    {
                        player.State = TBSPlayer.PlayerState.TEAMSELECT;
                        ConfirmArmy(player, army, true);
                    }
                    else
                    {
                        SetTeam(player, player.Team);
                    }
                }
            }
            else
            {
                // Not confirmed: undo any confirmation, then move the highlight, playing a sound
                // only if the army actually changes.
                UnconfirmArmy(player);
                HighlightArmy(player, army, (player.Army != army));
            }
        }

            
        /// <summary>
        /// Leaves the network session before the base cancel logic runs.
        /// </summary>
        override protected void CancelGame()
        {
            if (World.Instance.NetGameManager != null)
            {
                World.Instance.NetGameManager.Disconnect();
            }
            base.CancelGame();
        }

        /// <summary>
        /// Offline (no session) and Ranked sessions never allow hotseat players. For example, with
        /// MaxGamers at 4 and 4 players connected the result is false.
        /// </summary>
        override protected bool CanAddHotseatPlayer()
        {
            return base.CanAddHotseatPlayer() &&
                ScreenPlayLevel.SessionType != NetworkSessionType.Ranked &&
                World.Instance.NetworkSession != null && TBSPlayerList.Instance.GetNumPlayersConnected() < World.Instance.NetworkSession.MaxGamers;
        }


        /// <summary>
        /// A guest cannot add further guests. The host or an offline game adds the player directly,
        /// while a client asks the host through packets.
        /// </summary>
        override protected void AddHotseatPlayer(int parentControllerIndex)
        {
            TBSPlayer parentPlayer = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)parentControllerIndex);
            if (parentPlayer != null && parentPlayer.IsGuest)
            {
                return;
            }

            if (World.Instance.NetworkSession == null || World.Instance.NetworkSession.IsHost)
            {
                base.AddHotseatPlayer(parentControllerIndex);
            }
            else
            {
                // To add a player, first send a NetPkt_PlayerSelect to force my machine to be setup,
                // then send a message to add a new player to my machine
                // The local message is needed for downstream local-only actions - like controller index mapping
                Select(parentControllerIndex, false);

                // The guest slot sent is the parent's current guest count; for example, a parent
                // with one guest requests slot 1.
                if (parentPlayer != null && parentPlayer.NetGamer != null)
                {
                    NetPkt_AddLocalPlayer local_pkt = NetPkt_AddLocalPlayer.CreatePacket(parentPlayer.NetGamer.Id, (byte)parentPlayer.GuestPlayers.Count, true, parentControllerIndex);
                    World.Instance.NetGameManager.SendAll(local_pkt);
                }


            }
        }

        /// <summary>
        /// Has three paths: a signed-in non-guest joins the session as a local gamer; otherwise the
        /// host or an offline game adds the player directly; otherwise a client sends an add-player
        /// request on behalf of a local session gamer.
        /// </summary>
        override protected void AddLocalPlayer(TBSPlayer player)
        {
            bool bIsLocal = false;

            bIsLocal = ScreenPlayLevel.SessionType == NetworkSessionType.SystemLink;

            if (!player.IsGuest && World.Instance.IsNetGame && player.GetSignedInGamer() != null)
            {
                // && binds tighter than ||, so a SystemLink session qualifies on its own, while
                // other sessions need a profile signed in to Live that has the online-sessions
                // privilege.
                if (ScreenPlayLevel.SessionType != NetworkSessionType.SystemLink && player.IsSignedInToLive && player.GetSignedInGamer().Privileges.AllowOnlineSessions || bIsLocal)
                {
                    try
                    {
                        World.Instance.NetworkSession.AddLocalGamer(player.GetSignedInGamer());
                        base.AddLocalPlayer(player);
                    }
                    catch (System.InvalidOperationException ex)
                    {
                        // Matches the exact exception text. When the host still has room below
                        // NumArmies, one private slot is given up and the add is retried; any
                        // other failure is swallowed, and the method returns with no sound.
                        if (ex.Message == "Session full. The session does not have any open public slots." && TBSPlayerList.Instance.GetNumPlayersConnected() < ScreenPlayLevel.NumArmies && World.Instance.NetworkSession.PrivateGamerSlots > 0 && World.Instance.NetworkSession.IsHost)
                        {
                            try
                            {
                                World.Instance.NetworkSession.PrivateGamerSlots--;
                                World.Instance.NetworkSession.Update();
                                World.Instance.NetworkSession.AddLocalGamer(player.GetSignedInGamer());
                                base.AddLocalPlayer(player);
                            }
                            catch { }
                        }
                    }
                    catch { }
                    return;
                }
            }
            if (World.Instance.NetworkSession == null || World.Instance.NetworkSession.IsHost)
            {
                // Players whose controller profile lacks online privileges get a guest warning
                // outside SystemLink, but they are still added.
                if (!bIsLocal && player.GetControllerSignedInGamer() != null && !(player.GetControllerSignedInGamer()).Privileges.AllowOnlineSessions)
                {
                    GuestProfileWarning1.Add(player, GuestWarnDummyTarget);
                }
                base.AddLocalPlayer(player);
                return;
            }
            else if (player != null)
            {
                // The controller index is captured before the player is possibly replaced by the
                // first local player below, so the request keeps the original controller.
                int parentControllerIndex = (int)player.ControllerIndex;

                if (player.NetGamer == null)
                {
                    if (ScreenPlayLevel.SessionType != NetworkSessionType.SystemLink)
                    {
                        GuestProfileWarning1.Add(player, GuestWarnDummyTarget);
                    }
                    player = TBSPlayerList.Instance.GetFirstLocalPlayer();
                }

                if (player != null && player.NetGamer != null)
                {
                    NetPkt_AddLocalPlayer pkt = NetPkt_AddLocalPlayer.CreatePacket(player.NetGamer.Id, (byte)player.GuestPlayers.Count, false, parentControllerIndex);
                    World.Instance.NetGameManager.SendAll(pkt);
                }
                else
                {
                    // With no local session gamer to speak for the player, the request cannot be
                    // sent, and a cancel sound is played instead of the select sound.
                    World.Instance.SoundManager.PlayInGameSound(SoundCue_Cancel, this);
                    return;
                }
            }
            World.Instance.SoundManager.PlayInGameSound(SoundCue_Select, this);

        }

        /// <summary>
        /// On clients the join prompt is hidden when private slots cover every free slot. For
        /// example, with NumArmies 4 and 2 players connected there are 2 free slots, so 2 private
        /// slots hide the prompt.
        /// </summary>
        override protected void UpdateControllerJoinLabel()
        {
            base.UpdateControllerJoinLabel();

            if (!m_controllerJoinLabel.Visible)
            {
                return;
            }

            int freeSlots = ScreenPlayLevel.NumArmies - TBSPlayerList.Instance.GetNumPlayersConnected();
            if (World.Instance.NetworkSession != null && 
                !World.Instance.NetworkSession.IsHost && World.Instance.NetworkSession.PrivateGamerSlots >= freeSlots)
            {
                m_controllerJoinLabel.Visible = false;
            }
        }
        
        /// <summary>
        /// When a guest joins on the host, session property 5's neighbor, property 4, is raised by
        /// one (only if it is set) and used as the guest slot count, then all peers are told to
        /// create the guest. A remote newcomer is then sent the state of every active local player,
        /// including guests whose parent is local.
        /// </summary>
        override protected void OnPlayerJoin(Object sender, PlayerEventArgs e)
        {
            if (e.Player == null || World.Instance.NetworkSession == null)
                return;

            // New guest player joined. Update session properties.
            if (e.Player.IsGuest && World.Instance.NetworkSession.IsHost)
            {

                if (World.Instance.NetworkSession.SessionProperties[4].HasValue)
                {
                    World.Instance.NetworkSession.SessionProperties[4] = World.Instance.NetworkSession.SessionProperties[4] + 1;
                    World.Instance.NetworkSession.SetGuestSlotCount(World.Instance.NetworkSession.SessionProperties[4].Value);
                }

                // Tell all players to create guest player object
                NetPkt_AddLocalPlayer pkt = NetPkt_AddLocalPlayer.CreatePacket(e.Player);
                World.Instance.NetGameManager.SendAll(pkt);
            }

            // Tell new remote player about guest players who aren't connected.
            if (e.Player.NetGamer != null && !e.Player.NetGamer.IsLocal)
            {
                foreach (TBSPlayer p in TBSPlayerList.Instance.Players)
                {
                    NetworkGamer gamer = p.NetGamer;

                    // Check for guest player that is joined to someone else
                    if (gamer == null && p.GetGuestParent() != null)
                    {
                        gamer = p.GetGuestParent().NetGamer;
                    }

                    if (p != e.Player && gamer != null && gamer.IsLocal && p.State != TBSPlayer.PlayerState.UNJOINED && p.State != TBSPlayer.PlayerState.DISCONNECTED)
                    {
                        if (p.IsGuest)
                        {
                            // Guest creation is broadcast to everyone, but the selection state
                            // that follows goes only to the newcomer.
                            NetPkt_AddLocalPlayer pkt = NetPkt_AddLocalPlayer.CreatePacket(p);
                            World.Instance.NetGameManager.SendAll(pkt);
                        }
                        NetPkt_PlayerSelect pkt2 = NetPkt_PlayerSelect.CreatePacket(p);
                        World.Instance.NetGameManager.Send(e.Player.NetGamer, pkt2);
                    }
                }
            }

            // The base join handling runs after the network announcements.
            base.OnPlayerJoin(sender, e);
        }


        /// <summary>
        /// The base leave handling runs first. Then, for a local guest, the host lowers property 4,
        /// never below zero, updates the guest slot count, and all peers are told to remove the
        /// guest.
        /// </summary>
        override protected void OnPlayerLeave(Object sender, PlayerEventArgs e)
        {
            base.OnPlayerLeave(sender, e);

            if (e.Player == null || e.Player.NetGamer == null || World.Instance.NetworkSession == null)
                return;

            // Guest player leaving
            if (e.Player.NetGamer.IsLocal && e.Player.IsGuest)
            {
                // Adjust max guests per player
                if (World.Instance.NetworkSession.IsHost)
                {
                    if (World.Instance.NetworkSession.SessionProperties[4].HasValue &&
                        World.Instance.NetworkSession.SessionProperties[4].Value > 0)
                    {
                        World.Instance.NetworkSession.SessionProperties[4] = World.Instance.NetworkSession.SessionProperties[4] - 1;
                        World.Instance.NetworkSession.SetGuestSlotCount(World.Instance.NetworkSession.SessionProperties[4].Value);
                    }
                }

                // Tell all players to remove guest player object
                NetPkt_RemoveLocalPlayer pkt = NetPkt_RemoveLocalPlayer.CreatePacket(e.Player);
                World.Instance.NetGameManager.SendAll(pkt);
            }
        }

        /// <summary>
        /// A touch is handled as a left mouse click at the same point.
        /// </summary>
        override public bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return MouseDownEvent(screenCoordinates, InputManager.MouseButton.Left);
        }

        /// <summary>
        /// Hit-tests the invite label first, then the options label, and routes a click on either
        /// to the keyboard handler. The key argument is ignored by both handlers. Clicks that miss
        /// both labels fall through to the base.
        /// </summary>
        override public bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left && m_inviteLabel.Visible && m_inviteLabel.Enabled)
            {
                BoundingBox2D textBounds = m_inviteLabel.ResolutionAdjustedScreenBoundingBox;
                if (textBounds.Contains(screenCoordinates))
                {
                    OnInviteKeyDown(this, Keys.Y);
                    return true;
                }
            }

            
            if (button == InputManager.MouseButton.Left && m_optionsLabel.Visible && m_optionsLabel.Enabled)
            {
                BoundingBox2D textBounds = m_optionsLabel.ResolutionAdjustedScreenBoundingBox;
                if (textBounds.Contains(screenCoordinates))
                {
                    OnOptionsKeyDown(this, Keys.Y);
                    return true;
                }
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }
    }
}
