/*
 * Runs the in-level pause menu as a single reused instance. Create builds it on first use, then
 * rewrites the text of item 1 (restart turn, save/load/restart, save/load, or skip) and item 5
 * (quit or leave) from the current async, campaign, net and round-animation state, and stores the
 * pausing player. Start resets SaveWhilePaused, refreshes whether item 1 is enabled, mutes four
 * sound categories, picks the controller and hooks the B button. Stop undoes the mutes and the
 * hook. OnSelected dispatches on the menu index. Most branches clear m_bDone and push a child
 * dialog so the pause menu stays open beneath it.
 */
using System;
using System.Linq;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA;
using AngelXNA.Actors;

namespace TBS
{
    /// <summary>
    /// When the level is paused, this dialog is displayed.  It includes the following menu items:
    /// Resume, Save/Load/Restart (or Skip), Help, Achievements, Leaderboards, Quit
    /// </summary>
    public class DialogPauseMenu : DialogMenuList
    {
        /// <summary>
        /// Shared across pauses, so m_player, m_bAllowSkip and the menu text persist from one
        /// Create call until the next.
        /// </summary>
        private static DialogPauseMenu s_instance = null; // This dialog is not destroyed on dialog close

        private TBSPlayer m_player = null;
        /// <summary>
        /// Start resets this to false and nothing in this class sets it true. When it is true, Quit
        /// skips the confirmation dialog and transitions immediately.
        /// </summary>
        public static bool SaveWhilePaused = false;


        /// <summary>
        /// Chosen by Create and read by EnableMenuItems. When true, item 1 acts as "skip" and stays
        /// enabled even if saving is not possible.
        /// </summary>
        bool m_bAllowSkip = false;
        /// <summary>
        /// Pause menu factory method - call this to create or re-use an existing instance
        /// </summary>
        public static DialogPauseMenu Create(TBSPlayer player, bool bCampaign)
        {
            if (null == s_instance)
            {
                s_instance = new DialogPauseMenu(bCampaign);
            }

            // Clearing before AddText replaces the text left by the previous pause instead of
            // appending to it.
            s_instance.m_menuItems[1].Clear();
            // Async games take priority, then campaign, then local skip. In a campaign during
            // ROUND_DISPLAY_NUM, item 1 becomes skip. In a net game in the same mode, it becomes
            // save/load with skip disabled.
            bool bAllowSkip = CanSkipRoundAnim();
            if (ScreenPlayLevel.IsAsyncGame)
            {
                s_instance.m_bAllowSkip = false;
                s_instance.m_menuItems[1].AddText(Properties.AllResources.DLG_PAUSE_RESTARTTURN);
            }
            else if (bCampaign)
            {
                // In a campaign, a running game script also turns item 1 into skip, even outside
                // the round-display modes.
                if (!ScreenPlayLevel.IsRunningGameScript && !bAllowSkip)
                {
                    s_instance.m_bAllowSkip = false;
                    s_instance.m_menuItems[1].AddText(Properties.AllResources.DLG_PAUSE_SAVE_LOAD_RESTART);
                }
                else
                {
                    s_instance.m_bAllowSkip = true;
                    s_instance.m_menuItems[1].AddText(Properties.AllResources.DLG_CUTSCENE_SKIP);
                }
            }
            else if (World.Instance.IsNetGame == false && bAllowSkip == true)
            {
                s_instance.m_bAllowSkip = true;
                s_instance.m_menuItems[1].AddText(Properties.AllResources.DLG_CUTSCENE_SKIP);
            }
            else
            {
                s_instance.m_bAllowSkip = false;
                s_instance.m_menuItems[1].AddText(Properties.AllResources.DLG_PAUSE_SAVE_LOAD);
            }

            int itemIndex = 5;
            s_instance.m_menuItems[itemIndex].Clear();

            // This test matches the Quit branch in OnSelected, so the first controller's player
            // and async games get "quit" while other local players get "leave game".
            if ((player != null && player.ControllerIndex == (int)Screen.GetFirstController())
                || ScreenPlayLevel.IsAsyncGame)
            {
                s_instance.m_menuItems[itemIndex].AddText(Properties.AllResources.DLG_PAUSE_QUITMENU);
            }
            else
            {
                s_instance.m_menuItems[itemIndex].AddText(Properties.AllResources.DLG_PAUSE_LEAVEGAME);
            }
            s_instance.m_player = player;

            return s_instance;

        } // End Create

