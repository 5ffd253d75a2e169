/*
 * Shows the menu for setting up a new asynchronous match: game type, army count, human player
 * count, starting rice and map. Start builds the widgets only once, then on every call repositions
 * them for the current resolution, adds them to the "UI" layer and binds confirm and cancel
 * inputs; Stop removes the same widgets and delegates, so the two calls must stay paired.
 * Selection handlers keep the human count from exceeding the army count, and team deathmatch locks
 * the army count. On confirm, the settings are copied into static fields of ScreenPlayLevel and
 * ScreenAsyncGameList, and control moves to the army-select screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Util;
using AngelXNA.UI;

namespace TBS
{
  /// <summary>
  /// Screen for creating a brand new LIVE match
  /// </summary>
    public class ScreenAsyncCreateGame : ScreenMenu
    {
        /// <summary>
        /// The game type selector; choosing team deathmatch forces and disables the army-count row.
        /// </summary>
        private OptionSelectorGameType m_gameType;
        /// <summary>
        /// Options 0, 1 and 2 mean 2, 3 and 4 armies; SelectedOption + 2 gives the count, and any
        /// value of 0 or below counts as 2.
        /// </summary>
        private UIOptionSelectorBox m_maxArmies;
        // If maxArmies is < 4, then there may be a fewer number of players in the game,
        // with computer players to fill the unfilled spots in the async games
        private UIOptionSelectorBox m_numPlayers; 
        /// <summary>
        /// Supplies the starting rice through GetStartingRice when the game is created.
        /// </summary>
        private OptionSelectorStartingRice m_rice;
        /// <summary>
        /// Supplies the map name, and is told the army count whenever it changes.
        /// </summary>
        private OptionSelectorMapList m_mapList;

        // What screen message should be displayed
        private enum MessageState
        {
            None,
            SignInToLive,
            SignInAsGold,
        }

        /// <summary>
        /// The current message state; Update derives the visibility of the create, sign-in and
        /// message labels from it.
        /// </summary>
        private MessageState m_msgState;
        private TBSFEMenuButton m_createLabel;
        private TBSFEMenuButton m_signInLabel;
        private TBSFEMenuButton m_cancelLabel;
        private UILabel m_msgLabel;

        /// <summary>
        /// Holds the five option rows in this order: game type (0), max armies (1), human players
        /// (2), rice (3), map (4).
        /// </summary>
        private LetterBoxedListBox m_options;

        /// <summary>
        /// Widgets are built lazily in Start, not here.
        /// </summary>
        public ScreenAsyncCreateGame()
        {
        }

        public override void Start()
        {
            // The null check makes widget construction run only on the first Start; later Starts
            // reuse the same objects and only reset positions, bindings and enable states.
            if (m_options == null)
            {
                m_gameType = new OptionSelectorGameType(false);
                // Changing the game type can force the army count and disable its row.
                m_gameType.OnSelected +=new UICancelEventHandler(OnGameTypeSelect);

                m_mapList = new OptionSelectorMapList(false, false);

                m_rice = new OptionSelectorStartingRice();

                // The army selector uses an arrow sprite argument of 8, and the player selector
                // below uses 12.
                m_maxArmies = new UIOptionSelectorBox();
                string FontName = "ShowcardGothicUIBigger";
                m_maxArmies.SetArrowSprite("UI\\selector_arrow_left", 8);
                m_maxArmies.FontName = FontName;
                m_maxArmies.Text = TBS.Properties.AllResources.FE_MATCH_NUMARMIES;
                m_maxArmies.SoundCue_Select = "2D_MenuHighlight";
                m_maxArmies.ScreenPosition = SettingsListBox.SCREENPOS;
                m_maxArmies.AddOptionText(TBS.Properties.AllResources.FE_NUMARMIES_2);
                m_maxArmies.AddOptionText(TBS.Properties.AllResources.FE_NUMARMIES_3);
                m_maxArmies.AddOptionText(TBS.Properties.AllResources.FE_NUMARMIES_4);
                m_maxArmies.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
                m_maxArmies.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
                // Runs after the army count changes, to pull the human count down if needed and
                // update the map list.
                m_maxArmies.OnSelected += new UICancelEventHandler(ValidateNumArmies);

                m_numPlayers = new UIOptionSelectorBox();
                m_numPlayers.SetArrowSprite("UI\\selector_arrow_left", 12);
                m_numPlayers.FontName = FontName;
                m_numPlayers.Text = TBS.Properties.AllResources.FE_MATCH_NUMHUMANS;
                m_numPlayers.SoundCue_Select = "2D_MenuHighlight";
                m_numPlayers.ScreenPosition = SettingsListBox.SCREENPOS;
                m_numPlayers.AddOptionText(TBS.Properties.AllResources.FE_NUMARMIES_2);
                m_numPlayers.AddOptionText(TBS.Properties.AllResources.FE_NUMARMIES_3);
                m_numPlayers.AddOptionText(TBS.Properties.AllResources.FE_NUMARMIES_4);
                m_numPlayers.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
                m_numPlayers.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
                // Runs after the human count changes, and may raise the army count to match.
                m_numPlayers.OnSelected += new UICancelEventHandler(ValidateNumPlayers);

                m_msgLabel = new UILabel();
                m_msgLabel.HorizontalAlignment = TextActor.Alignment.Left;
                m_msgLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                m_msgLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
                m_msgLabel.FontName = FontName;
                // Negative line spacing packs the multi-line sign-in message tighter.
                m_msgLabel.LineSpacing = -5;

              m_createLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
                m_createLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
                m_createLabel.ClientDock = UIWidget.ClientDockType.TopRight;
                m_createLabel.Text = TBS.Properties.AllResources.FE_CREATEGAME;

                m_signInLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
                m_signInLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_signInLabel.Text = TBS.Properties.AllResources.FE_NET_SIGNIN;
                m_signInLabel.ClientDock = UIWidget.ClientDockType.TopRight;

                //The back button
                m_cancelLabel = new TBSFEMenuButton(InputManager.GamePadButton.B);
                m_cancelLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
                m_cancelLabel.ClientDock = UIWidget.ClientDockType.TopRight;
                m_cancelLabel.Text = TBS.Properties.AllResources.FE_MATCH_CANCEL;

                // The order of the AddItem calls sets the row indices used by Disable and Enable
                // in Start and OnGameTypeSelect.
                m_options = new LetterBoxedListBox();
                m_options.AddItem(m_gameType);
                m_options.AddItem(m_maxArmies);
                m_options.AddItem(m_numPlayers);
                m_options.AddItem(m_rice);
                m_options.AddItem(m_mapList);
                m_options.SoundCue_Select = "2D_MenuHighlight";
            }

            // Placed at 72.5% of the window height, aligned with the settings list's X; set on
            // every Start because the window size may differ.
            m_msgLabel.ScreenPosition = new Vector2(SettingsListBox.SCREENPOS.X, World.Instance.Camera.WindowHeight * 0.725f);

            // These are the default label positions; the HighRes and PhoneRes blocks below may
            // override them.
            m_createLabel.ClientPosition = new Vector2(-160, -205);
            m_cancelLabel.ClientPosition = new Vector2(-160, -145);
            m_signInLabel.ScreenPosition = new Vector2(1120, 515);

            // The row spacing is reset to 50 before scaling, so repeated Starts do not compound
            // the multiplier.
            m_options.ItemScreenOffset = 50;
            // Only the scale factor is cast to int, so a ScreenScale of 2.5 gives 50 * 2 = 100,
            // and 1.5 leaves it at 50.
            if(skullsoftheshogun.droid.MainActivity.HighRes)
                    m_options.ItemScreenOffset *= (int)skullsoftheshogun.droid.MainActivity.ScreenScale;

            m_options.ScreenPosition = SettingsListBox.SCREENPOS;

            if (skullsoftheshogun.droid.MainActivity.HighRes)
            {
                m_createLabel.ClientPosition = new Vector2(-160, -285);
                m_cancelLabel.ClientPosition = new Vector2(-160, -180);

                // The window width divided by height, for example 1280 / 720 ≈ 1.7777.
                float my_aspect = (float)World.Instance.Camera.WindowWidth / (float)World.Instance.Camera.WindowHeight;

                // The shift scales with aspect ratio: at 16:9 it is 230, and at 4:3 it is 230 *
                // 1.3333 / 1.7777 ≈ 172.5.
                m_options.ScreenPosition -= new Vector2(0, 230f * my_aspect / 1.7777f);//roughly moving text up 230 pixels at 720p
            }

            // This block runs after the HighRes block, so if both flags are set the phone label
            // positions win, while the options list gets both upward shifts.
            if (skullsoftheshogun.droid.MainActivity.PhoneRes)
            {
                m_createLabel.ClientPosition = new Vector2(-160, -155);
                m_cancelLabel.ClientPosition = new Vector2(-160, -105);
                m_options.ScreenPosition -= new Vector2(0, 50);
            }


            // The base Start runs before the bindings below are registered and before the widgets
            // are added to the world.
            base.Start();

            // A, Start, Space and Enter all lead to the same confirm path; each binding is tagged
            // with this screen so Stop can remove exactly the same set.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, new InputManager.DelegateOnButtonEvent(OnStartGameButtonDown), this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, new InputManager.DelegateOnButtonEvent(OnStartGameButtonDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, new InputManager.DelegateOnKeyEvent(OnStartGameKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, new InputManager.DelegateOnKeyEvent(OnStartGameKeyDown), this);

            // Cancel returns to the game list
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, new InputManager.DelegateOnButtonEvent(OnCancelButtonDown), this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, new InputManager.DelegateOnButtonEvent(OnCancelButtonDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.B, new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);

            // Starts the create-game menu animation and background, which Stop removes with
            // RemoveBkgd.
            TBSScreenMenu.Menu(TBSScreenMenu.MenuAnim.CreateGame);
            TBSScreenMenu.AddBkgd();

            World.Instance.Add(m_options, "UI");
            World.Instance.Add(m_msgLabel, "UI");
            World.Instance.Add(m_createLabel, "UI");
            World.Instance.Add(m_signInLabel, "UI");
            World.Instance.Add(m_cancelLabel, "UI");
            // Tells the map list the current army count using the same mapping as the selector,
            // for example option 1 gives 3.
            m_mapList.SetNumArmies((m_maxArmies.SelectedOption > 0) ? (m_maxArmies.SelectedOption + 2) : 2);
            m_options.HasFocus = true;
            // The message label starts hidden; Update shows it only when the message state is not
            // None.
            m_msgLabel.Visible = false;

            // The trial check is made only when gamer services are initialized; otherwise the same
            // Enable(5) call runs as for a full version.
            if (World.Instance.GameManager.IsGamerServiceInitialized && Platform.Instance.IsTrialMode)
            {
                // If we are a trial account, we can't create match other than the tutorial
                m_mapList.SelectedOption = 1;
                m_options.Disable(5);
            }
            else
                m_options.Enable(5);
        }

        /// <summary>
        /// Mirrors Start: the background, widgets and every input binding added there are removed,
        /// focus is dropped, and then the base Stop runs.
        /// </summary>
        public override void Stop()
        {
            TBSScreenMenu.RemoveBkgd();

            // Remove all the options
            World.Instance.Remove(m_options);
            World.Instance.Remove(m_msgLabel);
            World.Instance.Remove(m_createLabel);
            World.Instance.Remove(m_signInLabel);
            World.Instance.Remove(m_cancelLabel);

            // Removal passes the same button, handler and owner as the registration in Start.
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, new InputManager.DelegateOnButtonEvent(OnStartGameButtonDown), this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, new InputManager.DelegateOnButtonEvent(OnStartGameButtonDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, new InputManager.DelegateOnKeyEvent(OnStartGameKeyDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, new InputManager.DelegateOnKeyEvent(OnStartGameKeyDown), this);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, new InputManager.DelegateOnButtonEvent(OnCancelButtonDown), this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, new InputManager.DelegateOnButtonEvent(OnCancelButtonDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.B, new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);

            m_options.HasFocus = false;

            base.Stop();
        }

        /// <summary>
        /// Switching to the game list happens before the base Back runs.
        /// </summary>
        public override void Back()
        {
            World.Instance.GameManager.MoveTo("AsyncGameList");
            base.Back();
        }

        public override void Update(GameTime aTime)
        {
            // The base update runs first, then label visibility is recomputed every frame.
            base.Update(aTime);

            // The target message state is None here; SetMsgState is called only when it differs
            // from the current state.
            MessageState msgState = MessageState.None;
            if (msgState != m_msgState)
                SetMsgState(msgState);

            // The create and sign-in labels are mutually exclusive: exactly one is visible, and
            // confirm handlers use the sign-in label's visibility to choose their action.
            m_createLabel.Visible = (m_msgState == MessageState.None);
            m_signInLabel.Visible = !m_createLabel.Visible;
            m_msgLabel.Visible = !(m_msgState == MessageState.None);
        }

        /// <summary>
        /// Confirm from a gamepad: it plays the select sound, then signs in if the sign-in label is
        /// showing, and otherwise creates the game.
        /// </summary>
        private void OnStartGameButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            PlaySound_Select();
            if (m_signInLabel.Visible)
                SignIn();
            else
                CreateGame();
        }

        /// <summary>
        /// The keyboard version of the same confirm logic; mouse and touch handlers call this
        /// method too.
        /// </summary>
        private void OnStartGameKeyDown(object o, Keys k)
        {
            PlaySound_Select();
            if (m_signInLabel.Visible)
                SignIn();
            else
                CreateGame();
        }

        private void OnCancelButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            // Only the first controller can cancel with a button; input from any other pad index
            // is ignored.
            if (controllerIndex != (int)GetFirstController())
                return;

            Back();
        }

        /// <summary>
        /// Keyboard cancel goes back with no controller check.
        /// </summary>
        private void OnCancelKeyDown(object o, Keys k)
        {
            Back();
        }

        /// <summary>
        /// Returns early when the state is unchanged, so the label is cleared and refilled only on
        /// a real change.
        /// </summary>
        private void SetMsgState(MessageState msgState)
        {
            if (m_msgState == msgState)
                return;

            m_msgState = msgState;
            m_msgLabel.Clear();
            // The map preview image is hidden while a message is showing, so the two do not
            // overlap.
            m_mapList.MapImage.Visible = (m_msgState == MessageState.None);

            // The None state adds no text, which leaves the label empty after Clear.
            switch (m_msgState)
            {
                case MessageState.SignInToLive:
                    m_msgLabel.AddText(UILabel.Xbox(TBS.Properties.AllResources.FE_NET_MSG_SIGNINLIVE));
                    break;
                case MessageState.SignInAsGold:
                    m_msgLabel.AddText(UILabel.Xbox(TBS.Properties.AllResources.FE_NET_MSG_SIGNINGOLD));
                    break;
            }
        }

        /// <summary>
        /// Opens the platform sign-in with type 4, which the code marks as online sign-in, with
        /// online set to true; both branches make the same call.
        /// </summary>
        private void SignIn()
        {
            const int signInType = 4; //online signin
            const bool online = true;

            if (m_msgState == MessageState.SignInToLive)
                Platform.Instance.ShowSignIn(signInType, online);
            else
                Platform.Instance.ShowSignIn(signInType, online);
        }

        /// <summary>
        /// Fills ScreenPlayLevel and ScreenAsyncGameList with the chosen settings and moves to army
        /// selection; any exception sends the player back to the game list.
        /// </summary>
        private void CreateGame()
        {
            try
            {
                string mapname = m_mapList.GetMapName();
                // A null or empty map name returns without changing any static setting or screen.
                if (mapname == null || mapname.Length == 0)
                    return;

                //before we start up a offline game, check our current profiles
                if (Gamer.SignedInGamers.Count > 0)
                {
                    TBSPlayer p;
                    p = TBSPlayerList.Instance.GetPlayerByGamer(World.Instance.GameManager.GetFirstSignedInGamer());
                    if (p != null)
                        p.State = TBSPlayer.PlayerState.JOINED;
                }

                ScreenPlayLevel.MapFileName = mapname;

                //im not sure exectly why TryCloudSave is not reset to false when an online game is tried
                //i had a player crash when being told they were going to try and load a cloud save,
                //after the game was already created...
                // but I imagine this could lead to some hard to trace problems with downloadinf maps etc
                ScreenPlayLevel.IsSaveGame = false; 
                // Both save flags are cleared so settings left over from an earlier game cannot
                // make the new match try to load a save.
                ScreenPlayLevel.TryCloudSave = false;

                ScreenPlayLevel.IsAsyncGame = true;
                // This uses the same index-to-count mapping as the selector, so option 2 gives
                // NumArmies = 4.
                ScreenPlayLevel.NumArmies = (m_maxArmies.SelectedOption > 0) ? (m_maxArmies.SelectedOption + 2) : 2;
                ScreenPlayLevel.Game = m_gameType.GetGameType();
                // Asynchronous matches are always created with no round time limit.
                ScreenPlayLevel.TimeLimit = ScreenPlayLevel.RoundTime.None;
                ScreenPlayLevel.StartingRice = m_rice.GetStartingRice();

                // The human player count is stored separately from NumArmies; per the field
                // comment, computer players fill the unfilled slots.
                ScreenAsyncGameList.NumCreatePlayers = (m_numPlayers.SelectedOption > 0) ? (m_numPlayers.SelectedOption + 2) : 2;
                World.Instance.GameManager.MoveTo("AsyncArmySelect");
            }
            catch (System.Exception)
            {
                World.Instance.GameManager.MoveTo("AsyncGameList");
            }
        }

        /// <summary>
        /// Makes sure the number of human players vs. maximum number of players is valid
        /// </summary>
        private void ValidateNumArmies(object sender, UICancelEventArgs e)
        {
            // Example: the army selector is at option 0 (2 armies) and the player selector at
            // option 2 (4 players); 4 > 2, so the player option is reset to 0.
            int maxArmies = (m_maxArmies.SelectedOption > 0) ? (m_maxArmies.SelectedOption + 2) : 2;
            int numPlayers = (m_numPlayers.SelectedOption > 0) ? (m_numPlayers.SelectedOption + 2) : 2;
            // The army count is always at least 2, so the new player option is maxArmies - 2,
            // which keeps the human count equal to the army count.
            if (numPlayers > maxArmies)
                m_numPlayers.SelectedOption = (maxArmies >= 2) ? (maxArmies - 2) : 2;

            // The map list is updated even when no correction was needed.
            m_mapList.SetNumArmies(maxArmies);
        }

        private void ValidateNumPlayers(object sender, UICancelEventArgs e)
        {
            int maxArmies = (m_maxArmies.SelectedOption > 0) ? (m_maxArmies.SelectedOption + 2) : 2;
            int numPlayers = (m_numPlayers.SelectedOption > 0) ? (m_numPlayers.SelectedOption + 2) : 2;
            // When the human count exceeds the army count, the army count is raised to match
            // rather than the player choice being refused; for example, 4 players with 3 armies
            // sets the army option to 2.
            if (numPlayers > maxArmies)
            {
                if (numPlayers <= 4)
                    m_maxArmies.SelectedOption = numPlayers - 2;
                else
                    e.Cancel = true;
            }

        }

        /// <summary>
        /// Reacts to game type changes; a sender that is not an OptionSelectorGameType is ignored.
        /// </summary>
        public void OnGameTypeSelect(object sender, UICancelEventArgs e)
        {
            OptionSelectorGameType gameType = sender as OptionSelectorGameType;
            if (gameType == null)
                return;

            if (gameType.GetGameType() == ScreenPlayLevel.GameType.TeamDeathMatch)
            {
                // Option 2 means 4 armies; row 1, the army selector, is then disabled so the count
                // cannot be changed.
                m_maxArmies.SelectedOption = 2;
                m_options.Disable(1);
            }
            else
                m_options.Enable(1);
        }

        #region Touch Events
        //***********************************
        /// <summary>
        /// MouseDownEvent.  
        /// </summary>
        /// <param name="screenCoordinates">Vector2.</param>
        /// <param name="button">MouseButton.</param>
        /// <returns>bool.  True if no additional processing is necessary, else false.</returns>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // Only left clicks are checked against the labels; other buttons, and clicks that miss
            // every label, go to the base handler.
            if (button == InputManager.MouseButton.Left)
            {
                if (m_createLabel.Visible)
                {
                    BoundingBox2D bb = m_createLabel.ResolutionAdjustedScreenBoundingBox;
                    if (bb.Contains(screenCoordinates))
                    {
                        // The create and sign-in hits both go through the confirm handler, which
                        // decides between signing in and creating by the sign-in label's
                        // visibility.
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
                        // A click on the cancel label acts like the Escape key, so it is not
                        // limited to the first controller.
                        OnCancelKeyDown(this, Keys.Escape);
                        return true;
                    }
                }
            }
            return base.MouseDownEvent(screenCoordinates, button);
        }

        //***********************************
        /// <summary>
        /// TouchUpEvent.  
        /// </summary>
        /// <param name="id">int.  the id.</param>
        /// <param name="screenCoordinates">Vector2  The coordinates.</param>
        /// <returns>bool.  True if no additional processing is necessary, else false.</returns>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            // Hidden labels are skipped, so a touch over the hidden create or sign-in label does
            // nothing.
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
                    OnCancelKeyDown(this, Keys.Escape);
                    return true;
                }
            }
            // Unlike MouseDownEvent, a touch that misses every label returns false instead of
            // deferring to the base class.
            return false;
        }
        #endregion
    }
  }
