/*
 * Lets the host pick match settings (game type, army count, private slots, round time, starting
 * rice, map) and then either joins an existing session that fits them or creates a new one. Start
 * builds the widgets once, StartAfterTransition puts them in the world and binds input, and
 * StopHavingTransitioned removes both. Pressing start runs StartCreateProcess, which copies the
 * choices into ScreenPlayLevel through Setup and starts a NetGameSearch filtered by those choices.
 * If that search fails, a looser search runs, and if that also fails CreateGame makes a new
 * session on a thread-pool thread. A found session is joined through BeginJoin, EndJoin and
 * CheckHostJoin. Every path ends by setting m_msgState to Created or CreateFailed, and
 * UpdateAfterTransition polls that field each frame to move on or show the error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using StorageSystem = System;
using FarseerPhysics.Dynamics;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.Net;
using AngelXNA.Util;
using AngelXNA.UI;
using ManagedSteam;
using TBS.Properties;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    /// <summary>
    /// Input handlers check m_bTransitionFinished from the base screen, so presses made during the
    /// screen transition are dropped.
    /// </summary>
    public class ScreenNetCreateGame : ScreenWaitForTransition
    {
        /// <summary>
        /// Option widgets are built on the first Start only and then reused, so their selections
        /// carry over when the screen is shown again.
        /// </summary>
        private OptionSelectorGameType m_gameType;
        private UIOptionSelectorBox    m_maxArmies;
        private UIOptionSelectorBox    m_uiPrivateSlots;
        private OptionSelectorMapList  m_mapList;
        private OptionSelectorRoundTime m_timeLimit;
        private OptionSelectorStartingRice m_rice;

        /// <summary>
        /// Drives which buttons and message text are shown and whether the option list has focus.
        /// Creating, and CreateFailed for its first six seconds, are not replaced by the sign-in
        /// checks in UpdateAfterTransition.
        /// </summary>
        enum MessageState
        {
            None,
            SignInToLive,
            SignInAsGold,
            Creating,
            Created,
            CreateFailed
        };
        /// <summary>
        /// Written from thread-pool and network callbacks (DoCreateGame, EndJoin, CheckHostJoin) as
        /// well as from input handlers, and read each frame by UpdateAfterTransition.
        /// </summary>
        private MessageState m_msgState = MessageState.None;
        /// <summary>
        /// Seconds since the last state change. It is reset by SetMsgState and only advanced while
        /// in CreateFailed.
        /// </summary>
        private float m_msgTimer;
        private TBSFEMenuButton m_createLabel;
        private TBSFEMenuButton m_signInLabel;
        private TBSFEMenuButton m_cancelLabel;

        private UILabel m_msgLabel = null;
        protected UISpriteWidget m_loadingAnim = null;

        /// <summary>
        /// Stage of the create flow. OnSearchFailure reads it to choose the next step:
        /// SearchingSpecific, then SearchingAny, then Creating.
        /// </summary>
        enum CreateState
        {
            None,
            SearchingSpecific,
            SearchingAny,
            Creating

        };

        /// <summary>
        /// Remembers whether the selected map entry was a save game, so the create button text only
        /// changes when that flag flips.
        /// </summary>
        bool m_bOnSaveGame = false;

        private CreateState m_createState;

        public ScreenNetCreateGame()
        {
        }

        /// <summary>
        /// Builds the widgets if needed and picks the first message state from the sign-in checks.
        /// Input and world registration wait for StartAfterTransition.
        /// </summary>
        public override void Start()
        {
            base.Start();

            m_createState = CreateState.None;

            // Stops the matchmaking status widget while this screen owns matchmaking.
            MatchmakingStatusWidget.Instance.Stop();

            if( m_options == null )
            {
                m_gameType = new OptionSelectorGameType(false);
                m_gameType.OnSelected += new UICancelEventHandler(OnGameTypeSelect);

                m_mapList = new OptionSelectorMapList(false, true);
                m_mapList.OnSelected += new UICancelEventHandler(OnMapSelect);

                m_rice = new OptionSelectorStartingRice();

                m_timeLimit = new OptionSelectorRoundTime(false);
                m_timeLimit.OnSelected += new UICancelEventHandler(ValidateTimeLimit);

                m_maxArmies = new UIOptionSelectorBox();
                m_maxArmies.FontName = "ShowcardGothicUIBigger";
                // The three entries map to 2, 3 and 4 armies. Every reader uses SelectedOption + 2
                // when the index is above 0 and 2 otherwise, so index 1 gives 3 armies.
                m_maxArmies.Text = AllResources.FE_MATCH_NUMARMIES;
                m_maxArmies.SoundCue_Select = "2D_MenuHighlight";
                m_maxArmies.ScreenPosition = new Vector2(150, 120);
                m_maxArmies.AddOptionText(AllResources.FE_NUMARMIES_2);
                m_maxArmies.AddOptionText(AllResources.FE_NUMARMIES_3);
                m_maxArmies.AddOptionText(AllResources.FE_NUMARMIES_4);
                m_maxArmies.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
                m_maxArmies.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
                m_maxArmies.OnSelected += new UICancelEventHandler(ValidateNumArmies);
                m_maxArmies.SetArrowSprite("UI\\selector_arrow_left", 15f);
                
                m_uiPrivateSlots = new UIOptionSelectorBox();
                m_uiPrivateSlots.FontName = "ShowcardGothicUIBigger";
                m_uiPrivateSlots.Text = AllResources.FE_NET_MATCH_PRIVATESLOTS;
                m_uiPrivateSlots.SoundCue_Select = "2D_MenuHighlight";
                m_uiPrivateSlots.ScreenPosition = new Vector2(150, 120);
                // Entries are listed in index order, so SelectedOption is the private slot count
                // itself: index 3 means 3 slots.
                m_uiPrivateSlots.AddOptionText("0");
                m_uiPrivateSlots.AddOptionText("1");
                m_uiPrivateSlots.AddOptionText("2");
                m_uiPrivateSlots.AddOptionText("3");
                m_uiPrivateSlots.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
                m_uiPrivateSlots.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
                m_uiPrivateSlots.OnSelected += new UICancelEventHandler(ValidatePrivateSlots);
                m_uiPrivateSlots.SetArrowSprite("UI\\selector_arrow_left", 15f);

                m_msgLabel = new UILabel();
                m_msgLabel.HorizontalAlignment = TextActor.Alignment.Left;
                m_msgLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
                m_msgLabel.ScreenPosition = new Vector2(SettingsListBox.SCREENPOS.X, (float)World.Instance.Camera.WindowHeight * 0.725f);
                m_msgLabel.FontName = "ShowcardGothicUIBigger";
                m_msgLabel.LineSpacing = -5;

                m_loadingAnim = new UISpriteWidget();
                ((UISpriteWidget)m_loadingAnim).LoadASEFile("Anims/UI/loading.ase", true);
                m_loadingAnim.ScreenPosition = new Vector2(1030, 565f);

                m_createLabel = new TBSFEMenuButton(InputManager.GamePadButton.Start);
                m_createLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_createLabel.Text = AllResources.FE_CREATEGAME;
                m_createLabel.ScreenPosition = new Vector2(1120, 515f);

                m_signInLabel = new TBSFEMenuButton(InputManager.GamePadButton.Start);
                m_signInLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_signInLabel.Text = AllResources.FE_NET_SIGNIN;
                m_signInLabel.ScreenPosition = new Vector2(1120, 515f);

                m_cancelLabel = new TBSFEMenuButton(InputManager.GamePadButton.B);
                m_cancelLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_cancelLabel.Text = AllResources.FE_MATCH_CANCEL;
                m_cancelLabel.ScreenPosition = new Vector2(1120, 575f);

                // The order of AddItem fixes the row indexes that Enable and Disable use
                // elsewhere: 0 game type, 1 armies, 2 private slots, 3 time limit, 4 rice, 5 map.
                m_options = new LetterBoxedListBox();
                (m_options as LetterBoxedListBox).ItemScreenOffset = 50;
                m_options.AddItem(m_gameType);
                m_options.AddItem(m_maxArmies);
                m_options.AddItem(m_uiPrivateSlots);
                m_options.AddItem(m_timeLimit);
                m_options.AddItem(m_rice);
                m_options.AddItem(m_mapList);
                m_options.SoundCue_Select = "2D_MenuHighlight";
            }

            // Xbox Live sign-in is checked before Gold status, so a gamer who is signed out sees
            // only the connect message.
            if( ScreenNetJoinGame.RequireSignInLive() )
            {
                SetMsgState(MessageState.SignInToLive);
            }
            else if( ScreenNetJoinGame.RequireSignInGold() )
            {
                SetMsgState(MessageState.SignInAsGold);
            }
            else
            {
                SetMsgState(MessageState.None);
            }

            m_createLabel.Visible = (m_msgState == MessageState.None);
            m_signInLabel.Visible = !m_createLabel.Visible;
            m_msgLabel.Visible = (m_msgState != MessageState.None);
            // The loading animation stays hidden until SetMsgState enters Creating.
            m_loadingAnim.ScreenSize = new Vector2(24, 24);
            m_loadingAnim.Visible = false;
            m_loadingAnim.PlayAnim(0, true);
        }

        /// <summary>
        /// Sets up layout, row availability, input bindings and search events once the transition
        /// has finished. Each binding and subscription here is undone in StopHavingTransitioned.
        /// </summary>
        protected override void StartAfterTransition()
        {	
            m_options.LetterBox(SettingsListBox.SCREENPOS.X, SettingsListBox.SCREENPOS.Y + 10);
            m_createLabel.LetterBox(1120, 515);
            m_signInLabel.LetterBox(1120, 515);
            m_cancelLabel.LetterBox(1120, 575);

	        // Private slots are offered only for player matches. Other session types reset the row
	        // to 0 and hide it, so DoCreateGame asks for no private slots.
	        if (ScreenPlayLevel.SessionType != NetworkSessionType.PlayerMatch)
	        {
	            m_options.Disable(2);
	            m_uiPrivateSlots.SelectedOption = 0;
                m_uiPrivateSlots.Visible = false;
	        }
	        else
	        {
                m_options.Enable(2);
                m_uiPrivateSlots.Visible = true;
	        }

            // These are the FE behaviors
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnStartGameButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnStartGameButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnStartGameKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnStartGameKeyDown, this);

	        // These are the FE behaviors
	        InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.B, OnCancelKeyDown, this);
	        InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);
	        
            // All widgets go into the "UI" layer. StopHavingTransitioned removes them again.
            World.Instance.Add(m_options, "UI");
        	World.Instance.Add(m_msgLabel, "UI");
            World.Instance.Add(m_loadingAnim, "UI");
            World.Instance.Add(m_createLabel, "UI");
            World.Instance.Add(m_signInLabel, "UI");
            World.Instance.Add(m_cancelLabel, "UI");
    
            // Filters the map list by the current army count, using the same index-to-count rule
            // as elsewhere.
            m_mapList.SetNumArmies((m_maxArmies.SelectedOption > 0) ? m_maxArmies.SelectedOption+2 : 2);

            // Search results arrive through these events, which drive the OnSearchSuccess and
            // OnSearchFailure fallback chain.
            NetGameSearch.Instance.OnSuccess += OnSearchSuccess;
            NetGameSearch.Instance.OnFailure += OnSearchFailure;

            m_options.HasFocus = true;
            // Hides the label even if Start showed it. UpdateAfterTransition sets its visibility
            // again on the next frame from m_msgState.
            m_msgLabel.Visible = false;

            // In trial mode, map entry 1 is forced and the map row (index 5) is locked.
            if (World.Instance.GameManager.IsGamerServiceInitialized && Platform.Instance.IsTrialMode)
            {
                m_mapList.SelectedOption = 1;
                m_options.Disable(5);
            }
            else
            {
                m_options.Enable(5);
            }
        }

        /// <summary>
        /// Reverses StartAfterTransition. The search thread is stopped before the event handlers
        /// are detached, so a late result cannot reach this screen.
        /// </summary>
        protected override void StopHavingTransitioned()
        {
            World.Instance.Remove(m_options);
            World.Instance.Remove(m_msgLabel);
            World.Instance.Remove(m_loadingAnim);
            World.Instance.Remove(m_createLabel);
            World.Instance.Remove(m_signInLabel);
            World.Instance.Remove(m_cancelLabel);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnStartGameButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnStartGameButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnStartGameKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnStartGameKeyDown, this);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.B, OnCancelKeyDown, this);
        	InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);
            

            NetGameSearch.Instance.StopThread();
            NetGameSearch.Instance.OnSuccess -= OnSearchSuccess;
            NetGameSearch.Instance.OnFailure -= OnSearchFailure;

            m_options.HasFocus = false;
        }

        /// <summary>
        /// Back is ignored while Creating, so an in-flight search, join or create is not left
        /// without a screen to handle its result.
        /// </summary>
        public override void Back()
        {
            if (m_msgState == MessageState.Creating)
            {
                return;
            }

            World.Instance.GameManager.MoveTo("NetSelect");

            base.Back();
        }

        /// <summary>
        /// Polls the shared message state each frame. Created moves on to army select, and the rest
        /// keeps the labels in line with the sign-in status.
        /// </summary>
        protected override void UpdateAfterTransition(GameTime aTime)
        {
            if (m_msgState == MessageState.Created)
            {
                try
                {
                    // The session gets one Update before the screen change. If it throws, the
                    // screen falls back to CreateFailed instead of moving on.
                    World.Instance.NetGameManager.NetworkSession.Update();

                    // Tells the army select screen that this is a fresh arrival, not a return to
                    // the lobby.
                    ScreenNetArmySelect.IsReturningToLobby = false;
                    World.Instance.GameManager.MoveTo("NetArmySelect");
                    return;
                }
                catch
                {
                    SetMsgState(MessageState.CreateFailed);
                }
            }

            if (m_msgState == MessageState.CreateFailed)
            {
                m_msgTimer += (float) aTime.ElapsedGameTime.TotalSeconds;
            }

            // Example: CreateFailed at a timer of 3 s stays put, but from 6.0 s the sign-in checks
            // below may replace it with None, which hands focus back to the options.
            bool stickyMessageState = (m_msgState == MessageState.Creating || (m_msgState == MessageState.CreateFailed && m_msgTimer < 6.0f));

            if (!stickyMessageState)
            {
                MessageState msgState = MessageState.None;

                if (ScreenNetJoinGame.RequireSignInLive())
                {
                    msgState = MessageState.SignInToLive;
                }
                else if (ScreenNetJoinGame.RequireSignInGold())
                {
                    msgState = MessageState.SignInAsGold;
                }

                if (msgState != m_msgState)
                {
                    SetMsgState(msgState);
                }
            }

            // Only one of the create and sign-in buttons shows at a time. The sign-in button also
            // shows in CreateFailed and Created, so in those states start opens the sign-in UI
            // instead of creating again.
            m_createLabel.Visible = (m_msgState == MessageState.None);
            m_signInLabel.Visible = !m_createLabel.Visible && m_msgState != MessageState.Creating;
            m_cancelLabel.Visible = (m_msgState != MessageState.Creating);
            m_msgLabel.Visible = (m_msgState != MessageState.None);
        }


        /// <summary>
        /// Gamepad start/A handler. It acts only after the transition has finished and only for the
        /// main controller.
        /// </summary>
        private void OnStartGameButtonDown( object o, InputManager.GamePadButton b, int controllerIndex )
        {
            if (!m_bTransitionFinished)
            {
                return;
            }

            if( !IsMainController( controllerIndex ) )
            {
                return;
            }
	        
	        PlaySound_Select();
	        

	        // Sign-in is tested first. UpdateAfterTransition never shows both buttons, so at most
	        // one branch acts.
	        if (m_signInLabel.Visible)
	        {
	            SignIn();
	            return;
	        }

	        if (m_createLabel.Visible)
	        {
	            StartCreateProcess(controllerIndex);
	        }
        }

        /// <summary>
        /// True when no gamer is activated, or when the pressing controller matches the activated
        /// gamer's PlayerIndex. Example: with the gamer on PlayerIndex.Two (value 1), only
        /// controllerIndex 1 passes.
        /// </summary>
        bool IsMainController(int controllerIndex)
        {
            if (World.Instance.GameManager.GetActivatedGamer() != null
                && (int)World.Instance.GameManager.GetActivatedGamer().PlayerIndex != controllerIndex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keyboard start handler. Keys carry no controller index, so there is no main-controller
        /// check, and the first controller stands in for the create call. Mouse and touch presses
        /// are also sent here.
        /// </summary>
        private void OnStartGameKeyDown(object o, Keys k )
        {
            if (!m_bTransitionFinished)
            {
                return;
            }
            
            PlaySound_Select();
	        if (m_signInLabel.Visible)
	        {
                SignIn();
                return;
	        }
	        
	        if (m_createLabel.Visible)
	        {
	            StartCreateProcess((int)GetFirstController());
	        }
        }

         /// <summary>
         /// Gamepad cancel is limited to the main controller. Keyboard cancel below is not limited.
         /// </summary>
         private void OnCancelButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
	    {
            if (!IsMainController(controllerIndex))
            {
                return;
            }

	        Back();
	    }
	    
	    private void OnCancelKeyDown(object o, Keys k )
	    {
	        Back();
	    }

        /// <summary>
        /// Changes the message state and refreshes what depends on it. Setting the same state again
        /// does nothing, so repeated calls do not reset m_msgTimer.
        /// </summary>
        private void SetMsgState(MessageState msgState)
        {
            if( m_msgState == msgState )
            {
                return;
            }

            m_msgState = msgState;

            m_msgTimer = 0;

            m_msgLabel.Clear();

            m_loadingAnim.Visible = (m_msgState == MessageState.Creating);

            // The map preview image is shown only while no message is on screen.
            m_mapList.MapImage.Visible = (m_msgState == MessageState.None);
            
            switch( m_msgState )
            {
                case MessageState.None:
                    m_options.HasFocus = true;
                    break;
                case MessageState.Creating:
                    m_options.HasFocus = false;
                    break;
                case MessageState.SignInToLive:
                    m_msgLabel.AddText(AllResources.DLG_XBL_CONNECTFAIL);
                    break;
                case MessageState.SignInAsGold:
                    m_msgLabel.AddText(AllResources.FE_NET_MSG_SIGNINGOLD);
                    break;
                // Resetting m_createState makes any later search failure fall through to the final
                // branch of OnSearchFailure, which only sets CreateFailed again.
                case MessageState.CreateFailed:
                    m_msgLabel.AddText(AllResources.FE_ASYNC_CREATEFAILED);
                    m_createState = CreateState.None;
                    m_options.HasFocus = true;
                    break;
                // Nothing to do here: UpdateAfterTransition reacts to Created on its next frame.
                case MessageState.Created:
                    break;
            }
        }

        /// <summary>
        /// Opens the platform sign-in UI unless a create is in progress. Exceptions from ShowSignIn
        /// are swallowed, so the screen state stays as it was.
        /// </summary>
        private void SignIn()
        {
            if (m_msgState == MessageState.Creating)
            {
                return;
            }

            try
            {
                Platform.Instance.ShowSignIn(4, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Starts the search-then-create chain. Setup runs first because CreateGame and the session
        /// creation read the settings it copies into ScreenPlayLevel.
        /// </summary>
        private void StartCreateProcess(int controllerIndex)
        {
            if (m_msgState == MessageState.Creating)
            {
                return;
            }

            Setup();

            m_createState = CreateState.SearchingSpecific;

            SetMsgState(MessageState.Creating);

            int numPlayers;

            if (ScreenPlayLevel.SessionType == NetworkSessionType.PlayerMatch)
            {
                // Example: 3 armies (index 1) gives numPlayers 3. With 2 or more private slots the
                // search is skipped and a session is created right away.
                numPlayers = (m_maxArmies.SelectedOption > 0) ? m_maxArmies.SelectedOption+2 : 2;

                if (m_uiPrivateSlots.SelectedOption >= numPlayers - 1)
                {
                    m_createState = CreateState.Creating;

                    CreateGame((int)GetFirstController());

                    return;
                }
            }

            // Search filter keys: 0 game type, 1 army count, 2 time limit in seconds, 3 map name
            // hash. A key stays unset when the choice is DeathMatch, 2 armies, Any time or map
            // entry 0.
            NetworkSessionProperties props = new NetworkSessionProperties();

            if (m_gameType.GetGameType() != ScreenPlayLevel.GameType.DeathMatch)
            {
                props[0] = (int)m_gameType.GetGameType();
            }

            if (m_maxArmies.SelectedOption > 0)
            {
                props[1] = m_maxArmies.SelectedOption + 2;
            }

            if (m_timeLimit.GetTimeLimit() != ScreenPlayLevel.RoundTime.Any)
            {
                props[2] = RoundTimer.GetTimeLimitSeconds(m_timeLimit.GetTimeLimit());
            }

            if (m_mapList.SelectedOption != 0)
            {
                // The map is identified by its name's hash code, the same value that CreateGame
                // and CheckHostJoin send.
                props[3] = m_mapList.GetMapName().GetHashCode();
            }

            // Key 6 is set to 1 on both search passes, including the looser one in
            // OnSearchFailure.
            props[6] = 1;

            // Any earlier search is stopped and any current session dropped before the new search
            // starts.
            NetGameSearch.Instance.StopThread();

            if (World.Instance.NetGameManager.NetworkSession != null)
            {
                World.Instance.NetGameManager.Disconnect();
            }

            try
            {
                ScreenNetJoinGame.SteamFilterSession(ScreenPlayLevel.SessionType, props);
                // The list is null right after it is declared, so the branch below always runs and
                // the search uses just the activated gamer.
                List<SignedInGamer> possibleSignedInGamers = null;

                if (possibleSignedInGamers == null || possibleSignedInGamers.Count <= 0)
                {
                    possibleSignedInGamers = new List<SignedInGamer>(1);
                    possibleSignedInGamers.Add(World.Instance.GameManager.GetActivatedGamer());
                }

                // Results come back through OnSearchSuccess or OnSearchFailure. An exception while
                // starting goes straight to CreateFailed.
                NetGameSearch.Instance.StartThread(
                    ScreenPlayLevel.SessionType,
                    possibleSignedInGamers,
                    props,
                    null
                );
            }
            catch
            {
                SetMsgState(MessageState.CreateFailed);
            }
        }

        /// <summary>
        /// Marks as JOINED only those players that are neither hotseat nor guest and whose
        /// controller gamer is the activated gamer. All others become INVALID. Then it copies the
        /// widget choices into the static ScreenPlayLevel settings.
        /// </summary>
        private void Setup()
        {
            for( int i = 0; i < TBSPlayerList.Instance.Players.Count; ++i )
            {
                TBSPlayer player = TBSPlayerList.Instance.Players[i];

                // Empty slots in the player list are skipped and keep their state.
                if( player == null )
                {
                    continue;
                }

                if( !player.IsHotseat &&
                    !player.IsGuest &&
                    player.GetControllerSignedInGamer() != null && 
                    (SignedInGamer) player.GetControllerSignedInGamer() == World.Instance.GameManager.GetActivatedGamer() )
                {
                    player.State = TBSPlayer.PlayerState.JOINED;
                }
                else
                {
                    player.State = TBSPlayer.PlayerState.INVALID;
                }
            }

            ScreenPlayLevel.MapFileName = m_mapList.GetMapName();
            ScreenPlayLevel.IsSaveGame = m_mapList.GetIsSaveGame();
            ScreenPlayLevel.IsAutoSave = m_mapList.GetIsAutoSave();
            ScreenPlayLevel.IsAsyncGame = false;
            ScreenPlayLevel.Game = m_gameType.GetGameType();
            // Same index-to-count rule: index 0 gives 2, index 2 gives 4.
            ScreenPlayLevel.NumArmies = (m_maxArmies.SelectedOption > 0) ? m_maxArmies.SelectedOption+2 : 2;
            ScreenPlayLevel.TimeLimit = m_timeLimit.GetTimeLimit();
            ScreenPlayLevel.StartingRice = m_rice.GetStartingRice();

            m_options.HasFocus = false;
        }
        
        /// <summary>
        /// Unlike the search filter, every property is set here from ScreenPlayLevel, so Setup must
        /// have run first. The session itself is made by DoCreateGame on a thread-pool thread.
        /// </summary>
        private void CreateGame(int controllerIndex)
        {
            try
            {
                NetworkSessionProperties props = new NetworkSessionProperties();

                props[0] = (int) ScreenPlayLevel.Game;
                props[1] = ScreenPlayLevel.NumArmies;
                props[2] = RoundTimer.GetTimeLimitSeconds(ScreenPlayLevel.TimeLimit);
                props[3] = ScreenPlayLevel.MapFileName.GetHashCode();
                props[4] = 0;

                // Key 5 records whether the random-map entry is selected.
                props[5] = (m_mapList.IsRandomMap) ? 1 : 0;

                // An existing session is disconnected before a new one is queued.
                if( World.Instance.NetGameManager.NetworkSession != null )
                {
                    World.Instance.NetGameManager.Disconnect();
                }

                System.Threading.ThreadPool.QueueUserWorkItem(
                    new System.Threading.WaitCallback(DoCreateGame), props);

                System.Threading.Thread.Sleep(30);
            }
            catch
            {
                SetMsgState(MessageState.CreateFailed);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It creates the session with NumArmies as the gamer limit,
        /// hooks its events, and publishes the host's stats and profile. It then sets Created,
        /// which the UI thread picks up in UpdateAfterTransition. Any exception sets CreateFailed.
        /// </summary>
        private void DoCreateGame(Object o )
        {
            try
            {
                NetworkSessionProperties props = o as NetworkSessionProperties;

                // Negative selections are clamped to 0. Otherwise the index is the slot count.
                int numPrivateSlots = (m_uiPrivateSlots.SelectedOption > 0) ? m_uiPrivateSlots.SelectedOption : 0;
                List<SignedInGamer> possibleSigners;
                possibleSigners = new List<SignedInGamer>();
                possibleSigners.Add(World.Instance.GameManager.GetActivatedGamer());

                World.Instance.NetGameManager.NetworkSession = NetworkSession.Create(
                    ScreenPlayLevel.SessionType,
                    possibleSigners,
                    ScreenPlayLevel.NumArmies,
                    numPrivateSlots,
                    props );					

				World.Instance.NetGameManager.HookUpNetworkSessionEvents(World.Instance.NetGameManager.NetworkSession);
				// Host migration is allowed, but joining a match already in progress is not.
				World.Instance.NetGameManager.NetworkSession.AllowHostMigration = true;
                World.Instance.NetGameManager.NetworkSession.AllowJoinInProgress = false;

                NetworkSession session = World.Instance.NetGameManager.NetworkSession;
                int mpWins;
                // Stats are published only if Steam runs and they can be read. An unread stat adds
                // no lobby key.
                if (Steam.Instance != null && Steam.Instance.Stats.GetStat("MP_wins", out mpWins))
                    Steam.Instance.Matchmaking.SetLobbyData(session.GetLobbyId(), "MP_wins", mpWins.ToString());
                int spWins;
                if (Steam.Instance != null && Steam.Instance.Stats.GetStat("SP_skill", out spWins))
                    Steam.Instance.Matchmaking.SetLobbyData(session.GetLobbyId(), "SP_skill", spWins.ToString());

                // If no listed player belongs to the session host, the profile upload is skipped.
                TBSPlayer player = TBSPlayerList.Instance.GetPlayerByGamer(session.Host);
                if (player != null)
                    player.UploadSteamProfileData();

                SetMsgState(MessageState.Created);
           }
            catch
            {
                SetMsgState(MessageState.CreateFailed);
            }
        }
        
        /// <summary>
        /// Runs when the army row changes. It refilters maps and clamps private slots to one less
        /// than the army count. Example: going from 4 to 2 armies with 3 private slots lowers the
        /// slots to 1.
        /// </summary>
        private void ValidateNumArmies(object sender, UICancelEventArgs e)
        {
            int numArmies = (m_maxArmies.SelectedOption > 0) ? m_maxArmies.SelectedOption+2 : 2;
            
            m_mapList.SetNumArmies(numArmies);
            
            int maxPlayers = numArmies - 1;
            int privateSlots = (m_uiPrivateSlots.SelectedOption > 0) ? m_uiPrivateSlots.SelectedOption : 0;
            
            if (privateSlots > maxPlayers)
            {
                m_uiPrivateSlots.SelectedOption = maxPlayers;
            }
        }

        /// <summary>
        /// A time limit of Any is rejected for PartyMode by cancelling the selection.
        /// </summary>
        private void ValidateTimeLimit(object sender, UICancelEventArgs e)
        {
            if( m_gameType.GetGameType() == ScreenPlayLevel.GameType.PartyMode && 
                m_timeLimit.GetTimeLimit() == ScreenPlayLevel.RoundTime.Any )
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Unlike ValidateNumArmies, this cancels the change instead of clamping. Example: with 2
        /// armies, choosing 2 private slots is refused because the most allowed is 1.
        /// </summary>
        private void ValidatePrivateSlots(object sender, UICancelEventArgs e)
        {
            int numArmies = (m_maxArmies.SelectedOption > 0) ? m_maxArmies.SelectedOption+2 : 2;
            int maxPlayers = numArmies - 1;
            int privateSlots = (m_uiPrivateSlots.SelectedOption > 0) ? m_uiPrivateSlots.SelectedOption : 0;
            
            if (privateSlots > maxPlayers)
            {
                e.Cancel = true;
            }
        }
        
        /// <summary>
        /// TeamDeathMatch forces entry 2 (4 armies) and locks the army row. Other types unlock it,
        /// and PartyMode swaps a time limit of Any for entry 2, matching ValidateTimeLimit.
        /// </summary>
        public void OnGameTypeSelect(object sender, UICancelEventArgs e)
        {
            OptionSelectorGameType gt = sender as OptionSelectorGameType;
            
            if( gt == null)
                return;
                
	    if (gt.GetGameType() == ScreenPlayLevel.GameType.TeamDeathMatch)
	    {
            m_maxArmies.SelectedOption = 2;
            m_options.Disable(1);
	    }
	    else
	    {
            m_options.Enable(1);

            if (gt.GetGameType() == ScreenPlayLevel.GameType.PartyMode &&
                m_timeLimit.GetTimeLimit() == ScreenPlayLevel.RoundTime.Any)
            {
                m_timeLimit.SelectedOption = 2;
            }
	    }
        }

	    /// <summary>
	    /// Left clicks are tested against the visible buttons in order: create, sign-in, cancel.
	    /// Create and sign-in act as a Space press, so the keyboard handler's checks still apply.
	    /// Other clicks go to the base screen.
	    /// </summary>
	    public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
	    {
	        if (button == InputManager.MouseButton.Left)
	        {
	            if (m_createLabel.Visible)
	            {
	                BoundingBox2D bb = m_createLabel.ResolutionAdjustedScreenBoundingBox;
	                if (bb.Contains(screenCoordinates))
	                {
	                    OnStartGameKeyDown(this, Keys.Space);
	                    return true;
	                }
	            }

                if (m_signInLabel.Visible)
                {
                    BoundingBox2D bb = m_signInLabel.ResolutionAdjustedScreenBoundingBox;
                    if (bb.Contains(screenCoordinates))
                    {
                        OnStartGameKeyDown(this, Keys.Space);
                        return true;
                    }
                }

	            if (m_cancelLabel.Visible)
	            {
	                BoundingBox2D bb = m_cancelLabel.ResolutionAdjustedScreenBoundingBox;
	                if (bb.Contains(screenCoordinates))
	                {
	                    Back();
	                    return true;
	                }
	            }
	        }
	        return base.MouseDownEvent(screenCoordinates, button);
	    }

	    /// <summary>
	    /// Same hit tests as a left click, but a touch that misses every button returns false
	    /// instead of going to the base screen.
	    /// </summary>
	    public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
	    {
	        if (m_createLabel.Visible)
	        {
	            BoundingBox2D bb = m_createLabel.ResolutionAdjustedScreenBoundingBox;
	            if (bb.Contains(screenCoordinates))
	            {
	                OnStartGameKeyDown(this, Keys.Space);
	                return true;
	            }
	        }

            if (m_signInLabel.Visible)
            {
                BoundingBox2D bb = m_signInLabel.ResolutionAdjustedScreenBoundingBox;
                if (bb.Contains(screenCoordinates))
                {
                    OnStartGameKeyDown(this, Keys.Space);
                    return true;
                }
            }

	        if (m_cancelLabel.Visible)
	        {
	            BoundingBox2D bb = m_cancelLabel.ResolutionAdjustedScreenBoundingBox;
	            if (bb.Contains(screenCoordinates))
	            {
	                Back();
	                return true;
	            }
	        }
	        return false;
	    }

        /// <summary>
        /// Relabels the create button as load when the selected map entry is a save game, and back
        /// when it is not.
        /// </summary>
        private void OnMapSelect(object sender, UICancelEventArgs e)
        {	        
	        bool bOnSaveGame = m_mapList.GetIsSaveGame();
	        if (m_bOnSaveGame != bOnSaveGame)
	        {
	            m_bOnSaveGame = bOnSaveGame;
	            if (bOnSaveGame)
	            {
	                m_createLabel.Text = AllResources.FE_LOAD_GAME;
	            }
	            else
	            {
	                m_createLabel.Text = AllResources.FE_CREATEGAME;
	            }
	        }
        }

        /// <summary>
        /// A matching session was found, so it is joined asynchronously. EndJoin completes the
        /// join.
        /// </summary>
        private void OnSearchSuccess(object sender, NetGameSearch.SearchSuccessEventArgs e)
        {            
            try
            {
                NetworkSession.BeginJoin(e.AvailableSession, EndJoin, null);
            }
            catch
            {
                SetMsgState(MessageState.CreateFailed);
            }
        }

        /// <summary>
        /// Fallback chain. A failed filtered search is retried with only key 6 set. A failed second
        /// search creates a new session. A failure in any other state ends in CreateFailed.
        /// </summary>
        private void OnSearchFailure(object sender, NetGameSearch.SearchFailedEventArgs e)
        {
            if( m_createState == CreateState.SearchingSpecific )
            {
                m_createState = CreateState.SearchingAny;

                NetworkSessionProperties props = new NetworkSessionProperties();
                props[6] = 1;

                NetGameSearch.Instance.StopThread();

                if ( World.Instance.NetGameManager.NetworkSession != null)
                {
                    World.Instance.NetGameManager.Disconnect();
                }

                try
                {
                    ScreenNetJoinGame.SteamFilterSession(ScreenPlayLevel.SessionType, props);
                    List<SignedInGamer> possibleSignedInGamers = null;

                    if (possibleSignedInGamers == null || possibleSignedInGamers.Count <= 0)
                    {
                        possibleSignedInGamers = new List<SignedInGamer>(1);
                        possibleSignedInGamers.Add(World.Instance.GameManager.GetActivatedGamer());
                    }

                    NetGameSearch.Instance.StartThread(ScreenPlayLevel.SessionType, possibleSignedInGamers, props, null);
                }
                catch
                {
                    SetMsgState(MessageState.CreateFailed);
                }
            }
            else if( m_createState == CreateState.SearchingAny )
            {
                m_createState = CreateState.Creating;
                CreateGame((int)GetFirstController());
            }
            else
            {
                SetMsgState(MessageState.CreateFailed);
            }
        }

        /// <summary>
        /// Stores the joined session but does not report Created yet. CheckHostJoin waits to see
        /// the host among the joining gamers. On any exception the search is stopped and the
        /// session dropped.
        /// </summary>
        private void EndJoin(IAsyncResult asyncResult)
        {
            try
            {
                World.Instance.NetGameManager.NetworkSession = NetworkSession.EndJoin(asyncResult);

                World.Instance.NetGameManager.NetworkSession.GamerJoined += CheckHostJoin;

                World.Instance.NetGameManager.HookUpNetworkSessionEvents(
                    World.Instance.NetGameManager.NetworkSession
                );
            }
            catch
            {
                NetGameSearch.Instance.StopThread();

                World.Instance.NetGameManager.Disconnect();

                SetMsgState(MessageState.CreateFailed);
            }
        }

        /// <summary>
        /// Called for each gamer joining the session. Gamers other than the host are ignored. When
        /// the host appears, the match settings are sent to it once and the handler detaches
        /// itself. Missing event data or a missing session ends in CreateFailed.
        /// </summary>
        private void CheckHostJoin(object o, GamerJoinedEventArgs e)
        {
            if( e == null || e.Gamer == null || World.Instance.NetGameManager.NetworkSession == null)
            {
                World.Instance.NetGameManager.Disconnect();
                SetMsgState(MessageState.CreateFailed);
                return;
            }

            if (World.Instance.NetGameManager.NetworkSession.Host != e.Gamer)
            {
                return;
            }

            try
            {
                // The packet's values come from the current widgets, not from ScreenPlayLevel,
                // using the same army and map-hash rules as StartCreateProcess.
                World.Instance.NetGameManager.Send(
				   World.Instance.NetGameManager.NetworkSession.Host,
				   NetPkt_JoinGameBkgdMatchSetup.CreatePacket(
                       World.Instance.GameManager.GetActivatedGamer().SteamId.AsUInt64,
				        (int)m_gameType.GetGameType(),
				        (m_maxArmies.SelectedOption > 0) ? m_maxArmies.SelectedOption+2 : 2,
				        RoundTimer.GetTimeLimitSeconds(m_timeLimit.GetTimeLimit()),
				        m_mapList.GetMapName().GetHashCode(),
				        m_rice.GetStartingRice()
				   )
				);

                // Marks the session's local gamers as joined in the player list before the state
                // becomes Created.
                TBSPlayerList.Instance.SetNetGamersJoined(World.Instance.NetGameManager.NetworkSession.LocalGamers);

                World.Instance.NetGameManager.NetworkSession.GamerJoined -= CheckHostJoin;

                SetMsgState(MessageState.Created);
            }
            catch
            {
                NetGameSearch.Instance.StopThread();

                World.Instance.NetGameManager.Disconnect();

                SetMsgState(MessageState.CreateFailed);
            }
        }
    }
}