        /// <summary>
        /// Only a real change has any effect. Re-enabling refreshes item 1, because the send state
        /// or round mode may have changed while the menu was disabled.
        /// </summary>
        public override bool Enabled
        {
            get { return base.Enabled; }
            set 
            {
                if(Enabled != value)
                {
                    base.Enabled = value;
                    if (value == true)
                    {
                        EnableMenuItems();
                    }
                }
            }
        }

        /// <summary>
        /// Private, so instances come only through Create. Item positions are fixed here, and
        /// Create only rewrites the text of items 1 and 5.
        /// </summary>
        private DialogPauseMenu(bool bCampaign) : base()
        {
            ClientDock = UIWidget.ClientDockType.MiddleCenter;

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            // Offset of the menu items from the center.  b is vertical spacing.
            int startOffset = 0;
            // Items sit at -2.75b through 2.25b, one b apart. For example, b = 40 places them at
            // -110, -70, -30, 10, 50 and 90.
            int b = TBSGameManager.DlgLineSpace + 9;
            string font = "ShowcardGothicUIBigger";

            //menu box
            SetBackground("UI\\pause_menu", 100, 100);
            AddMenuItem(0, -b * 2.75f - startOffset, Properties.AllResources.DLG_PAUSE_RESUME, font);
            AddMenuItem(0, -b * 1.75f - startOffset, Properties.AllResources.DLG_PAUSE_SAVE_LOAD_RESTART, font);
            AddMenuItem(0, -b * 0.75f - startOffset, Properties.AllResources.UI_HELP, font);
            // Achievements and Leaderboards are left-aligned, prefixed with a space and given an
            // icon texture. Their indices must stay 3 and 4 to match the constants below.
            AddMenuItem(0, b * 0.25f - startOffset, " " + Properties.AllResources.DLG_PAUSE_ACHIEVEMENTS, font, TextActor.Alignment.Left, "games_achievements", true);
            AddMenuItem(0, b * 1.25f - startOffset, " " + Properties.AllResources.DLG_PAUSE_LEADERBOARDS, font, TextActor.Alignment.Left, "games_leaderboards", true);
            AddMenuItem(0, b * 2.25f - startOffset, Properties.AllResources.DLG_PAUSE_QUITMENU, font);
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
        } // End constructor

        /// <summary>
        /// True only while the round number or player banner is being displayed.
        /// </summary>
        static private bool CanSkipRoundAnim()
        {
            return ((ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_DISPLAY_NUM)
                    || (ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_DISPLAY_PLAYER));
        } // End CanSkipRoundAnim

        /// <summary>
        /// Saving is refused outside ROUND_PLAY. Otherwise the current ScreenPlayLevel decides, and
        /// a current screen of another type allows it.
        /// </summary>
        private bool CanSaveGame()
        {
            if (ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                return false;
            }

            World.Instance.GameManager.GetPlayerSaveDevice(PlayerIndex);

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            return playScreen == null || playScreen.CanSaveGame();
        } // End CanSaveGame

        public override void Start()
        {
            // Reset before EnableMenuItems, so each pause starts with Quit asking for
            // confirmation.
            SaveWhilePaused = false;
            EnableMenuItems();
            base.Start();
            // These four categories are unmuted in Stop, so the two lists must stay in sync.
            World.Instance.SoundManager.Mute("Music");
            World.Instance.SoundManager.Mute("Default");
            World.Instance.SoundManager.Mute("Dialogue");
            World.Instance.SoundManager.Mute("Ambient");

            // A missing player or a negative ControllerIndex falls back to the first controller,
            // which avoids casting a negative value to PlayerIndex.
            if(m_player != null && m_player.ControllerIndex >= 0)
            {
                PlayerIndex = (PlayerIndex)m_player.ControllerIndex;
            }
            else
            {
                PlayerIndex = Screen.GetFirstController();
            }

            // Registered with this dialog as owner and removed in Stop. Every Start must be paired
            // with a Stop so that handlers do not pile up.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);

            ButtonHints.Instance.SetDefaultHints();

        } // End Start

        public override void Stop()
        {
            base.Stop();
            World.Instance.SoundManager.Unmute("Music");
            World.Instance.SoundManager.Unmute("Default");
            World.Instance.SoundManager.Unmute("Dialogue");
            World.Instance.SoundManager.Unmute("Ambient");

            // Runs after unmuting so the music matches the current weather once sound returns.
            WeatherManager.Instance.UpdateMusic();

            // Remove the delegate so that we don't receive callbacks for this method while we're switched off
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);

