/*
 * Shows the player's asynchronous turn-based sessions one card at a time and drives creating,
 * searching, leaving and starting them. A MessageState machine decides what is on screen: any
 * state other than None replaces the session card with a centred message. Each frame,
 * UpdateAfterTransition polls the NetAsyncGameManager connection and the AsyncGameList singleton's
 * Status to move between states. Start builds the widgets once and picks an initial state,
 * StartAfterTransition adds them to the world and binds input and list events, and
 * StopHavingTransitioned undoes both. Starting a game runs through chained callbacks,
 * GetAsyncMessages then OnGetPlaySession, then army select or StartGame, GetSession and
 * OnPlayGetSession, which loads a map or a cloud save.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Intervals;
using AngelXNA.Net;
using AngelXNA.Actors;

namespace TBS
{
    /// <summary>
    /// Builds on ScreenWaitForTransition, whose StartAfterTransition, UpdateAfterTransition and
    /// StopHavingTransitioned hooks split the screen's life into setup, per-frame work and
    /// teardown; static members below let other screens and dialogs reach the instance registered
    /// as "AsyncGameList".
    /// </summary>
    public class ScreenAsyncGameList : ScreenWaitForTransition
    {
        /// <summary>
        /// What the central message area shows. None is the only state in which the session card,
        /// the arrows and left/right navigation are active. The five Failed states time out after
        /// FAILURE_MESSAGE_DISPLAY_TIME and then fall back to None or NoSessionsFound.
        /// </summary>
        private enum MessageState
        {
            None,
            SignInToLive,
            SignInAsGold,
            ConnectingToAsyncServer,
            NoAsyncServerConnection,
            LoadingGames,
            Creating,
            CreateFailed,
            Searching,
            SearchFailed,
            Leaving,
            LeaveFailed,
            Starting,
            StartFailed,
            SendTurnFailed,
            NoSessionsFound,
        }

        #region properties
        /// <summary>
        /// Looks up the screen registered as "AsyncGameList" and reports whether it is waiting on a
        /// create; it gives false when no such screen exists, so callers need no reference to the
        /// instance.
        /// </summary>
        public static bool IsCreatingGame
        {
            get
            {
                ScreenAsyncGameList agl = World.Instance.GameManager.GetScreen("AsyncGameList") as ScreenAsyncGameList;
                return (agl != null && agl.m_msgState == MessageState.Creating);
            }
        }

        /// <summary>
        /// Same lookup as IsCreatingGame, reporting whether the last start attempt ended in
        /// StartFailed.
        /// </summary>
        public static bool IsStartFailed
        {
            get
            {
                ScreenAsyncGameList agl = World.Instance.GameManager.GetScreen("AsyncGameList") as ScreenAsyncGameList;
                return (agl != null && agl.m_msgState == MessageState.StartFailed);
            }
        }

        public static int NumCreatePlayers { get; set; }
        #endregion

        #region fields
        #region Constants
        /// <summary>
        /// Seconds a failure message stays up. The timer adds each frame's elapsed time, so at 60
        /// frames per second the message clears after about 241 frames; the state then becomes
        /// NoSessionsFound when the list is empty, otherwise None.
        /// </summary>
        private const float FAILURE_MESSAGE_DISPLAY_TIME = 4f;
        /// <summary>
        /// Rest position of the session card in base-resolution units; SessionWidget.SetPos scales
        /// it to the window, and swipes, arrows and stick input snap the card back here.
        /// </summary>
        private static readonly Vector2 SESSION_WIDGET_SCREENPOS = new Vector2(170, 102f);
        #endregion

        /// <summary>
        /// Created once in Start and kept across visits; while it is null, Start has not run yet
        /// and OnGraphicsDeviceReset has nothing to lay out.
        /// </summary>
        private SessionWidget m_sessionWidget = null;
        /// <summary>
        /// Position in AsyncGameList of the session on the card; -1 means nothing is selected yet,
        /// which lets OnStatusUpdate adopt the first session reported.
        /// </summary>
        private int m_curSessionIndex = 0;

        private MessageState m_msgState = MessageState.None;
        /// <summary>
        /// Seconds spent in the current state; SetMsgState resets it to 0 and it is only advanced
        /// while a failure message is shown.
        /// </summary>
        private float m_msgTimer = 0;
        private UISpriteWidget m_loadingAnim = null;

        private SessionListArrow m_leftArrow = null;
        private SessionListArrow m_rightArrow = null;

        /// <summary>
        /// Button prompts, each built with the gamepad button it displays; play and sign-in share
        /// one position and only one of them is visible at a time.
        /// </summary>
        private TBSFEMenuButton m_playLabel = null;
        private TBSFEMenuButton m_signInLabel = null;
        private TBSFEMenuButton m_searchLabel = null;
        private TBSFEMenuButton m_createLabel = null;
        private TBSFEMenuButton m_leaveLabel = null;
        private TBSFEMenuButton m_backLabel = null;
        /// <summary>
        /// Centre text for every non-None state; it is null until Start runs, which SetMsgState and
        /// PlayGame test for.
        /// </summary>
        private UILabel m_msgLabel = null;

        /// <summary>
        /// Seconds left before the next stick step is accepted; it counts down in
        /// UpdateAfterTransition.
        /// </summary>
        private float m_inputDelay;

        /// <summary>
        /// Slide animation for the card after a swipe. It starts with equal endpoints and zero
        /// duration and is stepped only while ShouldStep is true; arrow presses and stick input
        /// clear that flag to snap the card.
        /// </summary>
        private Vector2Interval m_sessionMoveTo = new Vector2Interval(SESSION_WIDGET_SCREENPOS, SESSION_WIDGET_SCREENPOS, 0, true);
        /// <summary>
        /// True while a horizontal drag is under way, so TouchUpEvent does not turn the release of
        /// a drag into a click on a button.
        /// </summary>
        private bool m_bScrollingMapList = false;
        #endregion

        #region maintenance functions
        /// <summary>
        /// Resets the selection and input delay, builds the widgets on the first call only, then
        /// picks the first message state through an ordered chain. The chain runs: sign-in,
        /// connecting, disconnected, a pending create, a StartFailed or Searching state kept from
        /// an earlier visit, an in-flight list load, and finally a fresh list request for the
        /// activated gamer. The sign-in and connection checks come first, so later branches can
        /// assume a live server.
        /// </summary>
        public override void Start()
        {
            // -1 lets the first status event, or SelectFirstSession, choose what the card shows.
            m_curSessionIndex = -1;
            m_inputDelay = INITIAL_INPUT_DELAY;

            World.Instance.GameManager.InitGamerService();

            // The widgets outlive each visit, and so does m_msgState; the StartFailed and
            // Searching branches below depend on that.
            if (m_sessionWidget == null)
            {
                m_sessionWidget = new SessionWidget();

                m_msgLabel = new UILabel();
                m_msgLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
                m_msgLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                m_msgLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
                m_msgLabel.FontName = "ShowcardGothicUIBigger";
                m_msgLabel.LineSpacing = -5;

                // The loading spinner's animation file is loaded once here and is only played and
                // stopped afterwards.
                m_loadingAnim = new UISpriteWidget();
                m_loadingAnim.LoadASEFile("Anims/UI/loading.ase", true);
                m_loadingAnim.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                m_loadingAnim.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;

                m_createLabel = new TBSFEMenuButton(InputManager.GamePadButton.Y);
                m_createLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                m_createLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
                m_createLabel.ClientDock = UIWidget.ClientDockType.BottomLeft;

                m_searchLabel = new TBSFEMenuButton(InputManager.GamePadButton.X);
                m_searchLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                m_searchLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
                m_searchLabel.ClientDock = UIWidget.ClientDockType.BottomLeft;

                m_backLabel = new TBSFEMenuButton(InputManager.GamePadButton.B);
                m_backLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                m_backLabel.ClientDock = UIWidget.ClientDockType.BottomRight;

                m_playLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
                m_playLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                m_playLabel.ClientDock = UIWidget.ClientDockType.BottomRight;

                m_signInLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
                m_signInLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                m_signInLabel.ClientDock = UIWidget.ClientDockType.BottomRight;

                m_leaveLabel = new TBSFEMenuButton(InputManager.GamePadButton.Back);
                m_leaveLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                m_leaveLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
                m_leaveLabel.ClientDock = UIWidget.ClientDockType.BottomLeft;

                // Layout in base units: create and play/sign-in sit at y 490 (520 - 30), search at
                // y 405 (465 - 60), and back and leave at y 575. The message label is lifted 60
                // units above centre.
                int additionalHeightAdjust = 60;
                int additionalYAdjust = 30;

                m_msgLabel.ClientPosition = new Vector2(0, -additionalHeightAdjust);
                m_createLabel.LetterBox(150, 520 - additionalYAdjust);
                m_searchLabel.LetterBox(150, 465 - additionalHeightAdjust);
                m_backLabel.LetterBox(1120, 575);
                m_playLabel.LetterBox(1120, 520 - additionalYAdjust);
                m_signInLabel.LetterBox(1120, 520 - additionalYAdjust);
                m_leaveLabel.LetterBox(150, 575);

                m_createLabel.Text = TBS.Properties.AllResources.FE_CREATEGAME;
                m_searchLabel.Text = TBS.Properties.AllResources.FE_ASYNC_SEARCH;
                m_playLabel.Text = TBS.Properties.AllResources.FE_ASYNC_PLAYGAME;
                m_signInLabel.Text = TBS.Properties.AllResources.FE_NET_SIGNIN;
                m_backLabel.Text = TBS.Properties.AllResources.FE_BACK;
                m_leaveLabel.Text = TBS.Properties.AllResources.FE_ASYNC_LEAVEGAME;

                // true gives the forward arrow, which steps to the next session; false gives the
                // backward one.
                m_leftArrow = new SessionListArrow(true);
                m_rightArrow = new SessionListArrow(false);

                m_bScrollingMapList = false;
            }

            // Called here so the spinner is placed against the newly built message label before
            // any state text is set.
            OnGraphicsDeviceReset();

            base.Start();

            SignedInGamer activeGamer = World.Instance.GameManager.GetActivatedGamer();

            // Without a Parse sign-in the create, search and leave buttons start disabled;
            // UpdateAfterTransition recomputes them every frame from then on.
            if (!NetAsyncGameManager.IsParseSignedIn() && !NetAsyncGameManager.IsParseSigningIn())
            {
                // have us sign in to parse
                m_createLabel.Enabled = false;
                m_searchLabel.Enabled = false;
                m_leaveLabel.Enabled = false;
                SetMsgState(MessageState.SignInToLive);
            }
            else if (((NetAsyncGameManager)World.Instance.NetGameManager).IsConnectingToAsyncServer)
            {
                SetMsgState(MessageState.ConnectingToAsyncServer);
            }
            else if (!((NetAsyncGameManager)World.Instance.NetGameManager).IsConnectedToAsyncServer)
            {
                // Shows the connection failure and asks the network manager to reconnect, passing
                // 4f; once it reports connecting, UpdateAfterTransition moves on to
                // ConnectingToAsyncServer.
                SetMsgState(MessageState.NoAsyncServerConnection);
                ((NetAsyncGameManager)World.Instance.NetGameManager).Reconnect(4f);
            }
            else if (AsyncGameList.Instance.Status == AsyncGameList.ListStatus.CreateGame)
            {
                // if creating then check for createfailed or createdsession
                if (AsyncGameList.Instance.CreateFailed)
                {
                    // A create that failed while this screen was away is reported now, and the
                    // list's invites are cleared first, as in UpdateAfterTransition's Creating
                    // branch.
                    AsyncGameList.Instance.ClearInvites();
                    SetMsgState(MessageState.CreateFailed);
                }
                else
                {
                    SetMsgState(MessageState.Creating);
                }
            }
            else if (m_msgState == MessageState.StartFailed)
            {
                // SetMsgState ignores a state equal to the current one, so passing through None
                // first forces the StartFailed text, timer and visibility to be rebuilt for this
                // visit.
                SetMsgState(MessageState.None);
                SetMsgState(MessageState.StartFailed);
            }
            else if (m_msgState == MessageState.Searching)
            {
                // if searching then check for searchfailed or createdsession
                if (AsyncGameList.Instance.SearchFailed)
                {
                    SetMsgState(MessageState.SearchFailed);
                }
                else if (AsyncGameList.Instance.SearchQueued)
                {
                    // A queued search shows a dialog rather than a message and returns the screen
                    // to the list.
                    SetMsgState(MessageState.None);
                    World.Instance.GameManager.AddDialog(DialogAsyncSearchQueued.Create(Screen.GetFirstController()));
                }
                else if (AsyncGameList.Instance.Status != AsyncGameList.ListStatus.Search)
                {
                    // found game, select it
                    SelectLastCreatedSession();
                }
            }
            else if (AsyncGameList.Instance.Status == AsyncGameList.ListStatus.GetList ||
                     AsyncGameList.Instance.Status == AsyncGameList.ListStatus.GetSessionData)
            {
                // update the list
                SetMsgState(MessageState.LoadingGames);
            }
            else if (activeGamer != null)
            {
                // Requests the gamer's save device before loading their list. UpdateList gets
                // false as its second argument here, while both reloads in UpdateAfterTransition
                // pass true.
                World.Instance.GameManager.RequestPlayerSaveDevice(activeGamer.PlayerIndex);

                SetMsgState(MessageState.LoadingGames);
                AsyncGameList.Instance.UpdateList(activeGamer, false);
            }
            else
            {
                // No activated gamer: no message is shown, and UpdateAfterTransition's signed-in
                // branch only reloads when a blocking state is set.
                SetMsgState(MessageState.None);
            }
        }

        /// <summary>
        /// Re-lays out the message area after a device reset; before Start has built the widgets
        /// there is nothing to place.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();

            if (m_sessionWidget == null)
            {
                return;
            }

            m_msgLabel.OnGraphicsDeviceReset();
            m_msgLabel.CalcDisplay();
            // Puts the spinner to the right of the message text, at the label's position plus half
            // its width plus 60, and 10 units higher; a label at x 640 that is 400 wide puts the
            // spinner at x 900.
            m_loadingAnim.ScreenPosition = new Vector2(
                m_msgLabel.ResolutionAdjustedScreenPosition.X + m_msgLabel.ResolutionAdjustedScreenSize.X / 2 + 60,
                m_msgLabel.ResolutionAdjustedScreenPosition.Y - 10);

        }

        /// <summary>
        /// Runs once the transition in has finished. It binds input, adds the widgets to the "UI"
        /// layer and subscribes to list events. Each binding and subscription here has a matching
        /// removal in StopHavingTransitioned; adding one without the other leaves handlers firing
        /// for a screen that is gone.
        /// </summary>
        protected override void StartAfterTransition()
        {
            // Gamepad A or LeftShoulder and keys Space or Enter play or sign in; pad Y and key X
            // create; pad X and key Y search; pad B or RightShoulder and keys B or Escape go back;
            // pad Back opens the leave dialog.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnPlayGameButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.LeftShoulder, OnPlayGameButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnPlayGameKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnPlayGameKeyDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, OnCreateGameButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.X, OnCreateGameKeyDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, OnSearchButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Y, OnSearchKeyDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.RightShoulder, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.B, OnCancelKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnLeaveGameButtonDown, this);

            // The spinner's size is set in screen units each time the screen is entered.
            m_loadingAnim.ScreenSize = new Vector2(24, 24);
            
            World.Instance.Add(m_sessionWidget, "UI");
            World.Instance.Add(m_rightArrow, "UI");
            World.Instance.Add(m_leftArrow, "UI");
            World.Instance.Add(m_msgLabel, "UI");
            World.Instance.Add(m_loadingAnim, "UI");
            World.Instance.Add(m_createLabel, "UI");
            World.Instance.Add(m_searchLabel, "UI");
            World.Instance.Add(m_backLabel, "UI");
            World.Instance.Add(m_playLabel, "UI");
            World.Instance.Add(m_signInLabel, "UI");
            World.Instance.Add(m_leaveLabel, "UI");

            // The spinner loops from its first frame, and its visibility and the arrows are synced
            // to whatever state Start chose.
            m_loadingAnim.PlayAnim(0, true);
            UpdateLoadingVisible();
            // Both events end in OnStatusUpdate, which only fills the card while nothing is
            // selected.
            AsyncGameList.Instance.NotifyPlayTurn += OnPlayTurn;
            AsyncGameList.Instance.NotifyStatusUpdate += OnStatusUpdate;
        }

        /// <summary>
        /// Does nothing while the back label is disabled, which happens only in the Starting state,
        /// so the player cannot leave mid-launch; otherwise it returns to the multiplayer select
        /// screen before the base handling.
        /// </summary>
        public override void Back()
        {
            if (!m_backLabel.Enabled)
                return;

            World.Instance.GameManager.MoveTo("MultiplayerSelect");
            base.Back();
        }

        /// <summary>
        /// A turn-ready notice is handled exactly like any other status update.
        /// </summary>
        private void OnPlayTurn(object sender, AsyncGameList.SessionStatusEventArgs e)
        {
            OnStatusUpdate(sender, e);
        }

        /// <summary>
        /// The sender is taken as the session, and events whose sender is not an AsyncGameSession
        /// are dropped. Only the first session reported is adopted, so later updates do not pull
        /// the player away from a card they picked.
        /// </summary>
        private void OnStatusUpdate(object sender, AsyncGameList.SessionStatusEventArgs e)
        {
            AsyncGameSession s = sender as AsyncGameSession;
            if (s == null)
                return;
            if (m_curSessionIndex < 0)
            {
                // First Session that we found
                m_curSessionIndex = AsyncGameList.Instance.GetSessionIndex(s);
                m_sessionWidget.SetSession(s, e.Status);
            }
        }

        /// <summary>
        /// Runs after the transition out. In the Starting state the card keeps its session, because
        /// the static PlayGame and GetSession read it from this screen after the screen has been
        /// left.
        /// </summary>
        protected override void StopHavingTransitioned()
        {
            m_loadingAnim.StopAnim();
            if (m_msgState != MessageState.Starting)
            {
                // don't do anything if we're in the middle of starting the async game
                // leave the message state so we recreate it when we come back
                m_sessionWidget.SetSession(null, AsyncGameList.SessionStatus.GetData);
            }
            // Unsubscribing mirrors StartAfterTransition, so list events stop reaching a hidden
            // screen.
            AsyncGameList.Instance.NotifyPlayTurn -= OnPlayTurn;
            AsyncGameList.Instance.NotifyStatusUpdate -= OnStatusUpdate;

            // The widgets are only taken out of the world; the fields keep them for the next
            // visit.
            World.Instance.Remove(m_sessionWidget);
            World.Instance.Remove(m_rightArrow);
            World.Instance.Remove(m_leftArrow);
            World.Instance.Remove(m_msgLabel);
            World.Instance.Remove(m_loadingAnim);
            World.Instance.Remove(m_createLabel);
            World.Instance.Remove(m_searchLabel);
            World.Instance.Remove(m_backLabel);
            World.Instance.Remove(m_playLabel);
            World.Instance.Remove(m_leaveLabel);
            World.Instance.Remove(m_signInLabel);

            // Input removals mirror the bindings made in StartAfterTransition.
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnPlayGameButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.LeftShoulder, OnPlayGameButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnPlayGameKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnPlayGameKeyDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, OnCreateGameButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.LeftShoulder, OnCreateGameButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.X, OnCreateGameKeyDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, OnSearchButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Y, OnSearchKeyDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.RightShoulder, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.B, OnCancelKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnLeaveGameButtonDown, this);
        }

        /// <summary>
        /// Clears any pending launch session id, so an id meant for one visit is not applied to a
        /// later one.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            ((TBSGameManager)World.Instance.GameManager).AsyncLaunchSessionId = null;
        }
        #endregion

        /// <summary>
        /// Per-frame driver. It first recomputes button enabled and visible flags from the current
        /// state. It then advances the state machine by polling the connection and
        /// AsyncGameList.Status, times out failure messages, and finally handles stick navigation
        /// and the card slide. Only one state branch runs per frame, and a lost Parse sign-in
        /// outranks all the others.
        /// </summary>
        protected override void UpdateAfterTransition(GameTime aTime)
        {
            TBSScreenMenu.UpdateTitleMusic();

            SignedInGamer firstSignedInGamer = World.Instance.GameManager.GetFirstSignedInGamer();
            SignedInGamer activeGamer = World.Instance.GameManager.GetActivatedGamer();

            bool bAsyncServerConnected = ((NetAsyncGameManager)World.Instance.NetGameManager).IsConnectedToAsyncServer;

            float elapsed = (float)aTime.ElapsedGameTime.TotalSeconds;
            bool bParseOnline = NetAsyncGameManager.IsParseSignedIn();

            // disable the first 2 buttons if there's no profile
            bool disable = m_msgState == MessageState.NoAsyncServerConnection || m_msgState == MessageState.ConnectingToAsyncServer || m_msgState == MessageState.SignInToLive || m_msgState == MessageState.SignInAsGold;
            m_createLabel.Enabled = !disable && !IsActing();
            m_searchLabel.Enabled = !disable && !IsActing();

            // don't allow leaving game while transitioning in
            m_leaveLabel.Enabled = (m_sessionWidget.Session != null && m_msgState == MessageState.None && !disable && !IsActing());

            // don't allow back while transitioning out
            m_backLabel.Enabled = (m_msgState != MessageState.Starting);

            // Display sign in messages
            m_signInLabel.Visible = m_msgState == MessageState.SignInToLive || m_msgState == MessageState.SignInAsGold;
            m_signInLabel.Enabled = m_msgState == MessageState.SignInToLive || m_msgState == MessageState.SignInAsGold;

            // Play and sign-in are both letterboxed at (1120, 490), so exactly one of the two is
            // visible.
            m_playLabel.Visible = !m_signInLabel.Visible;
            // Play is enabled only in state None, with a session on the card whose status is
            // PlayTurn.
            if (m_playLabel.Visible && m_sessionWidget.Session != null && m_msgState == MessageState.None)
            {
                m_playLabel.Enabled = AsyncGameList.Instance.GetSessionStatus(m_sessionWidget.Session) == AsyncGameList.SessionStatus.PlayTurn;
            }
            else
            {
                m_playLabel.Enabled = false;
            }

            // handle state transitions
            if (!bParseOnline && !NetAsyncGameManager.IsParseSigningIn())
            {
                // parse has disconnected
                SetMsgState(MessageState.SignInToLive);
            }
            else if (m_msgState == MessageState.SignInToLive && ((NetAsyncGameManager)World.Instance.NetGameManager).IsConnectingToAsyncServer)
            {
                // Parse is back and a connection attempt has begun, so the sign-in message gives
                // way to the connecting one.
                SetMsgState(MessageState.ConnectingToAsyncServer);
            }
            else if (m_msgState == MessageState.ConnectingToAsyncServer)
            {
                // While still connecting nothing changes. Once connected, the list status decides.
                // The four fetching statuses mean LoadingGames, and ConnectionEstablished means
                // the list is requested now. WaitToUpdate and WaitToConnect keep waiting, and any
                // other settled status shows the first session.
                if (((NetAsyncGameManager)World.Instance.NetGameManager).IsConnectingToAsyncServer)
                {
                    // keep waiting
                }
                else if (bAsyncServerConnected)
                {
                    if (AsyncGameList.Instance.Status != AsyncGameList.ListStatus.WaitToUpdate &&
                        AsyncGameList.Instance.Status != AsyncGameList.ListStatus.WaitToConnect &&
                        AsyncGameList.Instance.Status != AsyncGameList.ListStatus.ConnectionEstablished)
                    {
                        if (AsyncGameList.Instance.Status == AsyncGameList.ListStatus.GetList ||
                            AsyncGameList.Instance.Status == AsyncGameList.ListStatus.GetSessionData ||
                            AsyncGameList.Instance.Status == AsyncGameList.ListStatus.RefreshMatchmaking ||
                            AsyncGameList.Instance.Status == AsyncGameList.ListStatus.GetInvites)
                        {
                            SetMsgState(MessageState.LoadingGames);
                        }
                        else
                            SelectFirstSession();
                    }
                    else if (AsyncGameList.Instance.Status == AsyncGameList.ListStatus.ConnectionEstablished)
                    {
                        // Requests the list for the activated gamer, where the signed-in branch
                        // below uses the first signed-in gamer.
                        AsyncGameList.Instance.UpdateList(activeGamer, true);
                        SetMsgState(MessageState.LoadingGames);
                    }
                }
                else
                {
                    // Neither connecting nor connected means the attempt ended without a
                    // connection.
                    SetMsgState(MessageState.NoAsyncServerConnection);
                }
            }
            else if (m_msgState == MessageState.LoadingGames)
            {
                // Any status other than the four fetching ones ends the load and shows the first
                // session, or NoSessionsFound when the list is empty.
                if (AsyncGameList.Instance.Status != AsyncGameList.ListStatus.GetList &&
                    AsyncGameList.Instance.Status != AsyncGameList.ListStatus.GetSessionData &&
                    AsyncGameList.Instance.Status != AsyncGameList.ListStatus.RefreshMatchmaking &&
                    AsyncGameList.Instance.Status != AsyncGameList.ListStatus.GetInvites)
                {
                    SelectFirstSession();
                }
                else
                {
                    // keep updating
                }
            }
            else if (m_msgState == MessageState.Creating)
            {
                // Waits until the list leaves CreateGame; a finished create with no
                // LastCreatedSession is treated as a failure too.
                if (AsyncGameList.Instance.Status != AsyncGameList.ListStatus.CreateGame)
                {
                    // if creating then check for createfailed or createdsession
                    if (AsyncGameList.Instance.CreateFailed || AsyncGameList.Instance.LastCreatedSession == null)
                    {
                        AsyncGameList.Instance.ClearInvites();
                        SetMsgState(MessageState.CreateFailed);
                    }
                    else
                    {
                        SelectLastCreatedSession();
                    }
                }
            }
            else if (m_msgState == MessageState.Leaving)
            {
                // if leaving then check for leavefailed or success
                if (AsyncGameList.Instance.LeaveFailed)
                {
                    // A reported failure is checked before the status, so it wins even if the
                    // status has already moved on; on success the first session is shown, because
                    // the one that was left is gone.
                    SetMsgState(MessageState.LeaveFailed);
                }
                else if (AsyncGameList.Instance.Status != AsyncGameList.ListStatus.LeaveGame)
                {
                    // left game
                    SelectFirstSession();
                }
            }
            else if (m_msgState == MessageState.Searching)
            {
                // if searching then check for searchfailed or createdsession
                if (AsyncGameList.Instance.Status != AsyncGameList.ListStatus.Search)
                {
                    // As with create, a finished search with no LastCreatedSession counts as
                    // failed. A queued search shows the dialog and still selects the session the
                    // search produced.
                    if (AsyncGameList.Instance.SearchFailed || AsyncGameList.Instance.LastCreatedSession == null)
                    {
                        SetMsgState(MessageState.SearchFailed);
                    }
                    else if (AsyncGameList.Instance.SearchQueued)
                    {
                        SetMsgState(MessageState.None);
                        World.Instance.GameManager.AddDialog(DialogAsyncSearchQueued.Create(Screen.GetFirstController()));
                        SelectLastCreatedSession();
                    }
                    else
                    {
                        // found game, select it
                        SelectLastCreatedSession();
                    }
                }
            }
            else if (firstSignedInGamer != null)
            {
                // Reached only when no state branch above matched. With Parse online and the
                // server connected, a leftover blocking state such as NoAsyncServerConnection
                // after a reconnect triggers a list reload for the first signed-in gamer.
                if (bParseOnline)
                {
                    if (bAsyncServerConnected)
                    {
                        // Any exception from GetUniqueGamerID is discarded, so the reload below
                        // still runs.
                        try
                        {
                            ((NetAsyncGameManager)World.Instance.NetGameManager).GetUniqueGamerID(firstSignedInGamer);
                        }
                        catch { }
                        // disable was computed at the top of this frame, before any state change
                        // made in this frame's branches.
                        if (disable)
                        {
                            World.Instance.GameManager.RequestPlayerSaveDevice(firstSignedInGamer.PlayerIndex);
                            SetMsgState(MessageState.LoadingGames);
                            AsyncGameList.Instance.UpdateList(firstSignedInGamer, true);
                        }
                    }
                    else if (m_msgState == MessageState.NoAsyncServerConnection && ((NetAsyncGameManager)World.Instance.NetGameManager).IsConnectingToAsyncServer)
                    {
                        SetMsgState(MessageState.ConnectingToAsyncServer);
                    }
                }
            }

            // update message
            if (m_msgState == MessageState.CreateFailed
                || m_msgState == MessageState.LeaveFailed
                || m_msgState == MessageState.SearchFailed
                || m_msgState == MessageState.SendTurnFailed
                || m_msgState == MessageState.StartFailed)
            {
                // Time adds up only while a failure message is shown; SetMsgState set the timer to
                // 0 on entry.
                m_msgTimer += (float)aTime.ElapsedGameTime.TotalSeconds;
                if (m_msgTimer > FAILURE_MESSAGE_DISPLAY_TIME)
                {
                    if (AsyncGameList.Instance.NumSessions <= 0)
                        SetMsgState(MessageState.NoSessionsFound);
                    else
                        SetMsgState(MessageState.None);    // display list
                }
            }

            // Stick navigation works only when no message is shown, that is in state None, and a
            // gamer is activated.
            if (!m_msgLabel.Visible && activeGamer != null)
            {
                // The delay has to run out before each step: INITIAL_INPUT_DELAY after Start,
                // INPUT_DELAY after each step, so holding the stick steps once per INPUT_DELAY
                // seconds.
                if (m_inputDelay > 0)
                {
                    m_inputDelay -= elapsed;
                }
                else if (Screen.IsPressingRight(activeGamer.PlayerIndex))
                {
                    // Cancels any swipe slide and snaps the card to rest before the session
                    // changes.
                    m_sessionMoveTo.ShouldStep = false;
                    m_sessionWidget.SetPos(SESSION_WIDGET_SCREENPOS);
                    NextSession();
                    m_inputDelay = INPUT_DELAY;
                }
                else if (Screen.IsPressingLeft(activeGamer.PlayerIndex))
                {
                    m_sessionMoveTo.ShouldStep = false;
                    m_sessionWidget.SetPos(SESSION_WIDGET_SCREENPOS);
                    PrevSession();
                    m_inputDelay = INPUT_DELAY;
                }
            }

            // Advances the swipe slide started in TouchGestureEvent by this frame's elapsed
            // seconds.
            if (m_sessionMoveTo.ShouldStep)
            {
                m_sessionWidget.SetPos(m_sessionMoveTo.Step(elapsed));
            }
        }

        // return true if we're currently waiting for something to complete
        private bool IsActing()
        {
            // These are the four waiting states; while one of them is active, create, search and
            // leave refuse a second action with the cancel sound.
            return (m_msgState == MessageState.Searching
                || m_msgState == MessageState.Leaving
                || m_msgState == MessageState.Creating
                || m_msgState == MessageState.Starting);
        }

        /// <summary>
        /// Shows the session that the latest create or search produced; when there is none it falls
        /// back to SelectFirstSession, so an empty result still ends in a valid state.
        /// </summary>
        private void SelectLastCreatedSession()
        {
            AsyncGameSession s = AsyncGameList.Instance.LastCreatedSession;
            if (s == null)
            {
                SelectFirstSession();
                return;
            }
            // start showing the result
            SetMsgState(MessageState.None);    // display list

            m_curSessionIndex = AsyncGameList.Instance.GetSessionIndex(s);
            m_sessionWidget.SetSession(s, AsyncGameList.Instance.GetSessionStatus(s));
        }

        /// <summary>
        /// Picks the session to show after a load or a leave. The launch id from TBSGameManager is
        /// read and cleared first, so it is used at most once even when the list turns out empty.
        /// </summary>
        public void SelectFirstSession()
        {
            string launchSessionId = ((TBSGameManager)World.Instance.GameManager).AsyncLaunchSessionId;
            ((TBSGameManager)World.Instance.GameManager).AsyncLaunchSessionId = null;

            AsyncGameSession s = AsyncGameList.Instance.GetFirstSession();
            if (s == null)
            {
                // Empty list: no selection, a blank card and the NoSessionsFound message.
                m_curSessionIndex = -1;
                m_sessionWidget.SetSession(null, AsyncGameList.SessionStatus.GetData);
                SetMsgState(MessageState.NoSessionsFound);
                return;
            }

            // A launch id that matches a session replaces the first session; an unknown id is
            // ignored.
            if (!string.IsNullOrEmpty(launchSessionId))
            {
                AsyncGameSession session = AsyncGameList.Instance.GetSessionById(launchSessionId);
                if (session != null)
                    s = session;
            }

            // start showing the first one
            SetMsgState(MessageState.None);    // display list

            m_curSessionIndex = AsyncGameList.Instance.GetSessionIndex(s);
            m_sessionWidget.SetSession(s, AsyncGameList.Instance.GetSessionStatus(s));
        }

        /// <summary>
        /// Steps backwards in AsyncGameList's order. A negative index from GetPrevSessionIndex
        /// means there is nowhere to move, and the card stays as it is.
        /// </summary>
        private void PrevSession()
        {
            int nextSessionIndex = AsyncGameList.Instance.GetPrevSessionIndex(m_curSessionIndex);
            if (nextSessionIndex < 0)
            {
                return;
            }

            // The highlight sound plays only when the returned index differs from the current one.
            if (m_curSessionIndex != nextSessionIndex)
            {
                World.Instance.SoundManager.PlayInGameSound("2D_MenuHighlight", (ScreenAsyncGameList)this);
            }

            m_curSessionIndex = nextSessionIndex;
            // GetSession may give null for the index; the card is then blanked and NoSessionsFound
            // is shown.
            AsyncGameSession s = AsyncGameList.Instance.GetSession(m_curSessionIndex);
            m_sessionWidget.SetSession(s, AsyncGameList.Instance.GetSessionStatus(s));
            if (s == null)
            {
                SetMsgState(MessageState.NoSessionsFound);    // display list
            }
        }

        /// <summary>
        /// Mirror of PrevSession, stepping forwards with GetNextSessionIndex.
        /// </summary>
        private void NextSession()
        {
            int nextSessionIndex = AsyncGameList.Instance.GetNextSessionIndex(m_curSessionIndex);
            if (nextSessionIndex < 0)
            {
                return;
            }

            if (m_curSessionIndex != nextSessionIndex)
            {
                World.Instance.SoundManager.PlayInGameSound("2D_MenuHighlight", (ScreenAsyncGameList)this);
            }

            m_curSessionIndex = nextSessionIndex;
            AsyncGameSession s = AsyncGameList.Instance.GetSession(m_curSessionIndex);
            m_sessionWidget.SetSession(s, AsyncGameList.Instance.GetSessionStatus(s));
            if (s == null)
            {
                SetMsgState(MessageState.NoSessionsFound);    // display list
            }
        }

        #region input handling
        /// <summary>
        /// Gamepad handler; only the first controller may act. Sign-in wins over play when its
        /// prompt is visible, and a press while play is disabled gives only the cancel sound.
        /// </summary>
        private void OnPlayGameButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || controllerIndex != (int)Screen.GetFirstController())
            {
                return;
            }
            if (m_signInLabel.Visible)
            {
                SignIn();
            }
            else if (m_playLabel.Enabled)
            {
                PlayGame(controllerIndex);
            }
            else
            {
                base.PlaySound_Cancel();
            }
        }
        /// <summary>
        /// Keyboard version of the play handler; it passes -1 as the controller index because no
        /// pad is involved.
        /// </summary>
        private void OnPlayGameKeyDown(object o, Keys k)
        {
            if (!Enabled)
            {
                return;
            }
            if (m_signInLabel.Visible)
            {
                SignIn();
            }
            else if (m_playLabel.Enabled)
            {
                PlayGame(-1);
            }
            else
            {
                base.PlaySound_Cancel();
            }
        }
        /// <summary>
        /// Only the first controller can start a create; the checks live in CreateGame.
        /// </summary>
        private void OnCreateGameButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || controllerIndex != (int)Screen.GetFirstController())
            {
                return;
            }
            CreateGame(controllerIndex);
        }
        /// <summary>
        /// Keyboard create; it passes -1 as the controller index.
        /// </summary>
        private void OnCreateGameKeyDown(object o, Keys k)
        {
            if (!Enabled)
            {
                return;
            }
            CreateGame(-1);
        }
        /// <summary>
        /// Only the first controller can search; SearchForGame does the checks.
        /// </summary>
        private void OnSearchButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || controllerIndex != (int)Screen.GetFirstController())
            {
                return;
            }
            SearchForGame();
        }
        /// <summary>
        /// Keyboard search, with no controller check.
        /// </summary>
        private void OnSearchKeyDown(object o, Keys k)
        {
            if (!Enabled)
            {
                return;
            }
            SearchForGame();
        }
        /// <summary>
        /// B or RightShoulder from the first controller goes back; Back checks whether the back
        /// label is enabled.
        /// </summary>
        private void OnCancelButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || controllerIndex != (int)Screen.GetFirstController())
            {
                return;
            }
            Back();
        }
        /// <summary>
        /// Needs a session on the card. The confirm dialog's OnConfirm does the leave, so nothing
        /// changes until the player confirms.
        /// </summary>
        private void OnLeaveGameButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || controllerIndex != (int)Screen.GetFirstController() ||
                m_sessionWidget.Session == null)
            {
                return;
            }

            if (m_leaveLabel.Enabled && !IsActing())
            {
                World.Instance.GameManager.AddDialog(DialogLeaveAsyncGame.Create());
            }
            else
            {
                base.PlaySound_Cancel();
            }
        }
        /// <summary>
        /// Keyboard back, with no controller check.
        /// </summary>
        private void OnCancelKeyDown(object o, Keys k)
        {
            if (!Enabled)
            {
                return;
            }
            Back();
        }

        /// <summary>
        /// Refused with the cancel sound while the button is disabled or another action is pending.
        /// At 30 or more ongoing sessions a dialog explains the limit instead: 29 ongoing sessions
        /// still allow a search, 30 do not.
        /// </summary>
        private void SearchForGame()
        {
            if (!m_searchLabel.Enabled || IsActing())
            {
                base.PlaySound_Cancel();
            }
            else if (AsyncGameList.Instance.NumOngoingSessions >= 30)
            {
                // The max-games dialog replaces the search; no state change or sound happens here.
                World.Instance.GameManager.AddDialog(DialogAsyncMaxGames.Create(Screen.GetFirstController()));
            }
            else
            {
                base.PlaySound_Select();
                // The state is set before Search is called, so UpdateAfterTransition's Searching
                // branch picks up the result.
                SetMsgState(MessageState.Searching);
                AsyncGameList.Instance.Search();
            }
        }

        /// <summary>
        /// Maps a session status to its label text; any status not listed gives null.
        /// </summary>
        private static string GetSessionStatusString(AsyncGameList.SessionStatus status)
        {
            switch (status)
            {
                case AsyncGameList.SessionStatus.GetData:
                    return TBS.Properties.AllResources.FE_ASYNC_STATUS_LOADING;
                case AsyncGameList.SessionStatus.WaitTurn:
                    return TBS.Properties.AllResources.FE_ASYNC_STATUS_WAITING;
                case AsyncGameList.SessionStatus.FindPlayers:
                    return TBS.Properties.AllResources.FE_ASYNC_STATUS_FINDINGPLAYERS;
                case AsyncGameList.SessionStatus.PlayTurn:
                    return TBS.Properties.AllResources.FE_ASYNC_STATUS_PLAY;
            }
            return null;
        }

        /// <summary>
        /// The spinner shows for the six waiting states. The arrows appear and take taps only in
        /// state None, matching when the card is visible.
        /// </summary>
        private void UpdateLoadingVisible()
        {
            m_loadingAnim.Visible = m_msgState == MessageState.LoadingGames ||
                                    m_msgState == MessageState.Creating ||
                                    m_msgState == MessageState.ConnectingToAsyncServer ||
                                    m_msgState == MessageState.Searching ||
                                    m_msgState == MessageState.Starting ||
                                    m_msgState == MessageState.Leaving;

            // Enabled is tied to visibility, so hidden arrows ignore taps.
            bool bArrowsVisible = m_msgState == MessageState.None;
            m_leftArrow.Visible = bArrowsVisible;
            m_leftArrow.Enabled = bArrowsVisible;
            m_rightArrow.Visible = bArrowsVisible;
            m_rightArrow.Enabled = bArrowsVisible;
        }

        /// <summary>
        /// Applies a status change only when the given session is the one on the card; updates for
        /// any other session are ignored.
        /// </summary>
        public void UpdateCurrentSession(AsyncGameSession s, AsyncGameList.SessionStatus status)
        {
            if (m_sessionWidget != null && m_sessionWidget.Session == s)
            {
                m_sessionWidget.SetSession(s, status);
            }
        }

        /// <summary>
        /// When the session on the card ends, the first remaining session is shown, or
        /// NoSessionsFound.
        /// </summary>
        public void SessionFinished(AsyncGameSession s)
        {
            if (m_sessionWidget != null && m_sessionWidget.Session == s)
            {
                SelectFirstSession();
            }
        }

        /// <summary>
        /// Single entry point for state changes. It returns early when the state is unchanged, so
        /// the repeated calls from UpdateAfterTransition do not reset the timer and text every
        /// frame. It also returns while m_msgLabel is null, before Start has built the widgets,
        /// which covers static callers. Otherwise it rebuilds the message text and toggles card and
        /// label visibility.
        /// </summary>
        private void SetMsgState(MessageState msgState)
        {
            if (m_msgState == msgState || m_msgLabel == null)
                return;

            m_msgState = msgState;
            m_msgTimer = 0;
            m_msgLabel.Clear();
            UpdateLoadingVisible();

            // Message and card exclude each other: state None shows the card, and every other
            // state shows the text.
            m_msgLabel.Visible = (m_msgState != MessageState.None);
            m_sessionWidget.Visible = !m_msgLabel.Visible;

            // Display sign in messages
            m_signInLabel.Visible = (m_msgState == MessageState.SignInToLive || m_msgState == MessageState.SignInAsGold);
            m_playLabel.Visible = !m_signInLabel.Visible;
            
            // None has no case, so the cleared label stays empty for it.
            switch (m_msgState)
            {
                case MessageState.NoAsyncServerConnection:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_SERVERCONNECTFAIL);
                    break;
                case MessageState.ConnectingToAsyncServer:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_SERVERCONNECTING);
                    break;
                case MessageState.LoadingGames:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_LOADING);
                    break;
                case MessageState.Creating:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_CREATING);
                    break;
                case MessageState.CreateFailed:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_CREATEFAILED);
                    break;
                case MessageState.Leaving:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_LEAVING);
                    break;
                case MessageState.LeaveFailed:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_LEAVEFAILED);
                    break;
                case MessageState.Searching:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_SEARCHING);
                    break;
                case MessageState.SearchFailed:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_SEARCHFAILED);
                    break;
                case MessageState.Starting:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_STARTING);
                    break;
                case MessageState.StartFailed:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_STARTFAILED);
                    break;
                case MessageState.SendTurnFailed:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_ASYNC_SENDTURNFAILED);
                    break;
                case MessageState.SignInToLive:
                    // Both sign-in texts pass through UILabel.Xbox before they are shown.
                    m_msgLabel.AddText(UILabel.Xbox(TBS.Properties.AllResources.FE_NET_MSG_SIGNINLIVE));
                    break;
                case MessageState.SignInAsGold:
                    m_msgLabel.AddText(UILabel.Xbox(TBS.Properties.AllResources.FE_NET_MSG_SIGNINGOLD));
                    break;
                case MessageState.NoSessionsFound:
                    m_msgLabel.AddText(TBS.Properties.AllResources.FE_NET_MSG_NOASYNCSESSIONS);
                    break;
            }
            // The new text changes the label's size, so it is measured again and the spinner is
            // moved with the same formula as in OnGraphicsDeviceReset.
            m_msgLabel.CalcDisplay();
            m_loadingAnim.ScreenPosition = new Vector2(
                m_msgLabel.ResolutionAdjustedScreenPosition.X + m_msgLabel.ResolutionAdjustedScreenSize.X / 2 + 60,
                m_msgLabel.ResolutionAdjustedScreenPosition.Y - 10);
        }

        /// <summary>
        /// Opens the Parse login dialog for the first controller; this screen sees the result by
        /// polling IsParseSignedIn in UpdateAfterTransition.
        /// </summary>
        private void SignIn()
        {
            World.Instance.SoundManager.PlayInGameSound("2D_MenuSelect", (ScreenAsyncGameList)this);
            World.Instance.GameManager.AddDialog(DialogParseLogin.Create(Screen.GetFirstController()));
        }

        /// <summary>
        /// Same guards as SearchForGame, including the limit of 30 ongoing sessions. The Creating
        /// state is set before the move to the create screen, and the first signed-in gamer's
        /// player entry is set back to JOINED.
        /// </summary>
        private void CreateGame(int controllerIndex)
        {
            if (!m_createLabel.Enabled || IsActing())
            {
                base.PlaySound_Cancel();
            }
            else if (AsyncGameList.Instance.NumOngoingSessions >= 30)
            {
                World.Instance.GameManager.AddDialog(DialogAsyncMaxGames.Create(Screen.GetFirstController()));
            }
            else
            {
                SetMsgState(MessageState.Creating);

                base.PlaySound_Select();

                // make sure we're joined in case we're transitioned back to the
                // list from a match that was never started
                SignedInGamer active = World.Instance.GameManager.GetFirstSignedInGamer();
                
                if (active != null)
                {
                    // Only the entry for the first signed-in gamer is changed, and only when such
                    // a gamer and player both exist.
                    TBSPlayer player = TBSPlayerList.Instance.GetPlayerByGamer(active);
                    if (player != null)
                        player.State = TBSPlayer.PlayerState.JOINED;
                }

                // The create flow continues on the AsyncCreateGame screen; the static CreateGame
                // below starts the create and returns here.
                World.Instance.GameManager.MoveTo("AsyncCreateGame");
            }
        }

        /// <summary>
        /// Plays whatever session the card shows at the moment.
        /// </summary>
        private void PlayGame(int controllerIndex)
        {
            PlayGame(controllerIndex, m_sessionWidget.Session);
        }

        /// <summary>
        /// Public entry point for starting a session. The select sound plays before the checks, so
        /// a null session, or no signed-in gamers, still sounds a select and then does nothing.
        /// Otherwise it sets Starting when the widgets exist and asks the network manager for the
        /// session's messages; the work continues in OnGetPlaySession.
        /// </summary>
        public void PlayGame(int controllerIndex, AsyncGameSession s)
        {
            base.PlaySound_Select();

            if (s == null)
                return;

            if (SignedInGamer.SignedInGamers.Count <= 0)
            {
                return;
            }
            if (m_msgLabel != null)
            {
                SetMsgState(MessageState.Starting);
            }
            // Makes sure CustomData holds a start blob before the fetch; OnGetPlaySession refills
            // it.
            if (!(s.CustomData is TBSAsyncBlob_StartGame))
                s.CustomData = new TBSAsyncBlob_StartGame();
            ((NetAsyncGameManager)World.Instance.NetGameManager).GetAsyncMessages(s, OnGetPlaySession);
        }

        /// <summary>
        /// Callback of GetAsyncMessages; a null session means the fetch failed and ends in
        /// StartFailed. The local player is found by the list's Xuid, and not appearing in the
        /// session's players is also a start failure. An army value of -1 means this player has not
        /// picked yet, so army select comes first.
        /// </summary>
        private void OnGetPlaySession(AsyncGameSession s)
        {
            if (s != null)
            {
                TBSAsyncBlob_StartGame startData;
                if (s.CustomData is TBSAsyncBlob_StartGame)
                {
                    startData = (TBSAsyncBlob_StartGame)s.CustomData;
                }
                else
                {
                    startData = new TBSAsyncBlob_StartGame();
                    s.CustomData = startData;
                }
                // The blob is filled from the session's JSON string; it is created if CustomData
                // holds some other type.
                startData.ReadJSON(s.CustomDataString);

                // Matches the local identity against the session by Xuid, not by gamertag.
                AsyncPlayer player = s.GetPlayerByXuid(AsyncGameList.Instance.Xuid);
                if (player == null)
                {
                    SetMsgState(MessageState.StartFailed);
                    return;
                }

                // select the local player
                if (startData.GetPlayerArmy(player) == -1)
                {
                    // check if we need to move to army select first
                    StartArmySelect(s);
                }
                else
                {
                    StartGame(s);
                }
            }
            else
            {
                SetMsgState(MessageState.StartFailed);
            }
        }

        /// <summary>
        /// Sets ScreenPlayLevel's static settings from the start blob and opens the local army
        /// select screen. All armies are enabled first, then each army already taken in slots P1 to
        /// P4 is disabled; a negative slot value means not chosen and is skipped. Without a blob or
        /// a signed-in gamer it ends in StartFailed.
        /// </summary>
        private void StartArmySelect(AsyncGameSession s)
        {
            TBSAsyncBlob_StartGame startData = s != null ? s.CustomData as TBSAsyncBlob_StartGame : null;

            SignedInGamer signedInGamer = World.Instance.GameManager.GetFirstSignedInGamer();
            if (startData == null || signedInGamer == null)
            {
                SetMsgState(MessageState.StartFailed);
                return;
            }

            // Async games run with no round time limit, and the starting rice comes from the blob.
            ScreenPlayLevel.IsAsyncGame = true;
            ScreenPlayLevel.NumArmies = startData.NumArmies;
            ScreenPlayLevel.Game = (ScreenPlayLevel.GameType)startData.GameType;
            ScreenPlayLevel.TimeLimit = ScreenPlayLevel.RoundTime.None;
            ScreenPlayLevel.StartingRice = startData.StartingRice;
            ScreenArmySelect.EnableArmies();
            // For example, P1Army 2 and P2Army -1 disable only army 2.
            if (startData.P1Army >= 0)
                ScreenArmySelect.DisableArmy(startData.P1Army);
            if (startData.P2Army >= 0)
                ScreenArmySelect.DisableArmy(startData.P2Army);
            if (startData.P3Army >= 0)
                ScreenArmySelect.DisableArmy(startData.P3Army);
            if (startData.P4Army >= 0)
                ScreenArmySelect.DisableArmy(startData.P4Army);

            TBSPlayer player = TBSPlayerList.Instance.GetPlayerByGamer(signedInGamer);
            if (player != null)
            {
                player.State = TBSPlayer.PlayerState.JOINED;
            }

            World.Instance.GameManager.MoveTo("LocalArmySelect");
        }

        /// <summary>
        /// Second half of starting, also reached through the static PlayGame. It needs a start blob
        /// and a signed-in gamer, then fetches the session again by id so OnPlayGetSession checks
        /// its latest state.
        /// </summary>
        public void StartGame(AsyncGameSession s)
        {
            TBSAsyncBlob_StartGame startData = s != null ? s.CustomData as TBSAsyncBlob_StartGame : null;

            SignedInGamer signedInGamer = World.Instance.GameManager.GetFirstSignedInGamer();
            if (startData == null || signedInGamer == null)
            {
                SetMsgState(MessageState.StartFailed);
                return;
            }

            ((NetAsyncGameManager)World.Instance.NetGameManager).GetSession(s.SessionId, OnPlayGetSession);
        }

        /// <summary>
        /// Last step of starting. After UpdateSessionState the session must still hold a start blob
        /// and be at PlayTurn; otherwise StartFailed is shown. A turn taken elsewhere in the
        /// meantime is one way to fail this check.
        /// </summary>
        private void OnPlayGetSession(AsyncGameSession s)
        {
            TBSAsyncBlob_StartGame startData = s != null ? s.CustomData as TBSAsyncBlob_StartGame : null;

            AsyncGameList.Instance.UpdateSessionState(s);
            if (startData == null || 
                AsyncGameList.Instance.GetSessionStatus(s) != AsyncGameList.SessionStatus.PlayTurn)
            {
                SetMsgState(MessageState.StartFailed);
                return;
            }
            
            // determine if this local player is still confirmed
            TBSPlayer player = TBSPlayerList.Instance.GetFirstLocalPlayer();
            // With no local player entry, the player is looked up by the first signed-in gamer's
            // gamertag, passing true.
            if (player == null)
            {
                SignedInGamer signedInGamer = World.Instance.GameManager.GetFirstSignedInGamer();
                player = TBSPlayerList.Instance.GetPlayerByGamertag(signedInGamer.Gamertag, true);
            }

            AsyncPlayer confirmedPlayer = s.GetPlayerByXuid(AsyncGameList.Instance.Xuid);
            // Both the local TBSPlayer and the session's entry for this Xuid are needed; if either
            // is missing, the code falls through to StartFailed below.
            if (player != null && confirmedPlayer != null)
            {
                int playerArmy = startData.GetPlayerArmy(confirmedPlayer);
                int playerTeam = startData.GetPlayerTeam(confirmedPlayer);
                bool isArmySelected = (playerArmy >= 0);

                // The player is marked CONFIRMED in both cases below; only the source of army and
                // team differs.
                player.State = TBSPlayer.PlayerState.CONFIRMED;

                // if the player has been confirmed, then use those values from the async game
                // otherwise, keep the local army selection
                if (isArmySelected)
                {
                    player.Army = playerArmy;
                    player.Team = playerTeam;
                }
                else
                {
                    // Only values other than -1 are written into the blob; -1 means no local
                    // choice and leaves the blob as it is.
                    if (player.Army != -1)
                        startData.SetPlayerArmy(confirmedPlayer, player.Army);
                    if (player.Team != -1)
                        startData.SetPlayerTeam(confirmedPlayer, player.Team);
                }

                // These level statics and the turn log are set up for this session before any load
                // begins.
                ScreenPlayLevel.IsAsyncGame = true;
                ScreenPlayLevel.Game = (ScreenPlayLevel.GameType)startData.GameType;
                ScreenPlayLevel.TimeLimit = ScreenPlayLevel.RoundTime.None;
                ScreenPlayLevel.NumArmies = startData.NumArmies;
                AsyncTurnLog.Instance.InitGame(s);

                // Example: a player who has just picked an army locally has no army in the blob,
                // so isArmySelected is false and the plain map loads even when turns exist.
                // Otherwise the cloud save named from the session id and the player's Xuid is
                // loaded.
                if (startData.LastTurnMapPos < 0 || !isArmySelected)
                {
                    // no turn logs yet, so just load the map...
                    TBSGameManager.LoadMap(startData.MapFileName);
                }
                else
                {
                    // load the sessions' savegame file
                    string filename = ((TBSGameManager)World.Instance.GameManager).GetAsyncSaveFileName(s.SessionId, confirmedPlayer.Xuid);
                    TBSGameManager.LoadGameFromCloud(filename, false);
                }

                // Success returns here and leaves the Starting state on; the level load takes over
                // from this point.
                return;
            }

            SetMsgState(MessageState.StartFailed);
        }

        private void LoadLocalGame(string name)
        {

        }
        #endregion

        #region touch input
        /// <summary>
        /// A release acts as a left click at its position unless it ends a drag.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (m_bScrollingMapList)
            {
                return false;
            }
            else
            {
                return MouseDownEvent(screenCoordinates, InputManager.MouseButton.Left);
            }
        }

        /// <summary>
        /// The single-touch gesture callbacks report handled without acting; swipes are handled in
        /// TouchGestureEvent.
        /// </summary>
        public override bool TouchGestureDownEvent(AngelXNA.Input.GestureManager.Touch touch)
        {
            return true;
        }

        public override bool TouchGestureMotionEvent(AngelXNA.Input.GestureManager.Touch touch)
        {
            return true;
        }

        public override bool TouchGestureUpEvent(AngelXNA.Input.GestureManager.Touch touch)
        {
            return true;
        }

        /// <summary>
        /// Handles horizontal swipes on the card using only the first touch. A touch lower than the
        /// top of the search button, in the button row, snaps the card back and is not consumed, so
        /// the buttons still receive it.
        /// </summary>
        public override bool TouchGestureEvent(GestureManager.Touch[] touches)
        {
            if (touches.Length < 1)
            {
                return false;
            }
            // During a drag the card follows the finger horizontally, only when a previous session
            // exists; the drag flag is set either way.
            if (touches[0].type == GestureManager.Touch.Type.Drag)
            {
                if (touches[0].curPos.Y > this.m_searchLabel.ResolutionAdjustedScreenBoundingBox.Min.Y)
                {
                    m_sessionWidget.SetPos(SESSION_WIDGET_SCREENPOS);
                    return false;
                }
                // For example, a finger 80 units right of where it started puts the card's x at
                // 250 before scaling.
                if (AsyncGameList.Instance.GetPrevSessionIndex(m_curSessionIndex) >= 0)
                {
                    m_sessionMoveTo.ShouldStep = false;
                    m_sessionWidget.SetPos(new Vector2(SESSION_WIDGET_SCREENPOS.X + (touches[0].curPos.X - touches[0].origin.X),
                                              SESSION_WIDGET_SCREENPOS.Y));
                }
                m_bScrollingMapList = true;
                return true;
            }
            else if (touches[0].type == GestureManager.Touch.Type.DragDone)
            {
                // The drag is over: any slide is cancelled and the drag flag is cleared before the
                // swipe is judged.
                m_sessionMoveTo.ShouldStep = false;
                m_bScrollingMapList = false;
                if (touches[0].curPos.Y > this.m_searchLabel.ResolutionAdjustedScreenBoundingBox.Min.Y)
                {
                    m_sessionWidget.SetPos(SESSION_WIDGET_SCREENPOS);
                    return false;
                }
                // The threshold is GestureManager.DragLength times MainActivity.ScreenScale. PrevX
                // ends up equal to the drag origin, so both tests measure the total horizontal
                // distance from the origin. With a threshold of 40, ending 60 left of the origin
                // shows the next session, while ending 20 left snaps the card back.
                float YOffsetForFailingTouch = 1.0f;
                float PrevX = touches[0].lastPos.X;
                PrevX = touches[0].origin.X;
                YOffsetForFailingTouch = GestureManager.DragLength * skullsoftheshogun.droid.MainActivity.ScreenScale;
                if ((touches[0].curPos.X - touches[0].origin.X) < 0 && (touches[0].curPos.X - PrevX) <= -YOffsetForFailingTouch)
                {
                    // The card is put a full base-window width to the right and slides back to
                    // rest over 0.2 seconds, so the next session enters from the right; the
                    // mirrored branch below enters from the left.
                    Vector2 nextScreenPos = new Vector2(UIWidget.BaseWindowWidth, SESSION_WIDGET_SCREENPOS.Y);
                    m_sessionWidget.SetPos(nextScreenPos);
                    m_sessionMoveTo.Start(nextScreenPos, SESSION_WIDGET_SCREENPOS, 0.2f, true);
                    this.NextSession();
                }
                else if ((touches[0].curPos.X - touches[0].origin.X) > 0 && (touches[0].curPos.X - PrevX) >= YOffsetForFailingTouch)
                {
                    Vector2 prevScreenPos = new Vector2(-UIWidget.BaseWindowWidth, SESSION_WIDGET_SCREENPOS.Y);
                    m_sessionWidget.SetPos(prevScreenPos);
                    m_sessionMoveTo.Start(prevScreenPos, SESSION_WIDGET_SCREENPOS, 0.2f, true);
                    this.PrevSession();
                }
                else
                {
                    m_sessionWidget.SetPos(SESSION_WIDGET_SCREENPOS);
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Raw touch down and motion are not consumed; taps arrive through TouchUpEvent and swipes
        /// through the gesture path.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        /// <summary>
        /// Hit-tests a left click against the buttons in a fixed order: sign-in, play, create,
        /// search, leave, back. The first hit wins. Play, create, search and leave must be enabled
        /// to be hit, while back is left to Back's own check. A sign-in hit is also passed on to
        /// the base class; every other hit is consumed.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled)
            {
                return false;
            }

            if (button == InputManager.MouseButton.Left)
            {
                if (m_signInLabel.Visible)
                {
                    BoundingBox2D signInPos = m_signInLabel.ResolutionAdjustedScreenBoundingBox;
                    if (signInPos.Contains(screenCoordinates))
                    {
                        SignIn();
                        return base.MouseDownEvent(screenCoordinates, button);
                    }
                }
            
                if (m_playLabel.Enabled)
                {
                    BoundingBox2D playPos = m_playLabel.ResolutionAdjustedScreenBoundingBox;
                    if (playPos.Contains(screenCoordinates))
                    {
                        PlayGame((int)Screen.GetFirstController());
                        return true;
                    }
                }
                if (m_createLabel.Enabled)
                {
                    BoundingBox2D createPos = m_createLabel.ResolutionAdjustedScreenBoundingBox;
                    if (createPos.Contains(screenCoordinates))
                    {
                        // The click goes through the keyboard handler, so it gets controller index
                        // -1 and the same guards as a key press.
                        OnCreateGameKeyDown(this, Keys.Space);
                        return true;
                    }
                }
                if (m_searchLabel.Enabled)
                {
                    BoundingBox2D searchPos = m_searchLabel.ResolutionAdjustedScreenBoundingBox;
                    if (searchPos.Contains(screenCoordinates))
                    {
                        OnSearchKeyDown(this, Keys.Y);
                        return true;
                    }
                }

                if (m_leaveLabel.Enabled)
                {
                    BoundingBox2D searchPos = m_leaveLabel.ResolutionAdjustedScreenBoundingBox;
                    if (searchPos.Contains(screenCoordinates))
                    {
                        // Leave goes through the gamepad handler as the first controller, so the
                        // session check and the confirm dialog apply as for the Back button.
                        OnLeaveGameButtonDown(this, InputManager.GamePadButton.Back, (int)Screen.GetFirstController());
                        return true;
                    }
                }
                // The back prompt is hit-tested without an enabled check here; Back itself ignores
                // the press while starting.
                if (m_backLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    Back();
                    return true;
                }
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }
        #endregion

        #region static functions
        /// <summary>
        /// Starts a create on AsyncGameList unless one is already running, demotes every CONFIRMED
        /// player to JOINED, and moves to this screen. Start then sees Status CreateGame and shows
        /// Creating or CreateFailed.
        /// </summary>
        public static void CreateGame()
        {
            if (AsyncGameList.Instance.Status == AsyncGameList.ListStatus.CreateGame)
                return;

            AsyncGameList.Instance.CreateGame();
            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; i++)
            {
                TBSPlayer player = TBSPlayerList.Instance.Players[i];
                if (player != null && player.State == TBSPlayer.PlayerState.CONFIRMED)
                    player.State = TBSPlayer.PlayerState.JOINED;
            }

            World.Instance.GameManager.MoveTo("AsyncGameList");
        }

        /// <summary>
        /// Starts the session on the registered list screen's card through StartGame. With no
        /// screen, or no session on the card, nothing is started, and StartFailed is set only when
        /// the screen exists.
        /// </summary>
        public static void PlayGame()
        {
            ScreenAsyncGameList agl = World.Instance.GameManager.GetScreen("AsyncGameList") as ScreenAsyncGameList;

            AsyncGameSession session = null;
            
            if (agl != null && agl.m_sessionWidget != null && agl.m_sessionWidget.Session != null)
            {
                session = agl.m_sessionWidget.Session;
            }
            
            if (session == null)
            {
                if (agl != null)
                    agl.SetMsgState(MessageState.StartFailed);
				return;
			}
			
			agl.StartGame(agl.m_sessionWidget.Session);
		}

        /// <summary>
        /// Session on the registered list screen's card, or null when there is no screen or no
        /// card.
        /// </summary>
        public static AsyncGameSession GetSession()
        {
            ScreenAsyncGameList agl = World.Instance.GameManager.GetScreen("AsyncGameList") as ScreenAsyncGameList;
            if (agl != null && agl.m_sessionWidget != null)
                return agl.m_sessionWidget.Session;
            return null;
        }

        /// <summary>
        /// Builds display strings for the other players in s. In TeamDeathMatch, and only when the
        /// local player has a team of 0 or more, roster members on the local team go to teammates,
        /// each followed by CRLF. Every other non-local member goes to opponents, separated by
        /// CRLF. Invited gamertags not yet in the roster are added to opponents in gray tags.
        /// Example: local team 0, A team 0, B team 1, invited C not joined gives teammates "A\r\n"
        /// and opponents "B\r\n&lt;gray&gt;C&lt;/gray&gt;".
        /// </summary>
        public static void GetOtherGamertags(AsyncGameSession s, out string opponents, out string teammates)
        {
            opponents = "";
            teammates = "";
            if (s == null || s.Roster == null)
                return;
            
			// first stays true while opponents is empty, so a separator only goes between two
			// names.
			bool first = true;
			
			TBSAsyncBlob_StartGame startData = s.CustomData as TBSAsyncBlob_StartGame;
			
			bool teams = startData != null ? startData.GameType == (int)ScreenPlayLevel.GameType.TeamDeathMatch : false;
				
			AsyncPlayer player = s.GetPlayerByXuid(AsyncGameList.Instance.Xuid);
			// Without a blob the local team is -1, which turns team splitting off.
			int localteam = startData != null ? startData.GetPlayerTeam(player) : -1;
			
			if (localteam < 0)
				teams = false;
				
			for (int i = 0; i < s.Roster.Count; i++)
			{
                if (s.Roster[i].Xuid != AsyncGameList.Instance.Xuid)
				{
			        if (teams)
					{
						int team = startData.GetPlayerTeam(s.Roster[i]);
						
						if (localteam == team)
						{
							teammates += s.Roster[i].Gamertag + "\r\n";
							
							continue;
						}
					}
						
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        opponents += "\r\n";
                    }
                    opponents += s.Roster[i].Gamertag;
                }
            }
            // Each of the three invite slots is checked against the roster by gamertag, so an
            // invitee who has joined is listed once, from the roster.
            if (startData != null)
            {
                if (!string.IsNullOrEmpty(startData.InvitedGamertag1) && s.GetPlayerByGamertag(startData.InvitedGamertag1) == null)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        opponents += "\r\n";
                    }
                    opponents += "<gray>" + startData.InvitedGamertag1 + "</gray>";
                }
                if (!string.IsNullOrEmpty(startData.InvitedGamertag2) && s.GetPlayerByGamertag(startData.InvitedGamertag2) == null)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        opponents += "\r\n";
                    }
                    opponents += "<gray>" + startData.InvitedGamertag2 + "</gray>";
                }
                if (!string.IsNullOrEmpty(startData.InvitedGamertag3) && s.GetPlayerByGamertag(startData.InvitedGamertag3) == null)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        opponents += "\r\n";
                    }
                    opponents += "<gray>" + startData.InvitedGamertag3 + "</gray>";
                }
            }
        }

        /// <summary>
        /// Same selection as GetOtherGamertags, but teammates are dropped rather than returned, and
        /// invited names carry no gray tags.
        /// </summary>
        public static void GetEnemyGamertagsNoFormat(AsyncGameSession s, out string opponents)
        {
            opponents = "";
            if (s == null || s.Roster == null)
                return;

            bool first = true;

            TBSAsyncBlob_StartGame startData = s.CustomData as TBSAsyncBlob_StartGame;

            bool teams = startData != null ? startData.GameType == (int)ScreenPlayLevel.GameType.TeamDeathMatch : false;

            AsyncPlayer player = s.GetPlayerByXuid(AsyncGameList.Instance.Xuid);
            int localteam = startData != null ? startData.GetPlayerTeam(player) : -1;

            if (localteam < 0)
                teams = false;

            for (int i = 0; i < s.Roster.Count; i++)
            {
                if (s.Roster[i].Xuid != AsyncGameList.Instance.Xuid)
                {
                    if (teams)
                    {
                        int team = startData.GetPlayerTeam(s.Roster[i]);

                        if (localteam == team)
                        {                            
                            continue;
                        }
                    }

                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        opponents += "\r\n";
                    }
                    opponents += s.Roster[i].Gamertag;
                }
            }
            if (startData != null)
            {
                if (!string.IsNullOrEmpty(startData.InvitedGamertag1) && s.GetPlayerByGamertag(startData.InvitedGamertag1) == null)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        opponents += "\r\n";
                    }
                    opponents += startData.InvitedGamertag1;
                }
                if (!string.IsNullOrEmpty(startData.InvitedGamertag2) && s.GetPlayerByGamertag(startData.InvitedGamertag2) == null)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        opponents += "\r\n";
                    }
                    opponents += startData.InvitedGamertag2;
                }
                if (!string.IsNullOrEmpty(startData.InvitedGamertag3) && s.GetPlayerByGamertag(startData.InvitedGamertag3) == null)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        opponents += "\r\n";
                    }
                    opponents += startData.InvitedGamertag3;
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Card for one session: map image and name, opponents, teammates, a VS label, the last
        /// update time, status text and an index counter. SetSession fills it, and SetPos sizes and
        /// places it for the current window.
        /// </summary>
        private class SessionWidget : UIWidget
        {
            private UILabel m_mapName = null;
            private UILabel m_enemies = null;
            private UILabel m_teammates = null;
            private UILabel m_date = null;
            private UILabel m_status = null;
            private UILabel m_vs = null;
            private UILabel m_counter = null;
            /// <summary>
            /// True when there are no opponents; it keeps the VS label hidden even while the card
            /// is shown.
            /// </summary>
            private bool m_bDisableVS = true;

            internal MapSelectImage m_mapImg = null;

            private AsyncGameSession m_session = null;
            public AsyncGameSession Session
            {
                get { return m_session; }
            }

            /// <summary>
            /// When the card is shown, VS is forced hidden if there are no opponents to set it
            /// against.
            /// </summary>
            public override bool Visible
            {
                get
                {
                    return base.Visible;
                }

                set
                {
                    base.Visible = value;
                    if (value && m_bDisableVS)
                    {
                        m_vs.Visible = false;
                    }
                }
            }
            
            /// <summary>
            /// Builds and docks the child labels; the offsets set here are replaced in
            /// AddedToWorld.
            /// </summary>
            public SessionWidget()
            {
                m_mapName = new UILabel();
                m_mapName.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;

                m_enemies = new UILabel();
                m_enemies.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Right;

                m_teammates = new UILabel();
                m_teammates.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;

                m_date = new UILabel();
                m_date.FontName = "ShowcardGothicUIMed";
                m_date.LineSpacing = -8;

                m_status = new UILabel();
                m_status.FontName = "ShowcardGothicUIBigger";

                m_vs = new UILabel();
                m_vs.FontName = "ShowcardGothicUIBigger";
                m_vs.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
                m_vs.AddText(TBS.Properties.AllResources.UI_SCROLL_VS);
                m_vs.Visible = false;
                
                m_counter = new UILabel();
                m_counter.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Right;

                m_mapImg = new MapSelectImage();
                m_mapImg.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                m_mapImg.MapIndex = -1;

                m_mapName.FontName = "ShowcardGothicUIBig";
                m_counter.FontName = "ShowcardGothicUIBig";
                m_date.FontName = "ShowcardGothicUIMed";
                m_enemies.FontName = "ShowcardGothicUIBig";
                m_teammates.FontName = "ShowcardGothicUIBig";
                AddChild(m_mapImg);
                AddChild(m_mapName);
                AddChild(m_enemies);
                AddChild(m_teammates);
                AddChild(m_vs);
                AddChild(m_date);
                AddChild(m_status);
                AddChild(m_counter);

                m_mapName.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                m_mapImg.BaseResolutionAdjustSize = BaseResolutionAdjust.None;
                m_mapImg.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                m_vs.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                m_enemies.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                m_teammates.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                m_date.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                m_status.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                m_mapImg.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                m_counter.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                this.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;

                m_mapName.ClientDock = ClientDockType.BottomCenter;
                m_mapName.ClientPosition = new Vector2(0, -13);
                m_vs.ClientDock = ClientDockType.TopRight;
                m_vs.ClientPosition = new Vector2(-240, 5);
                m_enemies.ClientDock = ClientDockType.TopRight;
                m_enemies.ClientPosition = new Vector2(0, 55);
                m_teammates.ClientPosition = new Vector2(5, 55);
                m_date.ClientDock = ClientDockType.BottomLeft;
                m_date.ClientPosition = new Vector2(15, -80);
                m_status.ClientPosition = new Vector2(5, 5);
                m_mapImg.ClientDock = ClientDockType.TopCenter;
                m_counter.ClientDock = ClientDockType.BottomRight;
                m_counter.ClientPosition = new Vector2(0, -10);
            }

            /// <summary>
            /// Each time the card enters the world the child offsets are set again. They are
            /// roughly doubled when MainActivity.HighRes is set, for example map name x 160 becomes
            /// 320, and the card is then placed at rest.
            /// </summary>
            public override void AddedToWorld()
            {
                base.AddedToWorld();

                m_mapName.ClientPosition = new Vector2(160, -10);
                m_vs.ClientPosition = new Vector2(-200, 0);
                m_enemies.ClientPosition = new Vector2(0, 50);
                m_teammates.ClientPosition = new Vector2(0, 50);
                m_date.ClientPosition = new Vector2(30, -135);
                m_status.ClientPosition = new Vector2(25, 0);
                m_mapImg.ScreenSize = new Vector2(200, 105);
                m_mapImg.ClientPosition = new Vector2(130, 35);
                m_counter.ClientPosition = new Vector2(30, -10);

                if (skullsoftheshogun.droid.MainActivity.HighRes)
                {
                    m_mapName.ClientPosition = new Vector2(320, -20);
                    m_vs.ClientPosition = new Vector2(-420, 0);
                    m_enemies.ClientPosition = new Vector2(0, 100);
                    m_teammates.ClientPosition = new Vector2(0, 100);
                    m_date.ClientPosition = new Vector2(70, -270);
                    m_mapImg.ScreenSize = new Vector2(180, 95);
                    m_counter.ClientPosition = new Vector2(60, -20);

                }
                SetPos(SESSION_WIDGET_SCREENPOS);
            }

            /// <summary>
            /// Converts a base-resolution position to window pixels. On windows taller than 16:9
            /// (height/width above 0.5625), Y gets half the extra aspect times BaseWindowHeight
            /// added. A 1280x800 window has aspect 0.625, so Y gains 0.03125 times BaseWindowHeight
            /// before it is scaled by the height ratio. The card's width is the base width minus
            /// 360, scaled by the width ratio.
            /// </summary>
            public void SetPos(Vector2 pos)
            {
                float screenAspect = World.Instance.Camera.WindowHeight /
                    (float)World.Instance.Camera.WindowWidth;
                float designedAspect = 0.5625f;
                float aspectcorrect = 0;
                if (screenAspect > designedAspect)
                {
                    aspectcorrect = (screenAspect - designedAspect) * 0.5f *
                        UIWidget.BaseWindowHeight;
                }

                float heightRatio = World.Instance.Camera.WindowHeight /
                (float)UIWidget.BaseWindowHeight;
                // desiredWidth is the window width times 0.5625, the 16:9 height for that width
                // (720 for 1280); divided by BaseWindowHeight, it scales the card height of 290.
                float desiredWidth = World.Instance.Camera.WindowWidth * designedAspect;
                float desiredAspect = desiredWidth / UIWidget.BaseWindowHeight;

                float widthRatio = World.Instance.Camera.WindowWidth /
                    (float)UIWidget.BaseWindowWidth;

                this.ScreenSize = new Vector2((UIWidget.BaseWindowWidth - 360) * widthRatio, 290 * desiredAspect);
                this.ScreenPosition = new Vector2(pos.X * widthRatio, (pos.Y + aspectcorrect) * heightRatio);

                // The map image takes the card height minus 90 and a 16:9 width, so 180 high gives
                // 320 wide. It is centred by moving it left half its width and placed 50 down;
                // HighRes shrinks it to 80% and places it 100 down.
                float imgHeight = this.ResolutionAdjustedScreenSize.Y - 90;

                m_mapImg.ScreenSize = new Vector2(imgHeight / designedAspect, imgHeight);
                m_mapImg.ClientPosition = new Vector2(m_mapImg.ResolutionAdjustedScreenSize.X * -0.5f, 50);

                if (skullsoftheshogun.droid.MainActivity.HighRes)
                {
                    m_mapImg.ScreenSize *= 0.8f;
                    m_mapImg.ClientPosition = new Vector2(m_mapImg.ResolutionAdjustedScreenSize.X * -0.5f, 100);
                }
            }

            public override void OnGraphicsDeviceReset()
            {
                base.OnGraphicsDeviceReset();
                SetPos(SESSION_WIDGET_SCREENPOS);
            }

            /// <summary>
            /// Replaces everything shown with session s and its status. The lock on the widget
            /// serialises SetSession calls made at the same time. A null s leaves every label
            /// empty, the map image at index -1 and VS hidden.
            /// </summary>
            public void SetSession(AsyncGameSession s, AsyncGameList.SessionStatus status)
            {
                lock (this)
                {
                    m_session = s;
                    m_mapName.Clear();
                    m_mapImg.MapIndex = -1;
                    m_date.Clear();

                    m_status.Clear();
                    m_status.Bounce = false;
                    m_enemies.Clear();
                    m_teammates.Clear();
                    m_counter.Clear();

                    if (s == null)
                    {
                        m_bDisableVS = true;
                        m_vs.Visible = false;
                        return;
                    }

                    // determine the no./total of the current session index
                    int currentSession = 0;
                    int totalSessions = 0;
                    // The counter reads like "2/5", from the position and total that
                    // GetViewSessionIndex reports for s.
                    AsyncGameList.Instance.GetViewSessionIndex(s, out currentSession, out totalSessions);
                    m_counter.AddText(currentSession.ToString() + "/" + totalSessions.ToString());

                    string opponents;
                    string teammates;
                    ScreenAsyncGameList.GetOtherGamertags(s, out opponents, out teammates);

                    // VS shows only when there is at least one opponent and the card itself is
                    // visible.
                    m_bDisableVS = opponents.Length <= 0;
                    m_vs.Visible = (Visible && !m_bDisableVS);

                    m_enemies.AddText(opponents);
                    m_teammates.AddText(teammates);

                    m_date.AddText(TBS.Properties.AllResources.FE_ASYNGAMELIST_COL_LASTUPDATE + "\r\n");
                    // LastModified is converted to local time and shown as a date and a time on
                    // separate lines under the heading.
                    DateTime lastModified = s.LastModified.ToLocalTime();
                    m_date.AddText(lastModified.ToShortDateString() + "\r\n" + lastModified.ToShortTimeString());

                    m_status.AddText(GetSessionStatusString(status));
                    // A session waiting on the local player bounces in white; other statuses are
                    // drawn in light gray (212, 212, 212).
                    if (status == AsyncGameList.SessionStatus.PlayTurn)
                    {
                        m_status.Bounce = true;
                        m_status.BounceCurveX = TBSGameManager.UITextBounceCurveX;
                        m_status.BounceCurveY = TBSGameManager.UITextBounceCurveX;
                        m_status.Color = Color.White;
                    }
                    else
                    {
                        m_status.Color = new Color(212, 212, 212, 255);
                    }

                    // DisplayName is matched against the 2-, 3- and 4-player map lists in that
                    // order. The first match sets the name and image; with no match both stay
                    // empty.
                    if (!SetMapData(OptionSelectorMapList.s_2pMaps, s.DisplayName))
                    {
                        if (!SetMapData(OptionSelectorMapList.s_3pMaps, s.DisplayName))
                        {
                            SetMapData(OptionSelectorMapList.s_4pMaps, s.DisplayName);
                        }
                    }
                }
            }

            public override void Render(Camera aCamera, GraphicsDevice aDevice)
            {

            }

            /// <summary>
            /// Compares mapName with each entry's m_mapFile, ordinal and case-insensitive, and
            /// returns on the first match; a null list counts as no match.
            /// </summary>
            private bool SetMapData(OptionSelectorMapList.MapData[] maps, string mapName)
            {
                if (maps == null)
                {
                    return false;
                }

                for (int x = 0; x < maps.Length; ++x)
                {
                    if (0 == string.Compare(maps[x].m_mapFile, mapName, StringComparison.OrdinalIgnoreCase))
                    {
                        m_mapName.AddText(maps[x].m_desc);
                        m_mapImg.MapIndex = maps[x].m_imgIndex;
                        return true;
                    }
                }
                return false;
            }
        }
        
        /// <summary>
        /// Tappable arrow that steps the session list. Its animation state machine has idle,
        /// pressed, released, valid and invalid states; released and valid return to idle when
        /// done.
        /// </summary>
        public class SessionListArrow : MobileButton
        {
            private bool m_bMoveForward = false;

            public SessionListArrow(bool bMoveForward)
            {
                this.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                this.ClientDock = ClientDockType.TopLeft;
                m_bMoveForward = bMoveForward;
                this.OnRelease += new EventHandler<EventArgs>(Press);

                AnimState toIdle = new AnimState_PlayCustom("AsyncListArrow_Idle");
                this.m_animSM.AddDefaultState("idle", toIdle);

                AnimState toPressed = new AnimState_PlayCustomHold("AsyncListArrow_Pressed");
                this.m_animSM.AddState("pressed", toPressed);

                AnimState toReleased = new AnimState_PlayCustom("AsyncListArrow_Released");
                toReleased.NextStateName = "idle";
                this.m_animSM.AddState("released", toReleased);

                AnimState toValidate = new AnimState_PlayCustom("AsyncListArrow_Idle");
                toValidate.NextStateName = "idle";
                this.m_animSM.AddState("valid", toValidate);

                AnimState toInvalidate = new AnimState_PlayCustomHold("AsyncList_Invalid");
                this.m_animSM.AddState("invalid", toInvalidate);

                BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;
                // The forward arrow gets width -50 and the backward one 50, both 150 high,
                // adjusted by X and Y.
                this.ScreenSize = new Vector2(bMoveForward ? -50 : 50, 150);

                m_objectSpace = ObjectSpace.SCREEN_SPACE;
            }

            /// <summary>
            /// Positions in base units: the forward arrow at x 1130, the backward one at x 140,
            /// both at y 275.
            /// </summary>
            public override void OnGraphicsDeviceReset()
            {
                base.OnGraphicsDeviceReset();
                this.ScreenPosition = new Vector2(m_bMoveForward ? 1130 : 140, 275);
            }

            /// <summary>
            /// Runs on release. It acts only when the current screen is the async list and is
            /// enabled; like the stick, it cancels any slide and snaps the card before stepping.
            /// </summary>
            void Press(object sender, EventArgs e)
            {
                ScreenAsyncGameList screen = World.Instance.GameManager.GetCurrentScreen() as ScreenAsyncGameList;

                if (screen == null || !screen.Enabled)
                {
                    return;
                }
                screen.m_sessionMoveTo.ShouldStep = false;
                screen.m_sessionWidget.SetPos(SESSION_WIDGET_SCREENPOS);
                if (this.m_bMoveForward)
                {
                    screen.NextSession();
                }
                else
                {
                    screen.PrevSession();
                }

                return;
            }

            public override void OrientationChanged(object sender, EventArgs e)
            {
            }

            /// <summary>
            /// Enlarges the touch target by 100 on each side horizontally and 50 vertically, so a
            /// 50x150 arrow gets a 250x250 target.
            /// </summary>
            public override BoundingBox2D GetTouchBoundingBox()
            {
                BoundingBox2D outbox = this.ResolutionAdjustedScreenBoundingBox;
                outbox.Min.X -= 100;
                outbox.Min.Y -= 50;
                outbox.Max.X += 100;
                outbox.Max.Y += 50;
                return outbox;
            }
        }

        /// <summary>
        /// Confirmation dialog for leaving the session on the card. Create reuses one static
        /// instance and sets its PlayerIndex to the first controller on each call.
        /// </summary>
        private class DialogLeaveAsyncGame : DialogConfirm
        {
            private static DialogLeaveAsyncGame s_instance;
            public static DialogLeaveAsyncGame Create()
            {
                if (s_instance == null)
                {
                    s_instance = new DialogLeaveAsyncGame();
                }
                s_instance.PlayerIndex = Screen.GetFirstController();
                return s_instance;
            }

            protected DialogLeaveAsyncGame() : base(TBS.Properties.AllResources.DLG_LEAVEASYNCGAME,
                TBS.Properties.AllResources.DLG_CONFIRM, TBS.Properties.AllResources.DLG_CANCEL)
            {
                SetBackground("UI\\dialogue_confirm", 90, 60);
                TextColor_Highlight = TBSGameManager.DlgText_Selected;
                TextColor_Normal = TBSGameManager.DlgText_Normal;
                DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
                DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
                HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
                HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
                SoundCue_Select = "2D_MenuSelect";
                SoundCue_Highlight = "2D_MenuHighlight";
                SoundCue_Cancel = "2D_MenuCancel";
                SoundCue_Start = "UI_Dialog_Enter";
                SoundCue_Stop = "UI_Dialog_Exit";
                FontName = "ShowcardGothicTitle";
            }
            /// <summary>
            /// Needs the list as the current screen, a signed-in gamer and a session on the card.
            /// It then sets Leaving and asks AsyncGameList to leave; UpdateAfterTransition watches
            /// for LeaveFailed or a status change.
            /// </summary>
            protected override void OnConfirm()
            {
                ScreenAsyncGameList screen = World.Instance.GameManager.GetCurrentScreen() as ScreenAsyncGameList;
                SignedInGamer signedInGamer = World.Instance.GameManager.GetFirstSignedInGamer();
                if (screen == null || signedInGamer == null)
                {
                    return;
                }
                AsyncGameSession s = screen.m_sessionWidget.Session;
                if (s == null)
                {
                    return;
                }
                screen.SetMsgState(MessageState.Leaving);
                AsyncGameList.Instance.LeaveSession(s);
            }
        }
    }
}
