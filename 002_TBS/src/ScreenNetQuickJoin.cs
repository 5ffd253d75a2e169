/*
 * Runs a quick-join screen: it shows either a sign-in prompt or a join prompt and, on join, starts
 * a threaded game search whose success and failure events drive a small message state machine. A
 * successful search begins an asynchronous join. EndJoin, and sometimes CheckHostJoin, then set
 * m_bJoin, and UpdateAfterTransition reads that flag on the next frame to move to "NetArmySelect".
 * After the first failed search, the next join starts the matchmaking status widget and returns to
 * "NetSelect" through the m_bBkgdSearch flag instead of searching again. Input delegates and
 * search events are hooked in StartAfterTransition and unhooked with the same arguments in
 * StopHavingTransitioned, so the two lists must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA.Util;
using AngelXNA.Net;
using AngelXNA.Actors;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace TBS
{
    /// <summary>
    /// Setup is split in two: Start runs before the screen transition and builds widgets and an
    /// initial state, and StartAfterTransition registers input, search events and the widgets in
    /// the world.
    /// </summary>
    public class ScreenNetQuickJoin : ScreenWaitForTransition
    {
        protected static readonly float SEARCH_TIME = 1.0f;

        /// <summary>
        /// Shows the text for the current MessageState. SetMsgState clears it and refills it on
        /// every state change.
        /// </summary>
        protected UILabel m_msgLabel;
        /// <summary>
        /// Looping spinner, shown only while the state is Searching or Joining.
        /// </summary>
        protected UISpriteWidget m_loadingAnim;

        /// <summary>
        /// True when the previous screen was ScreenNetSelect. It makes StartAfterTransition join at
        /// once when no sign-in is needed, and JoinGame then skips the select sound for that one
        /// call before clearing it.
        /// </summary>
        private bool m_bAuto;
        /// <summary>
        /// Set by EndJoin or CheckHostJoin once a session is joined, and read by
        /// UpdateAfterTransition, which moves to the army select screen and clears it.
        /// </summary>
        private bool m_bJoin;

        /// <summary>
        /// None is idle with the join prompt. Searching and Joining are busy states that suspend
        /// the sign-in checks. NoGamesFound and JoinFailed last six seconds and then fall back to
        /// None. The two SignIn states show the sign-in prompt.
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
        }
        private MessageState m_msgState;
        /// <summary>
        /// Seconds spent in the current state. SetMsgState resets it, and it only advances while
        /// the state is NoGamesFound or JoinFailed.
        /// </summary>
        private float m_msgTimer;

        /// <summary>
        /// The join and sign-in buttons share the spot at 1120,515, so the visibility logic keeps
        /// at most one of them shown after each update.
        /// </summary>
        private TBSFEMenuButton m_joinLabel;
        private TBSFEMenuButton m_signInLabel;
        private TBSFEMenuButton m_cancelLabel;

        // true if search has failed once and we need to enable the background search feature.
        private bool m_bSearchFailed;

        // true if background search should be used next update.
        private bool m_bBkgdSearch;

        /// <summary>
        /// Empty on purpose: every widget is created lazily in Start.
        /// </summary>
        public ScreenNetQuickJoin()
        {
        }

        /// <summary>
        /// Construct all UI elements, load game files, etc; anything to be done before Update and Draw are first called for this screen.
        /// </summary>
        public override void Start()
        {
            // Stopping the widget and clearing both flags means each visit to this screen begins
            // with a normal search, not with background matchmaking.
            base.Start();

            MatchmakingStatusWidget.Instance.Stop();
            m_bSearchFailed = false;
            m_bBkgdSearch = false;

            // Widgets are built only on the first visit and reused on later ones, because
            // StopHavingTransitioned only removes them from the world.
            if (null == m_msgLabel)
            {
                m_msgLabel = new UILabel();
                m_msgLabel.HorizontalAlignment = TextActor.Alignment.Center;
                m_msgLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                m_msgLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
                m_msgLabel.ClientPosition = Vector2.Zero;
                m_msgLabel.FontName = "ShowcardGothicUIBigger";
                m_msgLabel.AddText(Properties.AllResources.FE_NET_MSG_SEARCHING);
                m_msgLabel.LineSpacing = -5;

                m_loadingAnim = new UISpriteWidget();
                m_loadingAnim.LoadASEFile("Anims/UI/loading.ase", true);
                // Placed 60 pixels past half the label's width from its position and 10 pixels
                // higher, beside the centred message.
                m_loadingAnim.ScreenPosition = new Vector2(m_msgLabel.ScreenPosition.X + m_msgLabel.ScreenSize.X / 2.0f + 60, m_msgLabel.ScreenPosition.Y - 10);

                m_joinLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
                m_joinLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_joinLabel.Text = Properties.AllResources.FE_NET_JOIN_JOINGAME;
                m_joinLabel.ScreenPosition = new Vector2(1120, 515);
                m_joinLabel.Visible = false;

                m_signInLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
                m_signInLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_signInLabel.Text = Properties.AllResources.FE_NET_SIGNIN;
                m_signInLabel.ScreenPosition = new Vector2(1120, 515);
                m_signInLabel.Visible = true;

                m_cancelLabel = new TBSFEMenuButton(InputManager.GamePadButton.B);
                m_cancelLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_cancelLabel.Text = Properties.AllResources.FE_MATCH_CANCEL;
                m_cancelLabel.ScreenPosition = new Vector2(1120, 575);
            }

            // Arriving from the network select screen counts as an automatic request to join.
            m_bAuto = World.Instance.GameManager.GetPreviousScreen() is ScreenNetSelect;

            // Sets a preliminary state so the button visibility below is right even before the
            // transition ends.
            if (ScreenNetJoinGame.RequireSignInLive())
            {
                SetMsgState(MessageState.SignInToLive);
            }
            else if (ScreenNetJoinGame.RequireSignInGold())
            {
                SetMsgState(MessageState.SignInAsGold);
            }
            else
            {
                SetMsgState(MessageState.None);
            }
            m_joinLabel.Visible = (m_msgState == MessageState.None);
            m_signInLabel.Visible = !m_joinLabel.Visible;
            m_msgLabel.Visible = !(m_msgState == MessageState.None);

            // shut down stats submission, otherwise if you loop to a campaign loss while online
            // playing the join queue, it'll be submitted to the dashboard
            World.Instance.NetGameManager.Disconnect();

            // Restores the join text, which OnSearchFailure changes to the keep-searching text.
            m_joinLabel.Text = Properties.AllResources.FE_NET_JOIN_JOINGAME;
        }

        protected override void StartAfterTransition()
        {
            // Each button is letterboxed at the same coordinates it was placed at in Start.
            m_joinLabel.LetterBox(1120, 515);
            m_signInLabel.LetterBox(1120, 515);
            m_cancelLabel.LetterBox(1120, 575);

            // Forcing None here clears any sign-in state left by Start, so the check below sets
            // the state again and reloads the label text. SetMsgState ignores a state that is
            // unchanged.
            SetMsgState(MessageState.None);
            m_bJoin = false;

            // A press of A, Space or Enter means join or sign in; Start, B or Escape means back.
            // Each registration has a matching removal in StopHavingTransitioned.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnJoinGameButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnJoinGameKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnJoinGameKeyDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.B, OnCancelKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            m_loadingAnim.ScreenSize = new Vector2(24, 24);

            World.Instance.Add(m_msgLabel, "UI");
            World.Instance.Add(m_loadingAnim, "UI");
            World.Instance.Add(m_joinLabel, "UI");
            World.Instance.Add(m_signInLabel, "UI");
            World.Instance.Add(m_cancelLabel, "UI");

            m_msgLabel.Visible = false;
            m_loadingAnim.Visible = false;
            // The animation loops all the time, and only its Visible flag is toggled by the
            // update.
            m_loadingAnim.PlayAnim(0, true);

            // Search results arrive through these events. They are removed again after the search
            // thread is stopped.
            NetGameSearch.Instance.OnSuccess += OnSearchSuccess;
            NetGameSearch.Instance.OnFailure += OnSearchFailure;

            // No else branch: when no sign-in is needed, the state stays None from the reset
            // above.
            if (ScreenNetJoinGame.RequireSignInLive())
            {
                SetMsgState(MessageState.SignInToLive);
            }
            else if (ScreenNetJoinGame.RequireSignInGold())
            {
                SetMsgState(MessageState.SignInAsGold);
            }
            m_joinLabel.Visible = (m_msgState == MessageState.None);
            m_signInLabel.Visible = !m_joinLabel.Visible;
            m_msgLabel.Visible = !(m_msgState == MessageState.None);
            m_loadingAnim.Visible = m_msgState == MessageState.Searching;

            // An automatic join only happens when no sign-in prompt is shown.
            if (!m_signInLabel.Visible && m_bAuto)
            {
                JoinGame();
            }
        }

        protected override void StopHavingTransitioned()
        {
            m_bAuto = false;

            SetMsgState(MessageState.None);
            // Resetting to None first means the next visit starts with an empty label.
            m_loadingAnim.StopAnim();

            World.Instance.Remove(m_msgLabel);
            World.Instance.Remove(m_loadingAnim);
            World.Instance.Remove(m_joinLabel);
            World.Instance.Remove(m_signInLabel);
            World.Instance.Remove(m_cancelLabel);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnJoinGameButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnJoinGameKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnJoinGameKeyDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.B, OnCancelKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            // The search thread is stopped before the handlers are detached, so no late result is
            // left running against a screen that has already stopped.
            NetGameSearch.Instance.StopThread();
            NetGameSearch.Instance.OnSuccess -= OnSearchSuccess;
            NetGameSearch.Instance.OnFailure -= OnSearchFailure;
        }

        private void OnSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
        }

        public void OnJoinGameButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            // Input is ignored until the screen transition has finished.
            if (!m_bTransitionFinished)
                return;
            // Only the activated gamer's pad may act; IsMainController also allows any pad when no
            // gamer is activated.
            if (!IsMainController(controllerIndex))
                return;
            // The sign-in prompt takes priority; the join button only reacts when sign-in is not
            // being asked for.
            if (m_signInLabel.Visible)
            {
                SignIn();
            }
            else if (m_joinLabel.Visible)
            {
                JoinGame();
            }
        }

        private void OnJoinGameKeyDown(object o, Keys k)
        {
            // Same as the gamepad handler but without the controller check, since keys carry no
            // controller index.
            if (!m_bTransitionFinished)
                return;
            if (m_signInLabel.Visible)
            {
                SignIn();
            }
            else if (m_joinLabel.Visible)
            {
                JoinGame();
            }
        }

        private void OnCancelButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            // Cancel also honours only the main controller, but it needs no finished transition.
            if (!IsMainController(controllerIndex))
                return;
            Back();
        }

        private void OnCancelKeyDown(object o, Keys k)
        {
            Back();
        }

        public override void Back()
        {
            // Back is ignored while the asynchronous join is in flight, so it cannot be abandoned
            // halfway.
            if (m_msgState == MessageState.Joining)
                return;
            // During a search, the first Back only cancels the search and stays on this screen; a
            // second Back leaves it.
            if (m_msgState == MessageState.Searching)
            {
                PlaySound_Cancel();
                NetGameSearch.Instance.StopThread();
                SetMsgState(MessageState.None);
                return;
            }
            // Goes back to "NetSelect" by name before the base Back runs.
            World.Instance.GameManager.MoveTo("NetSelect");
            base.Back();
        }

        public override bool HandleNetData(NetworkGamer receiver, PacketReader reader, NetworkGamer sender)
        {
            // Returns true when the data parses as a TBS packet and is dispatched, and false to
            // let the caller deal with it.
            TBSNetPacket pkt = TBSNetPacket.ReadNet(reader);
            if (null != pkt)
            {
                pkt.Dispatch();
                return true;
            }
            return false;
        }

        protected override void UpdateAfterTransition(GameTime aTime)
        {
            TBSScreenMenu.UpdateTitleMusic();

            // The join is finished here rather than in the async callback, so the screen change
            // happens during the update.
            if (m_bJoin)
            {
                m_bJoin = false;
                // Marks the army select screen as a fresh join, not a return to the lobby.
                ScreenNetArmySelect.IsReturningToLobby = false;
                World.Instance.GameManager.MoveTo("NetArmySelect");
                return;
            }

            // Set by JoinGame after it has started the matchmaking widget; the screen then returns
            // to network select on the next update.
            if (m_bBkgdSearch)
            {
                m_bBkgdSearch = false;
                World.Instance.GameManager.MoveTo("NetSelect");
                return;
            }

            // Timed states block the sign-in checks below and keep the join button visible but
            // disabled.
            bool bTimedState = (m_msgState == MessageState.Searching || m_msgState == MessageState.Joining);

            // time-exiting states
            if (m_msgState == MessageState.NoGamesFound || m_msgState == MessageState.JoinFailed)
            {
                // At 1/60 s per frame the timer reaches 6.0 after 360 frames, and the state then
                // drops to None.
                m_msgTimer += (float)aTime.ElapsedGameTime.TotalSeconds;
                if (m_msgTimer < 6.0f)
                {
                    bTimedState = true;
                }
                else
                {
                    SetMsgState(MessageState.None);
                }
            }

            // Re-checks sign-in every idle frame, so signing in or out through the system UI
            // updates the screen by itself.
            if (!bTimedState)
            {
                MessageState authStatus = MessageState.None;
                if (ScreenNetJoinGame.RequireSignInLive())
                {
                    authStatus = MessageState.SignInToLive;
                }
                else if (ScreenNetJoinGame.RequireSignInGold())
                {
                    authStatus = MessageState.SignInAsGold;
                }
                if (authStatus != m_msgState)
                {
                    // When a sign-in prompt was showing and sign-in now succeeds, joining starts
                    // at once without a second press.
                    if (authStatus == MessageState.None && (m_msgState == MessageState.SignInAsGold || m_msgState == MessageState.SignInToLive))
                    {
                        JoinGame();
                    }
                    else
                    {
                        // For example, signing out while idle moves None to SignInToLive, and
                        // signing in as a non-Gold user moves it to SignInAsGold.
                        SetMsgState(authStatus);
                    }
                }
            }

            // Visible and Enabled differ: during Searching and Joining the button stays shown but
            // disabled. Mouse and touch input check Enabled.
            m_joinLabel.Visible = (m_msgState == MessageState.None || m_msgState == MessageState.NoGamesFound || bTimedState);
            m_joinLabel.Enabled = (m_msgState == MessageState.None
                || m_msgState == MessageState.NoGamesFound
                || m_msgState == MessageState.JoinFailed);
            m_signInLabel.Visible = !m_joinLabel.Visible && !bTimedState;
            m_msgLabel.Visible = !(m_msgState == MessageState.None);
            m_loadingAnim.Visible = (m_msgState == MessageState.Searching || m_msgState == MessageState.Joining);
        }

        private void OnSearchSuccess(object sender, NetGameSearch.SearchSuccessEventArgs e)
        {
            // Clears Searching first, so that the Joining change below always refills the label.
            if (m_msgState == MessageState.Searching)
            {
                SetMsgState(MessageState.None);
            }
            try
            {
                // Joins only if this screen is still the current one, because the search can
                // finish after the player has left.
                if (World.Instance.GameManager.GetCurrentScreen() is ScreenNetQuickJoin)
                {
                    SetMsgState(MessageState.Joining);
                    // Asynchronous join; EndJoin finishes it on completion.
                    NetworkSession.BeginJoin(e.AvailableSession, EndJoin, null);
                }
            }
            catch
            {
                // A failure while starting the join shows the failed message for six seconds.
                SetMsgState(MessageState.JoinFailed);
            }
        }

        private void EndJoin(IAsyncResult asyncResult)
        {
            try
            {
                // EndJoin can throw if the join failed; that falls through to the catch and
                // JoinFailed.
                World.Instance.NetGameManager.NetworkSession = NetworkSession.EndJoin(asyncResult);
                World.Instance.NetGameManager.HookUpNetworkSessionEvents(World.Instance.NetGameManager.NetworkSession);
                // When session property 6 equals 1, the join is not finished until the host is
                // seen through CheckHostJoin. Any other value, or none, finishes it at once.
                if (null != World.Instance.NetGameManager.NetworkSession.SessionProperties[6] &&
                    World.Instance.NetGameManager.NetworkSession.SessionProperties[6] == 1)
                {
                    World.Instance.NetGameManager.NetworkSession.GamerJoined += CheckHostJoin;
                }
                else
                {
                    m_bJoin = true;
                }
                // Registers the local gamers with the player list and applies the shared
                // joined-game properties.
                TBSPlayerList.Instance.SetNetGamersJoined(World.Instance.NetGameManager.NetworkSession.LocalGamers);
                ScreenNetJoinGame.SetupJoinedGameProps();
            }
            catch
            {
                // On failure the search thread is stopped and the state goes to JoinFailed, which
                // clears itself after six seconds.
                NetGameSearch.Instance.StopThread();
                SetMsgState(MessageState.JoinFailed);
            }
        }

        private void CheckHostJoin(object o, GamerJoinedEventArgs e)
        {
            // if any of these things are null, we're fucked
            if (null == e || null == e.Gamer || null == World.Instance.NetGameManager.NetworkSession)
            {
                // If the event, its gamer or the session is null, the session is dropped and the
                // join reported as failed.
                World.Instance.NetGameManager.Disconnect();
                SetMsgState(MessageState.JoinFailed);
                return;
            }
            // wait until the host joins
            if (World.Instance.NetGameManager.NetworkSession.Host != e.Gamer)
            {
                // Other gamers joining are ignored; only the host's arrival continues the join.
                return;
            }
            try
            {
                // send the host join packet
                World.Instance.NetGameManager.Send(World.Instance.NetGameManager.NetworkSession.Host,
                    NetPkt_JoinGameBkgdMatchSetup.CreatePacket(-1, -1, -1, -1, -1));

                TBSPlayerList.Instance.SetNetGamersJoined(World.Instance.NetGameManager.NetworkSession.LocalGamers);

                // unsubscribe, so we don't send the packet again next time a player joins
                World.Instance.NetGameManager.NetworkSession.GamerJoined -= CheckHostJoin;
                // The flag is set only after unsubscribing, so the setup packet goes to the host
                // exactly once.
                m_bJoin = true;
            }
            catch
            {
                NetGameSearch.Instance.StopThread();
                World.Instance.NetGameManager.Disconnect();
                // A send failure disconnects the session, so no half-joined session is kept.
                SetMsgState(MessageState.JoinFailed);
            }
        }

        private void OnSearchFailure(object sender, NetGameSearch.SearchFailedEventArgs e)
        {
            // The message changes only while still Searching; if Back already cancelled the
            // search, the state stays None.
            if (m_msgState == MessageState.Searching)
            {
                // A sign-in error is reported as JoinFailed; any other failure is reported as
                // NoGamesFound.
                if (e.SignInError)
                {
                    SetMsgState(MessageState.JoinFailed);
                }
                else
                {
                    SetMsgState(MessageState.NoGamesFound);
                }
            }
            // From now on, JoinGame uses background matchmaking, and the button text says so.
            m_bSearchFailed = true;
            m_joinLabel.Text = Properties.AllResources.FE_NET_KEEPSEARCHING;
            // Tells the search not to continue after this failure.
            e.ContinueSearch = false;
        }

        private void SetMsgState(MessageState msgState)
        {
            // An unchanged state returns early, so the timer and label are not reset when the same
            // state is set again.
            if (m_msgState == msgState)
                return;
            m_msgState = msgState;
            m_msgTimer = 0.0f;
            // None has no case, so it leaves the label empty.
            m_msgLabel.Clear();
            switch (m_msgState)
            {
            case MessageState.Joining:
                m_msgLabel.AddText(Properties.AllResources.FE_NET_MSG_JOINING);
                break;
            case MessageState.Searching:
                m_msgLabel.AddText(Properties.AllResources.FE_NET_MSG_SEARCHING);
                break;
            case MessageState.NoGamesFound:
                m_msgLabel.AddText(Properties.AllResources.FE_NET_MSG_NOGAMES);
                break;
            case MessageState.SignInToLive:
                m_msgLabel.AddText(Properties.AllResources.DLG_XBL_CONNECTFAIL);
                break;
            case MessageState.SignInAsGold:
                m_msgLabel.AddText(Properties.AllResources.FE_NET_MSG_SIGNINGOLD);
                break;
            case MessageState.JoinFailed:
                m_msgLabel.AddText(Properties.AllResources.FE_NET_JOINFAILED);
                break;
            }
        }

        private void SignIn()
        {
            try
            {
                PlaySound_Select();
                // Errors from the sign-in UI are swallowed, leaving the screen as it was;
                // UpdateAfterTransition notices a later sign-in on its own.
                Platform.Instance.ShowSignIn(4, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Join a game based on our stored network game search criteria.
        /// </summary>
        private void JoinGame()
        {
            // don't join while we're searching?
            if (m_msgState == MessageState.Searching || NetGameSearch.Instance.IsActive)
            {
                // Does nothing while a search is already running, so repeated presses do not
                // restart it.
                return;
            }

            m_bJoin = false;

            // an automatic join plays no select sound
            if (m_bAuto)
            {
                // An automatic join is silent and uses up the auto flag; later presses play the
                // select sound.
                m_bAuto = false;
            }
            else
            {
                PlaySound_Select();
            }

            // if we have failed at least once, use the background match
            if (m_bSearchFailed)
            {
                // After a failed search, matchmaking runs in the background and
                // UpdateAfterTransition returns to network select on the next frame. No new search
                // starts.
                MatchmakingStatusWidget.Instance.Start(null, null, null, null);
                m_bBkgdSearch = true;
                return;
            }

            NetworkSessionType sessionType = ScreenPlayLevel.SessionType;

            // Set before the search starts, so the search handlers see Searching and update the
            // message.
            SetMsgState(MessageState.Searching);

            // Stops any earlier search and drops an existing session before starting a new one.
            NetGameSearch.Instance.StopThread(); // make sure not to spin resources via a pending search
            if (null != World.Instance.NetGameManager.NetworkSession)
            {
                World.Instance.NetGameManager.Disconnect();
            }
            List<SignedInGamer> joinGamers = null;
            if (null == joinGamers || joinGamers.Count <= 0)
            {
                joinGamers = new List<SignedInGamer>(1);
                // The search is made for the one activated gamer.
                joinGamers.Add(World.Instance.GameManager.GetActivatedGamer());
            }

            try
            {
                // Steam won't filter these available sessions, we have to do manual
                ScreenNetJoinGame.SteamFilterSession(sessionType, null);
                // Results arrive on OnSearchSuccess or OnSearchFailure, and sessions are filtered
                // through FilterSession.
                NetGameSearch.Instance.StartThread(sessionType, joinGamers, null, ScreenNetJoinGame.FilterSession);
            }
            catch
            {
                // If the search cannot start, the state goes to JoinFailed instead of staying in
                // Searching.
                SetMsgState(MessageState.JoinFailed);
            }
        }

        private bool IsMainController(int controllerIndex)
        {
            // Returns true when no gamer is activated, or when the pad index matches the activated
            // gamer's PlayerIndex.
            if (null != World.Instance.GameManager.GetActivatedGamer() &&
                World.Instance.GameManager.GetActivatedGamer().PlayerIndex != (PlayerIndex)controllerIndex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ==================================
        /// Windows touch and mouse interface
        /// ==================================
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // left mouse button
            if (button == InputManager.MouseButton.Left)
            {
                // The join button is checked by Enabled, so clicks during Searching or Joining are
                // ignored. The click goes through the Space key handler, so the transition guard
                // and sign-in priority still apply.
                if (null != m_joinLabel &&
                    m_joinLabel.Enabled &&
                    m_joinLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    OnJoinGameKeyDown(this, Keys.Space);
                    return true;
                }
                // A click on the sign-in button takes the same path as Space, which opens sign-in
                // while the prompt is shown.
                if (null != m_signInLabel &&
                    m_signInLabel.Visible &&
                    m_signInLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    OnJoinGameKeyDown(this, Keys.Space);
                    return true;
                }
                if (null != m_cancelLabel &&
                    m_cancelLabel.Visible &&
                    m_cancelLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    // A click on the cancel button takes the same Back path as the B key, so it is
                    // ignored during Joining.
                    Back();
                    return true;
                }
            }
            // Other buttons and clicks outside the labels go to the base screen.
            return base.MouseDownEvent(screenCoordinates, button);
        }

        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            // Touch uses the same hit tests and actions as the left mouse button.
            if (null != m_joinLabel &&
                 m_joinLabel.Enabled &&
                 m_joinLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                OnJoinGameKeyDown(this, Keys.Space);
                return true;
            }
            if (null != m_signInLabel &&
                 m_signInLabel.Visible &&
                 m_signInLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                OnJoinGameKeyDown(this, Keys.Space);
                return true;
            }
            if (null != m_cancelLabel &&
                 m_cancelLabel.Visible &&
                 m_cancelLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                Back();
                return true;
            }
            // Unlike the mouse handler, touches outside the buttons are not passed to the base
            // class.
            return false;
        }
    }
}