            // Forces a full garbage collection every time the pause menu closes.
            GC.Collect();
        } // End Stop

        /// <summary>
        /// Only item 1 changes state. Its colour follows whether it is enabled and whether the
        /// cursor (m_curMenuIndex) is on it.
        /// </summary>
        private void EnableMenuItems()
        {
            if (ScreenPlayLevel.IsAsyncGame)
            {
                // In async games, item 1 is disabled only while a turn is being sent.
                if (AsyncTurnLog.Instance.SendingTurn != AsyncTurnLog.SendTurnState.Sending)
                {
                    m_menuItems[1].Enabled = true;
                    if (m_curMenuIndex == 1)
                    {
                        m_menuItems[1].Color = TextColor_Highlight;
                        m_menuItems[1].DropShadowColor = DropShadow_Highlight;
                    }
                    else
                    {
                        m_menuItems[1].Color = TextColor_Normal;
                        m_menuItems[1].DropShadowColor = DropShadow_Normal;
                    }
                }
                else
                {
                    m_menuItems[1].Enabled = false;
                    m_menuItems[1].Color = TextColor_Disabled;
                    m_menuItems[1].DropShadowColor = DropShadow_Normal;
                }
                return;
            }

            // For example, a local game in ROUND_DISPLAY_PLAYER fails CanSaveGame, but
            // m_bAllowSkip is true, so item 1 stays enabled as skip.
            if (!CanSaveGame() && !m_bAllowSkip)
            {
                m_menuItems[1].Enabled = false;
                m_menuItems[1].Color = TextColor_Disabled;
                m_menuItems[1].DropShadowColor = DropShadow_Normal;
            }
            else if (m_player == null && !m_bAllowSkip)
            {
                m_menuItems[1].Enabled = false;
                m_menuItems[1].Color = TextColor_Disabled;
                m_menuItems[1].DropShadowColor = DropShadow_Normal;
            }
            else
            {
                m_menuItems[1].Enabled = true;
                if (m_curMenuIndex == 1)
                {
                    m_menuItems[1].Color = TextColor_Highlight;
                    m_menuItems[1].DropShadowColor = DropShadow_Highlight;
                }
                else
                {
                    m_menuItems[1].Color = TextColor_Normal;
                    m_menuItems[1].DropShadowColor = DropShadow_Normal;
                }
            }
        }

