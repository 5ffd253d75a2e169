/*
 * Lets a player pick match filters (game type, army count, round time and map), then search for a
 * network session and join it. Start builds the widgets once and picks a sign-in message.
 * StartAfterTransition adds the widgets to the world, binds input and subscribes to NetGameSearch
 * events, and StopHavingTransitioned undoes each of those steps. JoinGame either writes the
 * filters into session properties and starts a search thread, or, after a failed search, hands the
 * filters to MatchmakingStatusWidget and leaves for NetSelect. A successful search starts an
 * asynchronous join; its callback, and an optional wait for the host, set flags that
 * UpdateAfterTransition reads before changing screens, while m_msgState decides which labels are
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using AngelXNA.Input;
using AngelXNA.Net;

using ManagedSteam;

using TBS.Properties;


namespace TBS
{
	/// <summary>
	/// Widgets and input bindings exist only between StartAfterTransition and
	/// StopHavingTransitioned, and the input handlers also check m_bTransitionFinished, so presses
	/// made during the transition are ignored.
	/// </summary>
	public class ScreenNetJoinGame : ScreenWaitForTransition
	{
		protected static readonly float SEARCH_TIME = 1.0f;

        // The Labels for the basic game types
        protected UILabel m_msgLabel;
        /// <summary>
        /// Spinner beside the message label; UpdateAfterTransition shows it only while the state is
        /// Searching or Joining.
        /// </summary>
        protected UISpriteWidget m_loadingAnim;
        /// <summary>
        /// Set by EndJoin or CheckHostJoin once a join completes, and read by
        /// UpdateAfterTransition, which clears it and moves to NetArmySelect; the screen change
        /// therefore happens on the next update, not inside the join callback.
        /// </summary>
        private bool m_bJoin = false;
        /// <summary>
        /// Exactly one state is current at a time, and it is only changed through SetMsgState; None
        /// means the filters are usable and the join button is shown.
        /// </summary>
        private enum MessageState
        {
            None,
            SignInToLive,
            SignInAsGold,
            Searching,
            Joining,
            NoGamesFound,
            JoinFailed
        };

        private MessageState m_msgState;
        /// <summary>
        /// Reset to zero on every state change; it accumulates seconds only in JoinFailed and
        /// NoGamesFound, and after 6 seconds the state falls back to None.
        /// </summary>
        private float m_msgTimer;
        /// <summary>
        /// The join and sign-in buttons share the same position and the A button;
        /// UpdateAfterTransition makes sign-in visible only when join is hidden, so at most one of
        /// the two shows.
        /// </summary>
        private TBSFEMenuButton m_joinLabel;
        private TBSFEMenuButton m_signInLabel;
        private TBSFEMenuButton m_cancelLabel;

        /// <summary>
        /// These four selectors are added to m_options in this order, so index 0 is game type, 1 is
        /// army count, 2 is time limit and 3 is map; the Enable and Disable calls depend on these
        /// indices.
        /// </summary>
        OptionSelectorGameType      m_gameType;
        UIOptionSelectorBox         m_maxArmies;
        OptionSelectorRoundTime     m_timeLimit;
        OptionSelectorMapList       m_mapList;

        /// <summary>
        /// Set by OnSearchFailure. While it is true, the join button reads "keep searching" and
        /// JoinGame starts background matchmaking instead of a new search; any filter change clears
        /// it through ResetSearchFailed.
        /// </summary>
        bool m_bSearchFailed = false;
        /// <summary>
        /// Set by JoinGame when background matchmaking starts; the next UpdateAfterTransition
        /// clears it and moves to NetSelect.
        /// </summary>
        bool m_bBkgdSearch = false;

        /// <summary>
        /// Reused for every search. Slots 0 to 3 hold game type, army count, time limit in seconds
        /// and map-name hash, and a null slot means "any" and adds no filter.
        /// </summary>
        NetworkSessionProperties m_netProps = new NetworkSessionProperties();

        // The constructor
		public ScreenNetJoinGame()
		{
		}

		/// <summary>
		/// Runs on every entry to the screen. It resets the per-visit flags each time but builds
		/// the widgets and hooks their events only on the first entry.
		/// </summary>
		public override void Start()
		{
            base.Start();

            // Background matchmaking started by a previous failed search is stopped on entry;
            // JoinGame can start it again.
            MatchmakingStatusWidget.Instance.Stop();

            m_bJoin = false;
            m_bSearchFailed = false;
            m_bBkgdSearch = false;

            // m_options is null only before the first Start, so widgets are created once and the
            // OnSelected handlers are never added twice.
            if (m_options == null)
            {
                // Game type
                m_gameType = new OptionSelectorGameType(true);

                // Time limit
                m_timeLimit = new OptionSelectorRoundTime(true);

                // Map
                m_mapList = new OptionSelectorMapList(true, true);

                // Any filter change clears the failed-search state; a game-type change may also
                // lock or unlock the army-count row.
                m_gameType.OnSelected += OnGameTypeSelect;
                m_timeLimit.OnSelected += OnResetSearchFailedSelect;
                m_mapList.OnSelected += OnResetSearchFailedSelect;

                //
                // The "Searching for games" label
                //
                m_msgLabel = new UILabel();
                m_msgLabel.HorizontalAlignment = TextActor.Alignment.Center;
                m_msgLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                m_msgLabel.ScreenPosition = new Vector2(640, 430);
                m_msgLabel.FontName = "ShowcardGothicUIBigger";
                m_msgLabel.AddText(TBS.Properties.AllResources.FE_NET_MSG_SEARCHING);
                m_msgLabel.LineSpacing = -5;

                m_loadingAnim = new UISpriteWidget();
                m_loadingAnim.LoadASEFile("Anims/UI/loading.ase", true);
                // Places the spinner 60 pixels past the right edge of the centred label and 10
                // pixels above its centre; with a label width of 300 it lands at X = 640 + 150 +
                // 60 = 850, Y = 420.
                m_loadingAnim.ScreenPosition = new Vector2(m_msgLabel.ScreenPosition.X + m_msgLabel.ScreenSize.X / 2.0f + 60.0f,
                                                           m_msgLabel.ScreenPosition.Y - 10.0f);

                // Max Armies
                m_maxArmies = new UIOptionSelectorBox();
                m_maxArmies.FontName = "ShowcardGothicUIBigger";
                m_maxArmies.Text = TBS.Properties.AllResources.FE_MATCH_NUMARMIES;
                m_maxArmies.SoundCue_Select = "2D_MenuHighlight";
                m_maxArmies.ScreenPosition = new Vector2(150, 100);
                m_maxArmies.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
                m_maxArmies.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
                // Option 0 means any count, and options 1 to 3 map to counts through
                // SelectedOption + 1; for example, option 2 gives 3 armies.
                m_maxArmies.AddOptionText(TBS.Properties.AllResources.FE_NUMARMIES_ANY);
                m_maxArmies.AddOptionText(TBS.Properties.AllResources.FE_NUMARMIES_2);
                m_maxArmies.AddOptionText(TBS.Properties.AllResources.FE_NUMARMIES_3);
                m_maxArmies.AddOptionText(TBS.Properties.AllResources.FE_NUMARMIES_4);
                m_maxArmies.OnSelected += ValidateNumArmies;

                // Selector arrow si...similar to the first option selector box, leftright arrow, shouldn't need to make it a member
                m_maxArmies.SetArrowSprite("UI\\selector_arrow_left", 15);

                m_joinLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
                m_joinLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_joinLabel.Text = TBS.Properties.AllResources.FE_NET_JOIN_JOINGAME; // "Join Game";
                m_joinLabel.ScreenPosition = new Vector2(1120, 515);
                m_joinLabel.Visible = false;

                m_signInLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
                m_signInLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_signInLabel.Text = TBS.Properties.AllResources.FE_NET_SIGNIN;
                m_signInLabel.ScreenPosition = new Vector2(1120, 515);
                m_signInLabel.Visible = true;

                m_cancelLabel = new TBSFEMenuButton(InputManager.GamePadButton.B);
                m_cancelLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_cancelLabel.Text = TBS.Properties.AllResources.FE_MATCH_CANCEL; // "Cancel";
                m_cancelLabel.ScreenPosition = new Vector2(1120, 575);

                // Build the List Box
                m_options = new LetterBoxedListBox();
                m_options.ItemScreenOffset = 55;
                // The insertion order sets the row indices used by Disable(1) and Disable(3).
                m_options.AddItem(m_gameType);
                m_options.AddItem(m_maxArmies);
                m_options.AddItem(m_timeLimit);
                m_options.AddItem(m_mapList);

                m_options.SoundCue_Select = "2D_MenuHighlight";
            }
            // The Live check comes first, so a player with no activated gamer gets the Live
            // message rather than the Gold one.
            if (RequireSignInLive())
            {
                SetMsgState(MessageState.SignInToLive);
            }
            else if (RequireSignInGold())
            {
                SetMsgState(MessageState.SignInAsGold);
            }
            else
            {
                SetMsgState(MessageState.None);
            }

            // Initial visibility for the frames before the transition ends; afterwards
            // UpdateAfterTransition recomputes all of these every frame.
            m_joinLabel.Visible = (m_msgState == MessageState.None);
            m_signInLabel.Visible = !m_joinLabel.Visible;
            m_msgLabel.Visible = (m_msgState != MessageState.None);

            // Make sure we aren't connected to any game hosted by the user
            World.Instance.NetGameManager.Disconnect();

            // Restores the normal join text in case a previous visit left the "keep searching"
            // text in place.
            m_joinLabel.Text = TBS.Properties.AllResources.FE_NET_JOIN_JOINGAME; // "Join Game";
        }

        /// <summary>
        /// Acts only when a failed search is pending; it clears the flag and restores the join
        /// text, so the next join starts a fresh search. Every option-selection handler calls it.
        /// </summary>
        private void ResetSearchFailed()
        {
            if (m_bSearchFailed)
            {
                m_bSearchFailed = false;
                m_joinLabel.Text = TBS.Properties.AllResources.FE_NET_JOIN_JOINGAME; // "Join Game";
            }
        }

        protected override void StartAfterTransition()
        {
            // Letterbox targets match the positions set in Start.
            m_options.LetterBox(SettingsListBox.SCREENPOS.X, SettingsListBox.SCREENPOS.Y + 10.0f);
            m_joinLabel.LetterBox(1120, 515);
            m_signInLabel.LetterBox(1120, 515);
            m_cancelLabel.LetterBox(1120, 575);

            // A, Space and Enter go to sign-in or join, depending on which button is visible;
            // Back, B, the B key and Escape go to Back. Each binding is registered with this
            // screen as owner, and StopHavingTransitioned removes the same set.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnJoinGameButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnJoinGameKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnJoinGameKeyDown, this);

            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.B, OnCancelKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            m_loadingAnim.ScreenSize = new Vector2(24, 24);

            World.Instance.Add(m_loadingAnim, "UI");
            World.Instance.Add(m_options, "UI");
            World.Instance.Add(m_joinLabel, "UI");
            World.Instance.Add(m_signInLabel, "UI");
            World.Instance.Add(m_cancelLabel, "UI");
            World.Instance.Add(m_msgLabel, "UI");

            // Hidden until the first update derives their visibility from m_msgState.
            m_msgLabel.Visible = false;
            m_loadingAnim.Visible = false;
            m_loadingAnim.PlayAnim(0, true);

			// Paired with the unsubscriptions in StopHavingTransitioned; without them each later
			// visit would add the handlers again, and a single search result would run them more
			// than once.
			NetGameSearch.Instance.OnSuccess += OnSearchSuccess;
			NetGameSearch.Instance.OnFailure += OnSearchFailure;

            // Same rule as ValidateNumArmies, applied to the army selection kept from a previous
            // visit. The map row is usable only when a specific army count is chosen; in trial
            // mode the map is forced to option 1 and locked. With "any" armies, the map returns to
            // option 0 and is locked.
            if (m_maxArmies.SelectedOption > 0)
            {
                m_mapList.SetNumArmies(m_maxArmies.SelectedOption + 1);
                if (World.Instance.GameManager.IsGamerServiceInitialized
                    && Platform.Instance.IsTrialMode)
                {
                    m_mapList.SelectedOption = 1;
                    m_options.Disable(3);
                }
                else
                {
                    m_options.Enable(3);
                }
            }
            else
            {
                m_mapList.SelectedOption = 0;
                m_options.Disable(3);
            }

            m_options.HasFocus = true;
		}

        /// <summary>
        /// Setting the state to None first also makes the map image visible again through
        /// SetMsgState. After that, widgets are removed, every input binding added in
        /// StartAfterTransition is released, and the search thread is stopped before its events are
        /// unhooked.
        /// </summary>
        protected override void StopHavingTransitioned()
        {
            SetMsgState(MessageState.None);
            m_options.HasFocus = false;
            m_loadingAnim.StopAnim();

            World.Instance.Remove(m_msgLabel);
            World.Instance.Remove(m_loadingAnim);
            World.Instance.Remove(m_joinLabel);
            World.Instance.Remove(m_signInLabel);
            World.Instance.Remove(m_cancelLabel);
            World.Instance.Remove(m_options);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnJoinGameButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnJoinGameKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnJoinGameKeyDown, this);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.B, OnCancelKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            NetGameSearch.Instance.StopThread();
            NetGameSearch.Instance.OnSuccess -= OnSearchSuccess;
            NetGameSearch.Instance.OnFailure -= OnSearchFailure;
        }

        /// <summary>
        /// Returns true when no gamer is activated, so any controller is accepted then; otherwise
        /// only the activated gamer's controller index passes.
        /// </summary>
        private bool IsMainController(int controllerIndex)
        {
            SignedInGamer curGamer = World.Instance.GameManager.GetActivatedGamer();
            if (curGamer != null && curGamer.PlayerIndex != (PlayerIndex)controllerIndex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores presses made before the transition finishes or from other controllers. Whichever
        /// of the sign-in or join buttons is visible decides the action.
        /// </summary>
        public void OnJoinGameButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!m_bTransitionFinished)
            {
                return;
            }

            if (!IsMainController(controllerIndex))
            {
                return;
            }

            if (m_signInLabel.Visible)
            {
                SignIn();
            }
            else if (m_joinLabel.Visible)
            {
                JoinGame();
            }
        }

        /// <summary>
        /// Keyboard path with no controller check; the mouse and touch handlers also route through
        /// here, passing Space.
        /// </summary>
        private void OnJoinGameKeyDown(object o, Keys k)
        {
            if (!m_bTransitionFinished)
            {
                return;
            }

            if (m_signInLabel.Visible)
            {
                SignIn();
            }
            else if (m_joinLabel.Visible)
            {
                JoinGame();
            }
        }

        /// <summary>
        /// Has three outcomes. It is ignored while Joining, so an async join cannot be abandoned
        /// midway. While Searching, it stops the search thread and stays on this screen with the
        /// filters focused again. In any other state it leaves for NetSelect.
        /// </summary>
        public override void Back()
        {
            if (m_msgState == MessageState.Joining)
            {
                return;
            }

            if (m_msgState == MessageState.Searching)
            {
                PlaySound_Cancel();

                NetGameSearch.Instance.StopThread();
                SetMsgState(MessageState.None);
                m_options.HasFocus = true;
                return;
            }

            World.Instance.GameManager.MoveTo("NetSelect");
            base.Back();
        }

        /// <summary>
        /// Only the activated gamer's controller can cancel, matching the join handler.
        /// </summary>
        private void OnCancelButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!IsMainController(controllerIndex))
            {
                return;
            }

            Back();
        }
        
        private void OnCancelKeyDown(object o, Keys k)
        {
            Back();
        }

        /// <summary>
        /// Parses the packet with TBSNetPacket; a recognised packet is dispatched and reported as
        /// handled, while an unreadable one returns false.
        /// </summary>
        public override bool HandleNetData(NetworkGamer receiver, PacketReader reader, NetworkGamer sender)
        {
            TBSNetPacket packet = TBSNetPacket.ReadNet(reader);
            if (packet != null)
            {
                packet.Dispatch();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pending screen changes are handled first, in a set order: a completed join goes to
        /// NetArmySelect, then a started background search goes to NetSelect. Each flag is cleared
        /// before MoveTo so the move happens only once. Otherwise label visibility is rebuilt from
        /// m_msgState.
        /// </summary>
        protected override void UpdateAfterTransition(GameTime aTime)
        {
            TBSScreenMenu.UpdateTitleMusic();

            if (m_bJoin)
            {
                m_bJoin = false;
                ScreenNetArmySelect.IsReturningToLobby = false;
                World.Instance.GameManager.MoveTo("NetArmySelect");
                return;
            }

            if (m_bBkgdSearch)
            {
                m_bBkgdSearch = false;
                World.Instance.GameManager.MoveTo("NetSelect");
                return;
            }

            // Searching and Joining keep the message up indefinitely; NoGamesFound and JoinFailed
            // keep it for 6 seconds of game time, about 360 frames at 60 fps, and then revert to
            // None.
            bool bMessageLabelShouldBeVisible = (m_msgState == MessageState.Searching || m_msgState == MessageState.Joining);

            if (m_msgState == MessageState.JoinFailed || m_msgState == MessageState.NoGamesFound)
            {
                m_msgTimer += (float)aTime.ElapsedGameTime.TotalSeconds;

                if (m_msgTimer < 6.0f)
                {
                    bMessageLabelShouldBeVisible = true;
                }
                else
                {
                    SetMsgState(MessageState.None);
                }
            }

            // When no transient message is showing, the sign-in requirements are checked again
            // every frame, so signing in or out elsewhere switches between the join button and a
            // sign-in prompt without leaving the screen.
            if (!bMessageLabelShouldBeVisible)
            {
                MessageState newState = MessageState.None;
                if (RequireSignInLive())
                {
                    newState = MessageState.SignInToLive;
                }
                else if (RequireSignInGold())
                {
                    newState = MessageState.SignInAsGold;
                }

                if (newState != m_msgState)
                {
                    SetMsgState(newState);
                }
            }

            // Join is shown in None and NoGamesFound and behind any transient message, but it is
            // enabled only in None, NoGamesFound and JoinFailed, so during Searching and Joining
            // it is visible yet disabled. Sign-in therefore appears only in the SignInToLive and
            // SignInAsGold states.
            m_joinLabel.Visible = (m_msgState == MessageState.None || m_msgState == MessageState.NoGamesFound || bMessageLabelShouldBeVisible);
            m_joinLabel.Enabled = (m_msgState == MessageState.None || m_msgState == MessageState.NoGamesFound || m_msgState == MessageState.JoinFailed);

            m_signInLabel.Visible = (!m_joinLabel.Visible && (!bMessageLabelShouldBeVisible));
            m_msgLabel.Visible = (m_msgState != MessageState.None);

            m_loadingAnim.Visible = (m_msgState == MessageState.Searching || m_msgState == MessageState.Joining);
        }

		/// <summary>
		/// Drops Searching to None, then starts an async join only if this screen is still current;
		/// otherwise the state stays None. If BeginJoin throws, the state becomes JoinFailed and
		/// the filters get focus back.
		/// </summary>
		private void OnSearchSuccess(object sender, NetGameSearch.SearchSuccessEventArgs e)
		{
            if (m_msgState == MessageState.Searching)
            {
                SetMsgState(MessageState.None);
            }

            try
            {
                if (World.Instance.GameManager.GetCurrentScreen() is ScreenNetJoinGame)
                {
                    SetMsgState(MessageState.Joining);
                    NetworkSession.BeginJoin(e.AvailableSession, EndJoin, null);
                }
            }
            catch
            {
                SetMsgState(MessageState.JoinFailed);
                m_options.HasFocus = true;
            }
        }

        /// <summary>
        /// Completion callback for BeginJoin. It stores the session and hooks its events. When
        /// session property 6 is present and equals 1, moving on waits for CheckHostJoin; otherwise
        /// m_bJoin is set at once. Any exception stops the search thread and shows JoinFailed.
        /// </summary>
        private void EndJoin(IAsyncResult asyncResult)
        {
            // Join the game
            try
            {
                World.Instance.NetGameManager.NetworkSession = NetworkSession.EndJoin(asyncResult);
                World.Instance.NetGameManager.HookUpNetworkSessionEvents(World.Instance.NetGameManager.NetworkSession);

                if (World.Instance.NetGameManager.NetworkSession.SessionProperties[6] != null)
                {
                    if (World.Instance.NetGameManager.NetworkSession.SessionProperties[6].Value == 1)
                    {
                        World.Instance.NetGameManager.NetworkSession.GamerJoined += CheckHostJoin;
                    }
                    else
                    {
                        m_bJoin = true;
                    }
                }
                else
                {
                    m_bJoin = true;
                }

                // Hands the session's local gamers to TBSPlayerList whether or not the host wait
                // was set up.
                TBSPlayerList.Instance.SetNetGamersJoined(World.Instance.NetGameManager.NetworkSession.LocalGamers);
            }
            catch
            {
                NetGameSearch.Instance.StopThread();
                SetMsgState(MessageState.JoinFailed);
            }
        }

        /// <summary>
        /// Runs for every gamer that joins. Null arguments or a missing session disconnect and fail
        /// the join, and gamers other than the host are ignored. Once the host appears, it sends
        /// the local filters to the host, unhooks itself so later joins do not resend them, and
        /// sets m_bJoin.
        /// </summary>
        private void CheckHostJoin(object o, GamerJoinedEventArgs e)
        {
            if (e == null || e.Gamer == null || World.Instance.NetGameManager.NetworkSession == null)
            {
                World.Instance.NetGameManager.Disconnect();
                SetMsgState(MessageState.JoinFailed);
                return;
            }

            if (World.Instance.NetGameManager.NetworkSession.Host != e.Gamer)
            {
                return;
            }

            try
            {
                // -1 means "any" for each field. Game type is SelectedOption - 1 because option 0
                // is "any"; army count is SelectedOption + 1, so option 3 gives 4; the time limit
                // is in seconds; and the map is the hash of its name.
                int gameTypeOption = -1;
                int numArmiesOption = -1;
                int timeLimitOption = -1;
                int MapOption = -1;

                // Talk to the others making choices - they don't make any choices with the current setup just check for them
                if (m_gameType.SelectedOption > 0)
                {
                    gameTypeOption = m_gameType.SelectedOption - 1;
                }
                if (m_maxArmies.SelectedOption > 0)
                {
                    numArmiesOption = m_maxArmies.SelectedOption + 1;
                }
                if (m_timeLimit.GetTimeLimit() != ScreenPlayLevel.RoundTime.Any)
                {
                    timeLimitOption = RoundTimer.GetTimeLimitSeconds(m_timeLimit.GetTimeLimit());
                }
                if (!m_mapList.IsRandomMap)
                {
                    MapOption = m_mapList.GetMapName().GetHashCode();
                }

                // The final -1 is passed unchanged to the packet factory.
                World.Instance.NetGameManager.Send(World.Instance.NetGameManager.NetworkSession.Host,
                      NetPkt_JoinGameBkgdMatchSetup.CreatePacket(gameTypeOption, numArmiesOption, timeLimitOption, MapOption, -1));

                TBSPlayerList.Instance.SetNetGamersJoined(World.Instance.NetGameManager.NetworkSession.LocalGamers);

                World.Instance.NetGameManager.NetworkSession.GamerJoined -= CheckHostJoin;
                m_bJoin = true;
            }
            catch
            {
                // A failure after the host joined also drops the session, so the player is not
                // left in a half-set-up game.
                NetGameSearch.Instance.StopThread();
                World.Instance.NetGameManager.Disconnect();
                SetMsgState(MessageState.JoinFailed);
            }
        }

        /// <summary>
        /// PlayerMatch and Ranked need an activated gamer who is signed in to Live; SystemLink
        /// needs only an activated gamer. Every other session type returns false.
        /// </summary>
        public static bool RequireSignInLive()
        {
            if (ScreenPlayLevel.SessionType == NetworkSessionType.PlayerMatch ||
                ScreenPlayLevel.SessionType == NetworkSessionType.Ranked)
            {
                if (World.Instance.GameManager.GetActivatedGamer() == null ||
                    !World.Instance.GameManager.GetActivatedGamer().IsSignedInToLive)
                {
                    return true;
                }
            }
            else if (ScreenPlayLevel.SessionType == NetworkSessionType.SystemLink)
            {
                if (World.Instance.GameManager.GetActivatedGamer() == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only for PlayerMatch and Ranked: true for a guest, or for a Live-signed-in gamer without
        /// the AllowOnlineSessions privilege. A missing gamer, or one not signed in to Live,
        /// returns false here; the callers in this file check RequireSignInLive first.
        /// </summary>
        public static bool RequireSignInGold()
        {
            if (ScreenPlayLevel.SessionType == NetworkSessionType.PlayerMatch ||
                ScreenPlayLevel.SessionType == NetworkSessionType.Ranked)
            {
                if (World.Instance.GameManager.GetActivatedGamer() != null)
                {
                    if (World.Instance.GameManager.GetActivatedGamer().IsGuest)
                    {
                        return true;
                    }
                    else if (World.Instance.GameManager.GetActivatedGamer().IsSignedInToLive)
                    {
                        if (!World.Instance.GameManager.GetActivatedGamer().Privileges.AllowOnlineSessions)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Copies session properties 0 and 1 into ScreenPlayLevel as game type and army count,
        /// matching the slots JoinGame writes. A slot that is null or negative leaves the current
        /// setting as it is.
        /// </summary>
        public static void SetupJoinedGameProps()
        {
            if (World.Instance.NetGameManager.NetworkSession == null)
            {
                return;
            }

            if (World.Instance.NetGameManager.NetworkSession.SessionProperties[0] != null &&
                World.Instance.NetGameManager.NetworkSession.SessionProperties[0].Value >= 0)
            {
                ScreenPlayLevel.Game = (ScreenPlayLevel.GameType)World.Instance.NetGameManager.NetworkSession.SessionProperties[0].Value;
            }

            if (World.Instance.NetGameManager.NetworkSession.SessionProperties[1] != null &&
                World.Instance.NetGameManager.NetworkSession.SessionProperties[1].Value >= 0)
            {
                ScreenPlayLevel.NumArmies = World.Instance.NetGameManager.NetworkSession.SessionProperties[1].Value;
            }
        }

		/// <summary>
		/// The message changes only if the state is still Searching, so a search already cancelled
		/// through Back stays at None. The failed flag and the "keep searching" text are set in
		/// every case, so the next join press starts background matchmaking.
		/// </summary>
		private void OnSearchFailure(object sender, NetGameSearch.SearchFailedEventArgs e)
		{
            if (m_msgState == MessageState.Searching)
            {
                if (e.SignInError)
                {
                    SetMsgState(MessageState.JoinFailed);
                }
                else
                {
                    SetMsgState(MessageState.NoGamesFound);
                }
            }

            m_bSearchFailed = true;
            m_joinLabel.Text = TBS.Properties.AllResources.FE_NET_KEEPSEARCHING;


            // Clears ContinueSearch on the event args and gives the filters focus again.
            e.ContinueSearch = false;
            m_options.HasFocus = true;
        }

        /// <summary>
        /// Adds an equality filter keyed by the slot number as text; for example, slot 1 holding 3
        /// becomes key "1" equal to "3". Null slots add nothing, which matches any value.
        /// </summary>
        private static void AddStringFilterNetProp(NetworkSessionProperties props, int idx)
        {
            if (props[idx] != null)
            {
                Steam.Instance.Matchmaking.AddRequestLobbyListStringFilter(idx.ToString(), props[idx].Value.ToString(), ManagedSteam.SteamTypes.LobbyComparison.Equal);
            }
        }

        /// <summary>
        /// Adds a near-value filter on the player's own stat only when GetStat succeeds; otherwise
        /// no filter is added for that key.
        /// </summary>
        private static void AddNearFilter(string key)
        {
            int iStat = 0;
            if (Steam.Instance.Stats.GetStat(key, out iStat))
            {
                Steam.Instance.Matchmaking.AddRequestLobbyListNearValueFilter(key, iStat);
            }
        }

        /// <summary>
        /// Adds lobby list filters to the pending Steam lobby request and does nothing when Steam
        /// is not available. Lobbies are ordered near the player's SP_skill and MP_wins stats and
        /// must match the session type. DEVMATCHONLY must equal "1" when a debugger is attached and
        /// "0" otherwise. Finally, slots 0 to 3 of props are added as equality filters.
        /// </summary>
        static public void SteamFilterSession(NetworkSessionType sessionType, NetworkSessionProperties props)
        {
            if (Steam.Instance == null)
            {
                return;
            }

            AddNearFilter("SP_skill");
            AddNearFilter("MP_wins");

            Steam.Instance.Matchmaking.AddRequestLobbyListStringFilter("SessionType", sessionType.ToString(), ManagedSteam.SteamTypes.LobbyComparison.Equal);
            Steam.Instance.Matchmaking.AddRequestLobbyListStringFilter("DEVMATCHONLY", System.Diagnostics.Debugger.IsAttached ? "1" : "0", ManagedSteam.SteamTypes.LobbyComparison.Equal);

            if (props != null)
            {
                AddStringFilterNetProp(props, 0);
                AddStringFilterNetProp(props, 1);
                AddStringFilterNetProp(props, 2);
                AddStringFilterNetProp(props, 3);
            }
        }

		/// <summary>
		/// Passed to the search thread as its AvailNetSessionFilter delegate.
		/// </summary>
		static public bool FilterSession(AvailableNetworkSession session)
		{
			// always good for now
			return true;
		}

        /// <summary>
        /// Returns early when the state is unchanged, so calling it every frame neither resets the
        /// timer nor rebuilds the label. The map image shows only in None, and None clears the
        /// label without adding text.
        /// </summary>
        private void SetMsgState(MessageState msgState)
        {
            if (m_msgState == msgState)
            {
                return;
            }

            m_msgState = msgState;
            m_msgTimer = 0.0f;

            m_msgLabel.Clear();
            m_mapList.MapImage.Visible = (m_msgState == MessageState.None);

            switch (m_msgState)
            {
                case MessageState.Joining:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_NET_MSG_JOINING);
                    break;
                case MessageState.Searching:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_NET_MSG_SEARCHING);
                    break;
                case MessageState.NoGamesFound:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_NET_MSG_NOGAMES);
                    break;
                case MessageState.SignInToLive:
                    m_msgLabel.AddText(TBS.Properties.AllResources.DLG_XBL_CONNECTFAIL);
                    break;
                case MessageState.SignInAsGold:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_NET_MSG_SIGNINGOLD);
                    break;
                case MessageState.JoinFailed:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_NET_JOINFAILED);
                    break;
                case MessageState.None:
                default:
                    break;
            }
        }

        /// <summary>
        /// Plays the select sound and opens the platform sign-in prompt. Any exception is caught,
        /// leaving the screen state unchanged; the next update picks up any sign-in change.
        /// </summary>
        private void SignIn()
        {
            try
            {
                World.Instance.SoundManager.PlayInGameSound("2D_MenuSelect", this);
                Platform.Instance.ShowSignIn(4, true);
            }
            catch
            {
            }
        }

		/// <summary>
		/// Ignored while a search is running. After a failed search it starts background
		/// matchmaking with the current filters and sets m_bBkgdSearch; otherwise it fills
		/// m_netProps, resets the connection and starts a fresh search thread.
		/// </summary>
		private void JoinGame()
		{
            if (m_msgState == MessageState.Searching)
            {
                return;
            }

            World.Instance.SoundManager.PlayInGameSound("2D_MenuSelect", this);

            m_bJoin = false;

            if (m_bSearchFailed)
            {
                // Null means "any" for each filter, using the same encoding as m_netProps.
                int? gameType = null;
                int? numArmiesIndex = null;
                int? timeLimitIndex = null;
                int? mapIndex = null;

                // Are we looking for TwoVTwo?
                if (m_gameType.GetGameType() != ScreenPlayLevel.GameType.Any)
                {
                    gameType = (int)m_gameType.GetGameType();
                }

                // how many armies are we asking for?
                if (m_maxArmies.SelectedOption > 0)
                {
                    numArmiesIndex = m_maxArmies.SelectedOption + 1;
                }

                // how much time are we asking for?
                if (m_timeLimit.GetTimeLimit() != ScreenPlayLevel.RoundTime.Any)
                {
                    timeLimitIndex = RoundTimer.GetTimeLimitSeconds(m_timeLimit.GetTimeLimit());
                }

                if (m_mapList.SelectedOption != 0)
                {
                    mapIndex = m_mapList.GetMapName().GetHashCode();
                }

                MatchmakingStatusWidget.Instance.Start(gameType, numArmiesIndex, timeLimitIndex, mapIndex);
                m_bBkgdSearch = true;
                return;
            }

            // Create some default search properties
            NetworkSessionType sessionType = ScreenPlayLevel.SessionType;

            if (m_gameType.GetGameType() != ScreenPlayLevel.GameType.Any)
            {
                m_netProps[0] = (int)m_gameType.GetGameType();
            }
            else
            {
                m_netProps[0] = null;
            }

            if (m_maxArmies.SelectedOption > 0)
            {
                // Army count is stored as a real count: option 1 gives 2 and option 3 gives 4.
                m_netProps[1] = m_maxArmies.SelectedOption + 1;
            }
            else
            {
                m_netProps[1] = null;
            }

            if (m_timeLimit.GetTimeLimit() != ScreenPlayLevel.RoundTime.Any)
            {
                m_netProps[2] = RoundTimer.GetTimeLimitSeconds(m_timeLimit.GetTimeLimit());
            }
            else
            {
                m_netProps[2] = null;
            }

            if (m_mapList.SelectedOption != 0)
            {
                m_netProps[3] = m_mapList.GetMapName().GetHashCode();
            }
            else
            {
                m_netProps[3] = null;
            }

            // The Searching state is set before the thread starts, so the message and spinner are
            // up when results arrive. Focus is taken off the filters so they cannot change during
            // the search.
            SetMsgState(MessageState.Searching);
            m_options.HasFocus = false;

            // Any earlier search thread is stopped and any joined session dropped before the new
            // search begins.
            NetGameSearch.Instance.StopThread();
            if (World.Instance.NetGameManager.NetworkSession != null)
            {
                World.Instance.NetGameManager.Disconnect();
            }
            try
			{
                SteamFilterSession(sessionType, m_netProps);

                // The search runs with a single-entry list holding the activated gamer.
                IList<SignedInGamer> gamers = null;

                if (gamers == null || gamers.Count <= 0)
                {
                    gamers = new List<SignedInGamer>(1);
                    gamers.Add(World.Instance.GameManager.GetActivatedGamer());
                }

                NetGameSearch.Instance.StartThread(sessionType, gamers, m_netProps, new NetGameSearch.AvailNetSessionFilter(FilterSession)); 
			}
			catch
			{
                // Any exception while setting up filters or starting the thread shows JoinFailed.
                SetMsgState(MessageState.JoinFailed);
			}
		}

        /// <summary>
        /// TeamDeathMatch forces army option 3 (four armies) and locks row 1; any other game type
        /// unlocks it.
        /// </summary>
        public void OnGameTypeSelect(object sender, UICancelEventArgs e)
        {
            ResetSearchFailed();

            OptionSelectorGameType slotOption = sender as OptionSelectorGameType;
            if (slotOption == null)
            {
                return;
            }

            if (slotOption.GetGameType() == ScreenPlayLevel.GameType.TeamDeathMatch)
            {
                m_maxArmies.SelectedOption = 3;
                m_options.Disable(1);
            }
            else
            {
                m_options.Enable(1);
            }
        }

        /// <summary>
        /// Keeps the map list in step with the army count: a specific count limits the maps to that
        /// count and unlocks row 3 (forced to map option 1 and locked in trial mode), while "any"
        /// resets the map to option 0 and locks the row.
        /// </summary>
        private void ValidateNumArmies(object sender, UICancelEventArgs e)
        {
            ResetSearchFailed();

            if (m_maxArmies.SelectedOption > 0)
            {
                m_mapList.SetNumArmies(m_maxArmies.SelectedOption + 1);
                if (World.Instance.GameManager.IsGamerServiceInitialized
                    && Platform.Instance.IsTrialMode)
                {
                    m_mapList.SelectedOption = 1;
                    m_options.Disable(3);
                }
                else
                {
                    m_options.Enable(3);
                }
            }
            else
            {
                m_mapList.SelectedOption = 0;
                m_options.Disable(3);
            }
        }

        public void OnResetSearchFailedSelect(object sender, UICancelEventArgs e)
        {
            ResetSearchFailed();
        }

        /// <summary>
        /// A left click on the join button (when enabled), the sign-in button (when visible) or the
        /// cancel button goes through the keyboard handlers, so no controller check applies. Since
        /// join and sign-in share a rectangle, the visible button decides the action; clicks
        /// elsewhere go to the base screen.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left)
            {
                if (m_joinLabel.Enabled)
                {
                    BoundingBox2D bb = m_joinLabel.ResolutionAdjustedScreenBoundingBox;
                    if (bb.Contains(screenCoordinates))
                    {
                        OnJoinGameKeyDown(this, Keys.Space);
                        return true;
                    }
                }

                if (m_signInLabel.Visible)
                {
                    BoundingBox2D bb = m_signInLabel.ResolutionAdjustedScreenBoundingBox;
                    if (bb.Contains(screenCoordinates))
                    {
                        OnJoinGameKeyDown(this, Keys.Space);
                        return true;
                    }
                }

                if (m_cancelLabel.Visible)
                {
                    BoundingBox2D cancelBB = m_cancelLabel.ResolutionAdjustedScreenBoundingBox;
                    if (cancelBB.Contains(screenCoordinates))
                    {
                        OnCancelKeyDown(this, Keys.Escape);
                        return true;
                    }
                }
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Uses the same hit tests as MouseDownEvent for a touch with any id; a touch that hits
        /// none of the buttons returns false instead of going to the base class.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (m_joinLabel.Enabled)
            {
                BoundingBox2D bb = m_joinLabel.ResolutionAdjustedScreenBoundingBox;
                if (bb.Contains(screenCoordinates))
                {
                    OnJoinGameKeyDown(this, Keys.Space);
                    return true;
                }
            }

            if (m_signInLabel.Visible)
            {
                BoundingBox2D bb = m_signInLabel.ResolutionAdjustedScreenBoundingBox;
                if (bb.Contains(screenCoordinates))
                {
                    OnJoinGameKeyDown(this, Keys.Space);
                    return true;
                }
            }

            if (m_cancelLabel.Visible)
            {
                BoundingBox2D cancelBB = m_cancelLabel.ResolutionAdjustedScreenBoundingBox;
                if (cancelBB.Contains(screenCoordinates))
                {
                    OnCancelKeyDown(this, Keys.Escape);
                    return true;
                }
            }

            return false;
        }
    }
}