        /// <summary>
        /// These indices follow the AddMenuItem order in the constructor. Index 0 (Resume) has no
        /// branch in OnSelected.
        /// </summary>
        private const int aAchievementsIdx = 3;
        private const int aLeaderboardIdx = 4;
        private const int aQuitIdx = 5;
        #region DialogMenuList Methods
        /// <summary>
        /// Method called when the user selects a pause menu option.
        /// Here we make sure the user is allowed to right to perform the selected action, and perform it
        /// </summary>
        protected override void OnSelected(int menuIndex)
        {
            // This branch picks its action by re-checking script and round state, not by reading
            // m_bAllowSkip.
            if (1 == menuIndex) // Save
            {
                if (ScreenPlayLevel.IsAsyncGame)
                {
                    // Keeping m_bDone false leaves the pause menu open under the child dialog.
                    m_bDone = false;
                    World.Instance.GameManager.AddDialog(DialogRestartMapConfirm.Create(TBSPlayerList.Instance.GetLocalPlayerByController(PlayerIndex)));
                }
                else if (!ScreenPlayLevel.IsRunningScript && !CanSkipRoundAnim())
                {
                    m_bDone = false;
                    World.Instance.GameManager.AddDialog(DialogSaveLoadRestart.Create(PlayerIndex));
                }
                else if (!ScreenPlayLevel.IsRunningScript && CanSkipRoundAnim())
                {
                    // Skipping round animations does not change m_bDone.
                    ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                    if (playScreen != null)
                    {
                        playScreen.SkipRoundAnims();
                    }
                }
                else if (ScreenPlayLevel.MapScript != null && !AsyncTurnLog.Instance.IsPlaying)
                {
                    ScreenPlayLevel.MapScript.NextBookmark();
                    // Advancing the map script to its next bookmark also clears every dialog, this
                    // one included.
                    World.Instance.GameManager.ClearAllDialogs();
                }
            }
            else if (2 == menuIndex) // Help
            {
                m_bDone = false;
                // Show the help and options dialog
                World.Instance.GameManager.AddDialog(DialogHelpAndOptions.Create(PlayerIndex));
            }
            else if (aAchievementsIdx == menuIndex) // Achievements
            {
                m_bDone = false;
                // Achievements use the gamer on this dialog's controller. Leaderboards use the
                // first signed-in gamer and also require a Live, non-guest account.
                SignedInGamer gamer = GameManager.GetSignedInGamer(PlayerIndex);
                if (gamer != null)
                    Guide.ShowAchievements();
                else
                    World.Instance.GameManager.AddDialog(DialogSignInToViewAchievements.Create(PlayerIndex));
            }
            else if (aLeaderboardIdx == menuIndex) // Leaderboards
            {
                m_bDone = false;
                SignedInGamer gamer = World.Instance.GameManager.GetFirstSignedInGamer();
                if (gamer != null && gamer.IsSignedInToLive && gamer.IsGuest == false)
                    Guide.ShowLeaderboard();
                else
                    World.Instance.GameManager.AddDialog(DialogSignInToViewLeaderboards.Create(Screen.GetFirstController()));
            }
            else if (aQuitIdx == menuIndex) // Quit
            {
                if((m_player != null && m_player.ControllerIndex == (int)AngelXNA.UI.Screen.GetFirstController()) || ScreenPlayLevel.IsAsyncGame)
                {
                    if (ScreenPlayLevel.IsAsyncGame)
                    {
                        // While an async turn log is playing back, Quit goes straight to the async
                        // game list without a confirmation.
                        if (AsyncTurnLog.Instance.IsPlaying)
                        {
                            DialogTransition.Transition("AsyncGameList");
                            return;
                        }

                        // Otherwise offer to quit the async game in progress
                        m_bDone = false;
                        World.Instance.GameManager.AddDialog(DialogQuitGameConfirm.Create(m_player));
                        return;
                    }

                    // SaveWhilePaused being true means Quit leaves without asking: campaign games
                    // go to the world map, others to the start menu.
                    if(SaveWhilePaused)
                    {
                        if(ScreenPlayLevel.InCampaignMode)
                        {
                            DialogTransition.Transition("WorldMap");
                        }
                        else
                        {
							bool jumpToHomeScreen = true;

                            if(World.Instance.IsNetGame)
                            {
                                // A defeated net player is sent to the round-over mode instead of
                                // the start menu. IsNetGameDefeated has already confirmed the
                                // current screen is a ScreenPlayLevel, so playScreen is not null.
                                // The disconnect happens either way.
                                if(IsNetGameDefeated())
                                {
                                    // While we are disconnecting, make sure the game doesn't continue
                                    jumpToHomeScreen = false;
                                    ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                                    playScreen.GoToModeRoundGameOver(true);
                                }
                                // End the current gamer and return to the main menu
                                World.Instance.NetGameManager.Disconnect();
                            }
                            if(jumpToHomeScreen)
                            {
                                DialogTransition.Transition("StartMenu");
                            }
                        }
                    }
                    else
                    {
                        // For a defeated net player m_bDone is left unchanged, so the pause menu
                        // need not stay open beneath the confirmation.
                        if(!IsNetGameDefeated())
                        {
                            m_bDone = false;
                        }
                        World.Instance.GameManager.AddDialog(DialogQuitGameConfirm.Create(m_player));
                    }
                }
                else
                {
                    // Display dialog that asks the user confirm quitting the game
                    m_bDone = false;
                    // Local players other than the first controller's get a leave-game dialog
                    // instead of quitting the whole match.
                    World.Instance.GameManager.AddDialog(DialogLeaveInProgress.Create(m_player));
                }
            }
        } // End OnSelected

        /// <summary>
        /// True only in a net game where the current screen is a ScreenPlayLevel and this player's
        /// UnitOwner exists and reports defeat.
        /// </summary>
        private bool IsNetGameDefeated()
        {
            if(World.Instance.IsNetGame)
            {
                ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                
                if(playScreen != null &&
                    m_player != null &&
                    m_player.UnitOwner != null &&
                   (m_player.UnitOwner.IsDefeated()))
                {
                    return true;
                }
            }
            return false;
        }

        #region Touch Screen Functions
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            // A touch on the on-screen pause button is refused here, so the menu does not handle
            // it as a menu touch. All other touches go to the base list.
            if (MobileButton_PauseMenu.Instance.GetTouchBoundingBox().Contains(screenCoordinates))
                return false;
            else
                return base.TouchDownEvent(id, screenCoordinates);
        }
        #endregion

        #endregion
    }

    
}
