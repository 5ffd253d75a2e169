/*
 * Runs the pre-match screen where each local, hotseat or network player moves a highlight across
 * five army slots and confirms one, with an extra team-picking step in team mode. Each slot is an
 * ArmySelect that owns its general sprite, poof effect, highlight frame, name and ready labels and
 * a TeamSelector, and keeps the players hovering on it plus at most one confirmed player. The
 * slots live in static arrays, so they are built once during a background load and reused on later
 * visits. Start either runs that load or goes straight to BkgdLoadCompleted, which adds the
 * widgets and binds input, and the next Update calls InitPlayers to put each player back on a
 * slot. After that, Update reads left/right per controller, while button, key, mouse and touch
 * handlers route into Select, ConfirmArmy, HighlightArmy and Cancel, and a select press on the
 * first controller calls StartGame once every player is confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA.UI;
using AngelXNA.Messaging;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Net;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using TBS.Properties;

namespace TBS
{

    // ***************************************************************************************
    //  
    //  CLASS: ScreenArmySelect
    //  
    public class ScreenArmySelect : Screen, IMessageListener
    {
        /// <summary>
        /// Layout of the highlight frames: slot t's frame is placed at (LEFT_OFFSET + PLAYER_WIDTH
        /// * t, TOP_OFFSET) and sized PLAYER_WIDTH + 5 by PLAYER_HEIGHT, so slot 2 lands at (526,
        /// 100) with a size of 233 by 305.
        /// </summary>
        private const int TOP_OFFSET = 100;
        private const int PLAYER_HEIGHT = 305;
        /// <summary>
        /// Seconds a slot waits after Add before its general sprite becomes visible, so the poof
        /// effect starts before the general appears.
        /// </summary>
        private const float DISPLAY_GENERAL_TIME = 0.15f;
        private const int LEFT_OFFSET = 70;
        /// <summary>
        /// Equals the 228-pixel spacing between the unit X positions that LoadArmies passes to
        /// ArmySelect (184, 412, 640, 868, 1096), which keeps each frame in line with its unit.
        /// </summary>
        private const int PLAYER_WIDTH = 228;

        private const int TEAMSELECTOR_OFFSETY = 60;
        /// <summary>
        /// Message name that Update broadcasts while the menu background is still loading; Start
        /// subscribes to it and ReceiveMessage handles it.
        /// </summary>
        private const string s_bkgdUpdMsgName = "NetArmySelectMenuLayerChange";
        /// <summary>
        /// Slot count. Slot indices run from 0 to 4, while the army number 5 used by DisableArmy,
        /// FixUpArmies and the async start blob stands for slot 4.
        /// </summary>
        private const int NUM_ARMIES = 5;

        /// <summary>
        /// Static so the slots survive between visits. Entries stay null until LoadArmies has run,
        /// and Stop nulls them again only when it finds a load still running.
        /// </summary>
        protected static ArmySelect[] s_armies = new ArmySelect[NUM_ARMIES];
        /// <summary>
        /// Flags for slots nobody may choose, set through DisableArmy and all cleared by
        /// EnableArmies when the screen stops. GetPrevArmy, GetNextArmy and the mouse and touch
        /// handlers skip flagged slots.
        /// </summary>
        protected static bool[] s_armiesDisabled = new bool[NUM_ARMIES];

        /// <summary>
        /// Name of the screen that CancelGame moves back to, chosen in Start from the screen that
        /// led here.
        /// </summary>
        protected string m_prevScreenName;
        protected TBSFEMenuButton m_continueLabel;
        protected TBSFEMenuButton m_cancelLabel;
        protected TBSFEMenuButton m_hotseatLabel;
        /// <summary>
        /// Press-start prompt that UpdateControllerJoinLabel shows when a connected pad has no
        /// joined player and there is still room in the match.
        /// </summary>
        protected UILabel m_controllerJoinLabel;

        /// <summary>
        /// Roster size in async games, which OnViewCardsButtonDown uses to decide whether to open
        /// the gamer-card picker; BkgdLoadCompleted resets it to -1.
        /// </summary>
        private int m_numGamers = 0;
        /// <summary>
        /// Hotseat players added on this visit, counted toward the NumArmies limit in
        /// CanAddHotseatPlayer; AddHotseatPlayer raises it and Cancel lowers it when it removes
        /// one.
        /// </summary>
        protected int m_numHotseatPlayers = 0;

        /// <summary>
        /// Last result of CheckAllConfirmed, kept so UpdateContinueLabel reacts only to changes and
        /// Select knows whether a press on the first controller starts the game.
        /// </summary>
        protected bool m_bAllConfirmed = false;
        private int m_numConfirmed = 0;
        /// <summary>
        /// Set in Start so the first Update after loading plays the poof sound once for the slots
        /// that are appearing.
        /// </summary>
        private bool m_bPlaySound = false;
        /// <summary>
        /// Set by StartGame in async games. While it is true, Update stops handling player input
        /// and Cancel does nothing, until a failed start sends the screen back to the async game
        /// list.
        /// </summary>
        private bool m_bAsyncGameStarted = false;
        /// <summary>
        /// Defers InitPlayers to the first Update after BkgdLoadCompleted, when the slots exist and
        /// have been added to the world.
        /// </summary>
        private bool m_bNeedPlayerInit = false;

        /// <summary>
        /// Left/right picker offering two teams. Its option index is written straight into
        /// TBSPlayer.Team, so option 0 is team 0 and option 1 is team 1.
        /// </summary>
        protected class TeamSelector : UIOptionSelectorBox
        {
            public TBSPlayer Player
            {
                set
                {
                    m_player = value;
                }

                get
                {
                    return m_player;
                }
            }

            public TBSPlayer m_player;

            /// <summary>
            /// Position adjustment is switched off here because ArmySelect places the picker using
            /// resolution-adjusted unit coordinates plus a height-scaled offset.
            /// </summary>
            public TeamSelector() 
            {
                BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;

                SelectDirection = SelectType.LeftRight;

                FontName = "ShowcardGothic";
                AddOptionText(Properties.AllResources.FE_MATCH_TEAM1);
                AddOptionText(Properties.AllResources.FE_MATCH_TEAM2);

                SetArrowSprite("UI\\selector_arrow_left", 10);
                HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
                HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            }
        }

        /// <summary>
        /// One selectable army slot. It owns its widgets and animation state machine, tracks which
        /// players are hovering on it and at most one confirmed player, and redraws its labels and
        /// animation whenever either of these changes.
        /// </summary>
        protected class ArmySelect
        {
            public UnitArchetype.TeamColor m_color;
            public UILabel m_confirmedLabel;
            public UILabel m_highlightedLabel;
            /// <summary>
            /// Highlight frame; its resolution-adjusted bounding box is the slot's hit area for
            /// mouse and touch input.
            /// </summary>
            public UIWidget m_highlight;
            public UISpriteWidget m_poof;
            public UISpriteWidget m_unit;

            private TeamSelector m_team;
            private bool m_bEnabled;

            /// <summary>
            /// Drives the general sprite through the idle, select, confirm and disabled animations;
            /// UpdateAnimState chooses the state.
            /// </summary>
            private AnimStateMachine m_unitAnimSM;
            /// <summary>
            /// Seconds since Add, compared with DISPLAY_GENERAL_TIME to decide when to reveal the
            /// unit.
            /// </summary>
            private float m_timer;

            /// <summary>
            /// Player who has locked this slot, or null. It is set only through Confirm.
            /// </summary>
            private TBSPlayer m_confirmedPlayer;
            public TBSPlayer ConfirmedPlayer
            {
                get { return m_confirmedPlayer; }
            }

            public BoundingBox2D ScreenBoundingBox
            {
                get { return m_highlight.ResolutionAdjustedScreenBoundingBox; }
            }

            public TeamSelector TeamSelector
            {
                get { return m_team; }
            }

            /// <summary>
            /// Builds every widget for one slot but adds none of them to the world; Add does that.
            /// screenX and screenY give the unit's position. The poof and the unit are both scaled
            /// to 0.68 of their loaded size and placed 15 pixels below that point.
            /// </summary>
            public ArmySelect(int screenX, int screenY, UnitArchetype.TeamColor team) 
            {
                m_color = team;

                // These sprites skip update and render while the loading display is active,
                // because this constructor runs inside the background load started by Start.
                m_poof = new ThreadLoadUISpriteWidget();
                m_poof.LoadASEFile("Anims/EFX/new_poof.ase", true);
                m_poof.ScreenPosition = new Vector2(screenX, screenY + 15);
                m_poof.ScreenSize = m_poof.ScreenSize * 0.68f;

                m_unit = new ThreadLoadUISpriteWidget();
                m_unit.LoadASEFile("Anims/Units/General.ase", true);
                m_unit.ScreenPosition = new Vector2(screenX, screenY + 15);
                m_unit.ScreenSize = m_unit.ScreenSize * 0.68f;

                m_poof.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
                m_unit.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;

                m_unitAnimSM = new AnimStateMachine();
                m_unitAnimSM.Owner = m_unit;
                m_unitAnimSM.Sprite = m_unit.SpriteObject;

                // Idle is the default state. The disabled and confirm states hold their last
                // frame, while select plays once and then returns to idle.
                AnimState a = new AnimState_Idle("IDLE");
                m_unitAnimSM.AddDefaultState("idle", a);

                a = new AnimState_PlayCustomHold("SKULL_helmet_idle");
                m_unitAnimSM.AddState("disabled", a);

                a = new AnimState_PlayCustomHold("Select_Screen");
                m_unitAnimSM.AddState("confirm", a);

                a = new AnimState_PlayCustom("Select_bump_idle");
                ((AnimState_PlayCustom)a).NextStateName = "idle";
                m_unitAnimSM.AddState("select", a);

                // Hidden until Confirm puts a team-mode player into team selection; OnTeamSelect
                // checks each change the player makes.
                m_team = new TeamSelector();
                m_team.OnSelected += OnTeamSelect;
                m_team.Visible = false;

                // Tints the general sprite and the poof with this slot's team color.
                UnitArchetypes.P1General.TintUnit(m_unit.SpriteObject, m_color);
                Shrine.TintPoof(m_poof, m_color);

                m_confirmedLabel = new UILabel();
                m_confirmedLabel.FontName = "CustardParse";
                m_confirmedLabel.HorizontalAlignment = TextActor.Alignment.Center;
                m_confirmedLabel.ScreenPosition = new Vector2(screenX, screenY + 50);
                // Asian-language fonts get no negative line spacing; other languages pull the
                // lines of the ready label 12 pixels closer together.
                if (((TBSGameManager)World.Instance.GameManager).IsAsianLanguage())
                {
                    m_confirmedLabel.LineSpacing = 0;
                }
                else
                {
                    m_confirmedLabel.LineSpacing = -12;
                }

                m_highlightedLabel = new UILabel();
                m_highlightedLabel.FontName = "CustardPlayerName";
                m_highlightedLabel.HorizontalAlignment = TextActor.Alignment.Left;
                m_highlightedLabel.LineSpacing = 5;
                m_highlightedLabel.DropShadowColor = Color.Black;

                m_confirmedLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                m_highlightedLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;

                // Positions the name label and fills it while no players are listed yet; this also
                // sets the first animation state.
                UpdateHighlightString(false);

                m_highlight = new UIWidget();
                m_highlight.SetSprite("UI/playersel_cursor_choosing");

                // Clamps the color's integer value to the last slot, so a color value of 5 or more
                // places its frame where slot 4's frame goes. Slot 2, for example, puts the frame
                // at x = 70 + 228 * 2 = 526.
                int t = (int)team;
                if (t >= ScreenArmySelect.NUM_ARMIES) { t = ScreenArmySelect.NUM_ARMIES - 1; }
                m_highlight.ScreenPosition = new Vector2(LEFT_OFFSET + PLAYER_WIDTH * t, TOP_OFFSET);
                m_highlight.ScreenSize = new Vector2(PLAYER_WIDTH + 5, PLAYER_HEIGHT);

                m_highlight.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            }

            /// <summary>
            /// Resets the slot and adds its widgets to the UI layer each time the screen starts.
            /// bDisabled marks a slot that nobody may take, and UpdateAnimState shows such a slot
            /// with the held confirm pose.
            /// </summary>
            public void Add(bool bDisabled)
            {
                m_highlightedLabel.Clear();
                m_confirmedLabel.Clear();
                m_highlightedLabel.Visible = true;
                m_highlightedLabel.Enabled = true;
                m_confirmedLabel.Visible = true;
                m_confirmedLabel.Enabled = true;

                // Preload these right away so we'll be ready by the time we need to do anything with them
                World.Instance.Add(m_unit, "UI");
                World.Instance.Add(m_confirmedLabel, "UI");
                World.Instance.Add(m_highlightedLabel, "UI");
                World.Instance.Add(m_highlight, "UI");
                World.Instance.Add(m_team, "UI");
                World.Instance.Add(m_poof, "UI");
                // The unit stays hidden until Update has counted DISPLAY_GENERAL_TIME from this
                // point, while the poof plays immediately.
                m_unit.Visible = false;
                m_unit.Enabled = true;
                m_unit.ScreenSize = m_unit.ScreenSize;

                m_highlight.Visible = false;
                m_team.Visible = false;

                m_timer = 0.0f;
                m_bEnabled = !bDisabled;

                // Vertical gap between the unit and the team picker, scaled by the window height
                // relative to the base height; a window twice the base height gives 120.
                float r = 60.0f * (World.Instance.Camera.WindowHeight / UIWidget.BaseWindowHeight); // (( 60 / 480 ) = the 60 pixel over right )

                // Centers the picker under the unit by subtracting half the picker's width from
                // the unit's X, then shifts it 5 pixels to the right.
                m_team.ScreenPosition = new Vector2((m_unit.ResolutionAdjustedScreenPosition.X - (m_team.ResolutionAdjustedScreenBoundingBox).Width * 0.5f) + 5, m_unit.ResolutionAdjustedScreenPosition.Y + r);

                m_unit.Color = Color.White;
                m_poof.PlayAnimNoBlend("poof", false);
                m_poof.Visible = true;
                m_poof.Enabled = true;
                // Forces idle even if the state machine was left in another state on the previous
                // visit.
                m_unitAnimSM.GoToState("idle", true);

                // The hover list starts empty and InitPlayers refills it afterwards. The clear is
                // locked because PlayerSelect, PlayerDeselect and Remove lock the same list.
                lock (m_selPlayers) { m_selPlayers.Clear(); }
            }

            /// <summary>
            /// Advances the animation and reveals the general once DISPLAY_GENERAL_TIME has passed.
            /// It then applies the animation state, which hover and confirm changes may have
            /// altered while the general was hidden.
            /// </summary>
            public void Update(float dt)
            {
                m_unitAnimSM.Update(dt);

                m_timer += dt;

                if (!m_unit.Visible && m_timer > DISPLAY_GENERAL_TIME)
                {
                    m_unit.Visible = true;
                    UpdateAnimState();
                }
            }

            /// <summary>
            /// Clears the confirmed player through Confirm(null), which also hides the team picker,
            /// before it takes the widgets out of the world.
            /// </summary>
            public void Remove()
            {
                m_highlightedLabel.Clear();

                Confirm(null);
                World.Instance.Remove(m_unit);
                World.Instance.Remove(m_confirmedLabel);
                World.Instance.Remove(m_highlightedLabel);
                World.Instance.Remove(m_highlight);
                World.Instance.Remove(m_team);
                World.Instance.Remove(m_poof);

                lock (m_selPlayers) { m_selPlayers.Clear(); }
            }

            /// <summary>
            /// OnPlayerJoin reads this to find an empty slot for a newly joined player.
            /// </summary>
            public bool HasSelectedPlayers()
            {
                return m_selPlayers.Count > 0;
            }

            /// <summary>
            /// Adds a hovering player once and ignores duplicates. The first hover after the frame
            /// was hidden shows the frame, using the selected sprite if someone has already
            /// confirmed here, and resets the picker to the confirmed player's team when that same
            /// player comes back.
            /// </summary>
            public void PlayerSelect(TBSPlayer player)
            {
                lock (m_selPlayers)
                {
                    if (!m_selPlayers.Contains(player))
                    {
                        m_selPlayers.Add(player);

                        UpdateHighlightString(m_confirmedPlayer != null);

                        if (!m_highlight.Visible)
                        {
                            m_highlight.Visible = true;
                            if (ConfirmedPlayer == null)
                            {
                                m_highlight.SetSprite("UI/playersel_cursor_choosing");
                            }
                            else
                            {
                                m_highlight.SetSprite("UI/playersel_cursor_selected");
                                if (player == m_confirmedPlayer && player.Team >= 0)
                                {
                                    m_team.SelectedOption = player.Team;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Shows a slot claimed by a remote player in an async game: the selected frame, a
            /// ready label that names the team in team mode, and the player's gamertag. With no
            /// player or no start-game blob, only the frame changes.
            /// </summary>
            public void AsyncRemotePlayerSelect(AsyncPlayer player)
            {
                AsyncGameSession session = ScreenAsyncGameList.GetSession();
                TBSAsyncBlob_StartGame blob = (session != null) ? (session.CustomData as TBSAsyncBlob_StartGame) : null;

                m_highlight.Visible = true;
                m_highlight.SetSprite("UI/playersel_cursor_selected");
                m_confirmedLabel.Clear();

                if( player != null && blob != null )
                {
                    m_team.Visible = false;
                    m_team.HasFocus = false;

                    m_confirmedLabel.Visible = true;
                    if (ScreenPlayLevel.IsTeamMode())
                    {
                        if (blob.GetPlayerTeam(player) == 0)
                        {
                            m_confirmedLabel.AddText(Properties.AllResources.FE_MATCH_PLAYERTEAM1READY);
                        }
                        else
                        {
                            m_confirmedLabel.AddText(Properties.AllResources.FE_MATCH_PLAYERTEAM2READY);
                        }
                    }
                    else
                    {
                        m_confirmedLabel.AddText(Properties.AllResources.FE_MATCH_PLAYERREADY);
                    }

                    // Moves the name label to its confirmed offset; the names it writes are
                    // cleared on the next line and replaced with the gamertag.
                    UpdateHighlightString(true);

                    m_highlightedLabel.Clear();
                    AddPlayerName(m_highlightedLabel, player.Gamertag, false);
                }
            }

            /// <summary>
            /// Removes a hovering player. The frame hides when nobody is left, and if this player
            /// had confirmed here the slot is released. A player who is not in the list changes
            /// nothing.
            /// </summary>
            public void PlayerDeselect(TBSPlayer player)
            {
                lock (m_selPlayers)
                {
                    if (m_selPlayers.Remove(player))
                    {
                        if (m_selPlayers.Count == 0)
                        {
                            m_highlight.Visible = false;
                        }

                        if (ConfirmedPlayer == player)
                        {
                            Confirm(null);
                        }

                        UpdateHighlightString(m_confirmedPlayer != null);
                    }
                }
            }

            /// <summary>
            /// Returns the live list rather than a copy; HighlightArmy reads it to find other slots
            /// that still hold a player.
            /// </summary>
            public System.Collections.Generic.List<TBSPlayer> SelectedPlayers
            {
                get { return m_selPlayers; }
            }
            public System.Collections.Generic.List<TBSPlayer> m_selPlayers = new System.Collections.Generic.List<TBSPlayer>();

            /// <summary>
            /// Rebuilds the name label from the hover list, one name per line. bConfirmed moves the
            /// label 15 pixels lower; for slot 0 (unit x 184) in a non-Asian language the label
            /// goes to (93, 131) when confirmed and to (93, 116) otherwise. Once a player has
            /// confirmed, the names of the other hovering players are grayed.
            /// </summary>
            public void UpdateHighlightString(bool bConfirmed)
            {
                int s = (bConfirmed ? 15 : 0);
                if (((TBSGameManager)World.Instance.GameManager).IsAsianLanguage())
                    m_highlightedLabel.ScreenPosition = new Vector2(m_unit.ScreenPosition.X - 114f + 23, 122 + s);
                else
                    m_highlightedLabel.ScreenPosition = new Vector2(m_unit.ScreenPosition.X - 114f + 23, 116 + s);

                m_highlightedLabel.Clear();

                for (int i = 0; i < m_selPlayers.Count; i++)
                {
                    AddPlayerName(m_highlightedLabel, m_selPlayers[i].Name, m_confirmedPlayer != null && m_confirmedPlayer != m_selPlayers[i]);
                    m_highlightedLabel.NewLine();
                }

                UpdateAnimState();
            }

            /// <summary>
            /// Priority order: a disabled slot and a confirmed slot both hold the confirm pose,
            /// hovering players trigger the one-shot select bump, and an empty slot returns to idle
            /// without restarting idle if it is already playing.
            /// </summary>
            private void UpdateAnimState()
            {
                if (!m_bEnabled)
                {
                    m_unitAnimSM.GoToState("confirm");
                }
                else if (m_confirmedPlayer != null)
                {
                    m_unitAnimSM.GoToState("confirm");
                }
                else if (m_selPlayers.Count > 0)
                {
                    m_unitAnimSM.GoToState("select", true);
                }
                else
                {
                    if (!m_unitAnimSM.IsInState("idle"))
                    {
                        m_unitAnimSM.GoToState("idle");
                    }
                }
            }

            /// <summary>
            /// Splits long names so they fit the frame, but only when the text is wider than the
            /// frame minus 36 pixels and longer than 15 characters. The first 15 characters are
            /// then followed by a hyphen and a line break, so a 20-character name becomes 15
            /// characters and a hyphen, then the last 5 on the next line. bDisabled wraps the name
            /// in lightgray color tags.
            /// </summary>
            private void AddPlayerName(UILabel l, string playerName, bool bDisabled)
            {
                if (FontCache.Instance.GetTextExtents(playerName, l.FontName).X > m_highlight.ResolutionAdjustedScreenSize.X - 36f)
                {
                    // NOTE: this assumes we never touch/scale the size of the HighlightLabel
                    if (playerName.Length > 15)
                    {
                        playerName = playerName.Substring(0, 15) + "-\r\n" + playerName.Substring(15, playerName.Length - 15);
                    }
                }

                if (bDisabled)
                {
                    playerName = "<lightgray>" + playerName + "</lightgray>";
                }

                l.AddText(playerName);
            }

            /// <summary>
            /// Sets or clears the confirmed player and refreshes the label, frame sprite, team
            /// picker and animation. In team mode, a player in TEAMSELECT gets the picker instead
            /// of a ready label, and a later Confirm, after the state has become CONFIRMED, shows
            /// that team's ready text. Passing null releases the slot.
            /// </summary>
            public void Confirm(TBSPlayer player)
            {
                m_confirmedLabel.Clear();

                m_confirmedPlayer = player;
                UpdateHighlightString(m_confirmedPlayer != null);

                if (player != null)
                {
                    if (ScreenPlayLevel.IsTeamMode() && player.State == TBSPlayer.PlayerState.TEAMSELECT)
                    {
                        m_team.Visible = true;
                        // Only controller indices 0 to 3 can be cast to a PlayerIndex, so only
                        // those players give the picker input focus.
                        if (player.ControllerIndex >= 0 && player.ControllerIndex < 4)
                        {
                            m_team.HasFocus = true;
                            m_team.PlayerIndex = (PlayerIndex)player.ControllerIndex;

                            float r = 60.0f * (World.Instance.Camera.WindowHeight / UIWidget.BaseWindowHeight); // (( 60 / 480 ) = the 60 pixel over right )

                            m_team.ScreenPosition = new Vector2((m_unit.ResolutionAdjustedScreenPosition.X - (m_team.ResolutionAdjustedScreenBoundingBox).Width * 0.5f) + 5, m_unit.ResolutionAdjustedScreenPosition.Y + r);
                        }

                        // A remote player's team comes from their own choice and is kept only when
                        // it is 0 or 1. Anyone else gets team 0 while it has fewer than two
                        // members and team 1 otherwise, so with two players already on team 0 the
                        // new player lands on team 1. The chosen team is written back to the
                        // player.
                        if (player.NetGamer != null && !player.NetGamer.IsLocal && player.Team >= 0 && player.Team < 2)
                        {
                            m_team.SelectedOption = player.Team;
                        }
                        else
                        {
                            if (ScreenArmySelect.GetNumPlayersOnTeam(0) < 2)
                            {
                                m_team.SelectedOption = 0;
                            }
                            else
                            {
                                m_team.SelectedOption = 1;
                            }
                            player.Team = m_team.SelectedOption;
                        }
                    }
                    else
                    {
                        m_team.Visible = false;
                        m_team.HasFocus = false;
                        if (ScreenPlayLevel.IsTeamMode())
                        {
                            if (player.Team == 0)
                            {
                                m_confirmedLabel.AddText(Properties.AllResources.FE_MATCH_PLAYERTEAM1READY);
                            }
                            else
                            {
                                m_confirmedLabel.AddText(Properties.AllResources.FE_MATCH_PLAYERTEAM2READY);
                            }
                        }
                        else
                        {
                            m_confirmedLabel.AddText(Properties.AllResources.FE_MATCH_PLAYERREADY);
                        }
                    }

                    m_highlight.SetSprite("UI/playersel_cursor_selected");
                }
                else
                {
                    m_team.Visible = false;
                    m_team.HasFocus = false;
                    m_highlight.SetSprite("UI/playersel_cursor_choosing");
                }

                UpdateAnimState();
            }

            /// <summary>
            /// Handles a change on the team picker. A local or non-network confirmed player may not
            /// move onto a team that already has three or more members, and setting e.Cancel
            /// rejects such a change. An accepted change is stored on the player and, for a local
            /// player in a network game, sent to every peer.
            /// </summary>
            private void OnTeamSelect(object sender, UICancelEventArgs e)
            {
                if (m_confirmedPlayer == null)
                {
                    return;
                }

                if (m_confirmedPlayer.NetGamer == null || m_confirmedPlayer.NetGamer.IsLocal)		// Sometimes the race condition between the net and local cancelled the local player - never sent over the net packet.
                {
                    int numOnTeam = ScreenArmySelect.GetNumPlayersOnTeam(m_team.SelectedOption);

                 	bool bCancel =  ( numOnTeam >= 3 );

                   	if ( bCancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                m_confirmedPlayer.Team = m_team.SelectedOption;

                if (World.Instance.IsNetGame && m_confirmedPlayer.NetGamer != null && m_confirmedPlayer.NetGamer.IsLocal)
                {
                    NetPkt_PlayerSelect pkt = NetPkt_PlayerSelect.CreatePacket(m_confirmedPlayer);
                    World.Instance.NetGameManager.SendAll(pkt);
                }
            }

            /// <summary>
            /// Sprite widget that neither updates nor draws while the loading display is active, so
            /// slots built during the background load stay inert until the load finishes.
            /// </summary>
            private class ThreadLoadUISpriteWidget : UISpriteWidget
            {
                public override void Update(GameTime aTime)
                {
                    if (LoadingDisplay.Instance.IsActive)
                    {
                        return;
                    }

                    base.Update(aTime);
                }

                public override void Render(Camera aCamera, GraphicsDevice aDevice)
                {
                    if (LoadingDisplay.Instance.IsActive)
                    {
                        return;
                    }

                    base.Render(aCamera, aDevice);
                }
            }
        }

        /// <summary>
        /// Per-controller countdown in seconds, indexed 0 to 3. HighlightArmy sets it to
        /// Screen.INPUT_DELAY and Update counts it down, ignoring left/right for that controller
        /// until it reaches zero, so a held direction moves one slot per delay.
        /// </summary>
        private float[] m_inputDelays = new float[4] { 0.0f, 0.0f, 0.0f, 0.0f };

        /// <summary>
        /// Counts the members of a team. In an async game with a start-game blob it counts the four
        /// stored player teams, so teams 0, 1, 0, 1 give 2 for team 0; otherwise it asks the player
        /// list.
        /// </summary>
        private static int GetNumPlayersOnTeam(int team)
        {
            if (ScreenPlayLevel.IsAsyncGame)
            {
                AsyncGameSession session = ScreenAsyncGameList.GetSession();
                TBSAsyncBlob_StartGame blob = (session != null) ? (session.CustomData as TBSAsyncBlob_StartGame) : null;
                if (blob != null)
                {
                    int count = 0;
                    if( blob.P1Team == team ) { count++; }
                    if( blob.P2Team == team ) { count++; }
                    if( blob.P3Team == team ) { count++; }
                    if( blob.P4Team == team ) { count++; }
                    return count;
                }
            }
            return TBSPlayerList.Instance.GetNumPlayersOnTeam(team);
        }

        /// <summary>
        /// Creates the bottom button labels and the press-start prompt; their text is set later in
        /// BkgdLoadCompleted.
        /// </summary>
        public ScreenArmySelect()
        {
            m_continueLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
            m_continueLabel.ClientDock = UIWidget.ClientDockType.BottomCenter;
            m_continueLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;

            m_cancelLabel = new TBSFEMenuButton(InputManager.GamePadButton.B);
            m_cancelLabel.ClientDock = UIWidget.ClientDockType.BottomCenter;
            m_cancelLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;

            m_hotseatLabel = new TBSFEMenuButton(InputManager.GamePadButton.X);
            m_hotseatLabel.HorizontalAlignment = TextActor.Alignment.Left;
            m_hotseatLabel.ClientDock = UIWidget.ClientDockType.BottomRight;
            m_hotseatLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;

            // High-resolution builds scale the offsets by the activity's ScreenScale; with a scale
            // of 2, the continue label sits at (-320, -370) from bottom center.
            if (skullsoftheshogun.droid.MainActivity.HighRes)
            {
                m_continueLabel.ClientPosition = new Vector2(-160 * skullsoftheshogun.droid.MainActivity.ScreenScale, -185 * skullsoftheshogun.droid.MainActivity.ScreenScale);
                m_cancelLabel.ClientPosition = new Vector2(-160 * skullsoftheshogun.droid.MainActivity.ScreenScale, -125 * skullsoftheshogun.droid.MainActivity.ScreenScale);
                m_hotseatLabel.ClientPosition = new Vector2(150 * skullsoftheshogun.droid.MainActivity.ScreenScale, -185 * skullsoftheshogun.droid.MainActivity.ScreenScale);
            }
            else
            {
                m_continueLabel.ClientPosition = new Vector2(-160, -205);
                m_cancelLabel.ClientPosition = new Vector2(-160, -145);
                m_hotseatLabel.ClientPosition = new Vector2(150, -145);
            }

            m_controllerJoinLabel = new UILabel();
            m_controllerJoinLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_controllerJoinLabel.ClientDock = UIWidget.ClientDockType.TopCenter;
            m_controllerJoinLabel.ClientPosition = new Vector2(0, 50);
            m_controllerJoinLabel.FontName = "FEMenuLabel";
            m_controllerJoinLabel.AddText(Properties.AllResources.FE_MATCH_PRESSSTART);
            m_controllerJoinLabel.Visible = false;

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
        }

        /// <summary>
        /// Subscribes to the background-loading message, starts the title music unless it is
        /// already playing, resets guests and chooses the screen to go back to. The first visit
        /// builds the slots on the loading display; later visits go directly to the finished state.
        /// </summary>
        public override void Start()
        {
            Switchboard.Instance.Subscribe(s_bkgdUpdMsgName, this);

            m_bAsyncGameStarted = false;
            m_bPlaySound = true;

            if (!World.Instance.SoundManager.IsPlaying("TitleMusic"))
            {
                World.Instance.SoundManager.PlayMusic("TitleMusic");
            }

            CheckToInvalidateGuests();

            // Returns to the screen that led here when it is one of the four match-setup screens;
            // otherwise the back target is the async list or the multiplayer menu, depending on
            // the game type.
            Screen lastMenuScreen = World.Instance.GameManager.GetPreviousScreen();
            if (lastMenuScreen is ScreenNetSelect || lastMenuScreen is ScreenLocalCreateGame || lastMenuScreen is ScreenAsyncCreateGame || lastMenuScreen is ScreenAsyncGameList)
            {
                m_prevScreenName = lastMenuScreen.Name;
            }
            else if (ScreenPlayLevel.IsAsyncGame)
            {
                m_prevScreenName = "AsyncGameList";
            }
            else
            {
                m_prevScreenName = "MultiplayerSelect";
            }

            TBSScreenMenu.Menu(TBSScreenMenu.MenuAnim.ArmySelect);

            // Slot 0 stands for the whole array because LoadArmies creates all five slots
            // together.
            if (s_armies[0] == null)
            {
                TBSScreenMenu.AddBkgdLoading();

                TBSGameManager.SetLoadingText();
                LoadingDisplay.Instance.BackgroundImageName = null;             // There is no background image
                LoadingDisplay.Instance.ClearDisplay = false;
                // BkgdLoadWork builds the slots during the load, and BkgdLoadCompleted finishes
                // the screen setup when the load ends.
                LoadingDisplay.Instance.DoLoad += BkgdLoadWork;
                LoadingDisplay.Instance.OnLoadCompleted += BkgdLoadCompleted;
                LoadingDisplay.Instance.StartLoad();
            }
            else
            {
                TBSScreenMenu.AddBkgd();
                BkgdLoadCompleted(null, new EventArgs());
            }

        }

        /// <summary>
        /// Called from Start before the previous screen is examined; the base version tells the
        /// player list to invalidate guests.
        /// </summary>
        protected virtual void CheckToInvalidateGuests()
        {
            TBSPlayerList.Instance.InvalidateGuests();
        }

        private void BkgdLoadWork(object sender, EventArgs e)
        {
            LoadArmies();
        }

        /// <summary>
        /// Second half of starting the screen, run after the background load or directly from Start
        /// when the slots already exist. It hooks the player-list events, adds the labels and slots
        /// to the world and binds input, and it leaves InitPlayers to the next Update.
        /// </summary>
        private void BkgdLoadCompleted(object sender, EventArgs e)
        {
            m_continueLabel.Text = Properties.AllResources.FE_MATCH_SELECT;
            m_cancelLabel.Text = Properties.AllResources.FE_MATCH_CANCEL;
            m_hotseatLabel.Text = Properties.AllResources.FE_MATCH_ADD_PLAYER;

            m_numHotseatPlayers = 0;

            TBSPlayerList.Instance.OnPlayerJoin += OnPlayerJoin;
            TBSPlayerList.Instance.OnPlayerLeave += OnPlayerLeave;
            TBSPlayerList.Instance.OnPlayerControllerDisconnect += OnPlayerControllerDisconnect;

            base.Start();

            m_controllerJoinLabel.Visible = false;

            UpdateHotseatLabel();
            // Stays -1 unless UpdateGamerCardButton fills it in, which it does only in async
            // games, so the gamer-card dialog is never offered outside them.
            m_numGamers = -1;
            UpdateGamerCardButton();

            World.Instance.Add(m_cancelLabel);
            World.Instance.Add(m_continueLabel);
            World.Instance.Add(m_hotseatLabel);
            World.Instance.Add(m_controllerJoinLabel);

            // Each slot's disabled flag must already be set through DisableArmy at this point,
            // because Add reads it.
            for (int i = 0; i < NUM_ARMIES; i++)
            {
                if (s_armies[i] != null)
                {
                    s_armies[i].Add(s_armiesDisabled[i]);
                }
            }

            m_bNeedPlayerInit = true;

            // Each binding passes this screen as its owner, and Stop removes each one with the
            // same arguments.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnStartButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnSelectButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Back, OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Delete, OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnEscapeKeyDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, OnHotseatButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.X, OnHotseatKeyDown, this);

            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnViewCardsButtonDown, this);

            TBSScreenMenu.UpdateBkgdLoading();
        }

        /// <summary>
        /// Only the first controller may open gamer cards, and only when an async roster has more
        /// than one gamer.
        /// </summary>
        public void OnViewCardsButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || controllerIndex != (int)Screen.GetFirstController())
            {
                return;
            }

            if (m_numGamers > 1)
            {
                World.Instance.GameManager.AddDialog(DialogSelectGamerCard.Create((PlayerIndex)controllerIndex));
            }
            else
            {
                Microsoft.Xna.Framework.GamerServices.Gamer gamer = null;

                try
                {
                    gamer = World.Instance.GameManager.GetActivatedGamer();
                }
                catch
                {
                    // activated gamer went away.
                }
            }
        }

        /// <summary>
        /// Restores the state players bring with them onto this screen. In async games only the
        /// first signed-in gamer is placed. Players with a valid army who were confirmed, or who
        /// are remote, have that army cleared and applied again through ConfirmArmy or
        /// HighlightArmy so that the slot widgets catch up; other players get a default army.
        /// Afterwards, in an async game, each disabled slot is shown as claimed by the roster
        /// member whose stored army matches it.
        /// </summary>
        public virtual void InitPlayers()
        {
            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; i++)
            {
                TBSPlayer player = TBSPlayerList.Instance.Players[i];

                if (player != null && player.State != TBSPlayer.PlayerState.AVAILABLE && player.State != TBSPlayer.PlayerState.DISCONNECTED)
                {
                    if (!ScreenPlayLevel.IsAsyncGame || (player.Gamer == World.Instance.GameManager.GetFirstSignedInGamer()))
                    {
                        bool bIsNetwork = player.NetGamer != null && !player.NetGamer.IsLocal;
                        bool bIsConfirmed = player.State == TBSPlayer.PlayerState.TEAMSELECT || player.State == TBSPlayer.PlayerState.CONFIRMED;

                        if ((bIsNetwork || bIsConfirmed) && player.Army >= 0 && player.Army < s_armies.Length)
                        {
                            int army = player.Army;

                            // Local confirmed players are stepped back one stage, from CONFIRMED
                            // to TEAMSELECT in team mode and to JOINED in every other case,
                            // because ConfirmArmy below moves them forward one stage again.
                            if (!bIsNetwork)
                            {
                                if (ScreenPlayLevel.IsTeamMode() && player.State == TBSPlayer.PlayerState.CONFIRMED)
                                {
                                    player.State = TBSPlayer.PlayerState.TEAMSELECT;
                                }
                                else
                                {
                                    player.State = TBSPlayer.PlayerState.JOINED;
                                }
                            }
                            else if (player.State == TBSPlayer.PlayerState.TEAMSELECT)
                            {
                                player.State = TBSPlayer.PlayerState.JOINED;
                            }
                            else if (player.State == TBSPlayer.PlayerState.CONFIRMED)
                            {
                                if (ScreenPlayLevel.IsTeamMode())
                                {
                                    player.State = TBSPlayer.PlayerState.TEAMSELECT;
                                }
                                else
                                {
                                    player.State = TBSPlayer.PlayerState.JOINED;
                                }
                            }

                            // Cleared so that HighlightArmy finds no old slot to deselect and
                            // registers the player fresh on the saved army.
                            player.Army = -1;
                            if (bIsConfirmed)
                            {
                                ConfirmArmy(player, army, false);
                            }
                            else
                            {
                                HighlightArmy(player, army, false);
                            }
                        }
                        else 
                        {
                            // Players without a usable army start on slot 0. Async games step past
                            // disabled slots, starting from the player's list index, so player
                            // index 0 with slot 0 disabled moves to slot 1. Network games take the
                            // first slot that no other player occupies.
                            int army = 0;
                            if (ScreenPlayLevel.IsAsyncGame)
                            {
                                int numTries = 0;
                                while( s_armiesDisabled[army] && numTries < NUM_ARMIES )
                                {
                                    numTries++;
                                    army = ((i + numTries) % NUM_ARMIES);
                                }
                            }
                            else if (World.Instance.IsNetGame)
                            {
                                for (int j = 0; j < NUM_ARMIES; j++)
                                {
                                    int k = (army + j) % NUM_ARMIES;

                                    if (!TBSPlayerList.Instance.HasOtherPlayerOnArmy(k, player))
                                    {
                                        army = k;
                                        break;
                                    }
                                }
                            }
                            HighlightArmy(player, army, false);
                        }
                    }
                }
            }

            // Marks each disabled slot with the roster member whose stored army matches it,
            // treating army 5 in the blob as slot 4. If several roster members match, the last one
            // in the roster wins.
            if (ScreenPlayLevel.IsAsyncGame)
            {
                AsyncGameSession session = ScreenAsyncGameList.GetSession();
                TBSAsyncBlob_StartGame blob = (session != null) ? (session.CustomData as TBSAsyncBlob_StartGame) : null;

                if (session != null && blob != null)
                {
                    for (int army = 0; army < s_armies.Length; army++)
                    {
                        if (s_armiesDisabled[army])
                        {
                            AsyncPlayer player = null;
                            for (int i = 0; i < session.Roster.Count; i++)
                            {
                                int selArmy = blob.GetPlayerArmy(session.Roster[i]);
                                if (selArmy == NUM_ARMIES) { selArmy = NUM_ARMIES - 1; }
                                if (selArmy == army)
                                {
                                    player = session.Roster[i];
                                }
                            }
                            
                            if (player != null)
                            {
                                s_armies[army].AsyncRemotePlayerSelect(player);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes Start: clears the disabled flags, unhooks the events, and removes the widgets and
        /// input bindings.
        /// </summary>
        public override void Stop()
        {
            Switchboard.Instance.Unsubscribe(s_bkgdUpdMsgName, this);

            EnableArmies();

            // An unfinished load may have built only some of the slots, so all of them are nulled
            // and the next Start loads them again.
            if (LoadingDisplay.Instance.IsActive)
            {
                LoadingDisplay.Instance.AbortLoad();
                for (int i = 0; i < s_armies.Length; i++)
                {
                    s_armies[i] = null;
                }
            }

            TBSPlayerList.Instance.OnPlayerJoin -= OnPlayerJoin;
            TBSPlayerList.Instance.OnPlayerLeave -= OnPlayerLeave;
            TBSPlayerList.Instance.OnPlayerControllerDisconnect -= OnPlayerControllerDisconnect;

            TBSScreenMenu.RemoveBkgd();

            World.Instance.Remove(m_continueLabel);
            World.Instance.Remove(m_cancelLabel);
            World.Instance.Remove(m_hotseatLabel);
            World.Instance.Remove(m_controllerJoinLabel);

            for (int i = 0; i < s_armies.Length; i++)
            {
                if (s_armies[i] != null)
                {
                    s_armies[i].Remove();
                }
            }

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnStartButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnSelectButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Back, OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Delete, OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnEscapeKeyDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, OnHotseatButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.X, OnHotseatKeyDown, this);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnViewCardsButtonDown, this);

            base.Stop();
        }

        /// <summary>
        /// Per-frame loop, which does nothing while the loading display is active. After that it
        /// keeps the background loading animation running, plays the arrival sound once, restores
        /// the players once and animates the slots, then reads left/right input for every player
        /// whose army is not locked.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            if (LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            // ReceiveMessage acts on this broadcast only while this screen is the current one.
            if (TBSScreenMenu.IsBkgdLoading())
            {
                Switchboard.Instance.Broadcast(new Message(s_bkgdUpdMsgName));
            }

            if (m_bPlaySound)
            {
                m_bPlaySound = false;

                World.Instance.SoundManager.PlayInGameSound("Poof", this);
                World.Instance.SoundManager.PlayInGameSound("Poof", this);
            }

            if (m_bNeedPlayerInit)
            {
                InitPlayers();
                m_bNeedPlayerInit = false;
            }

            float dt = (float)(aTime.ElapsedGameTime.TotalSeconds);

            for (int i = 0; i < s_armies.Length; i++)
            {
                if (s_armies[i] != null) s_armies[i].Update(dt);
            }

            // Once an async start is under way, the rest of the frame is skipped; if the start
            // fails, the screen returns to the async game list.
            if (m_bAsyncGameStarted)
            {
                if (ScreenAsyncGameList.IsStartFailed)
                {
                    m_bAsyncGameStarted = false;
                    World.Instance.GameManager.MoveTo("AsyncGameList");
                }
                return; 
            }

            UpdateControllerJoinLabel();

            // Recounted from zero every frame.
            m_numConfirmed = 0;
            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; i++)
            {
                TBSPlayer player = TBSPlayerList.Instance.Players[i];

                if (player != null && player.State != TBSPlayer.PlayerState.AVAILABLE)
                {
                    // A local player without a valid army is put on slot 0; a remote player's army
                    // is left as it is.
                    if (player.Army < 0 || player.Army >= s_armies.Length)
                    {
                        if (player.NetGamer == null || player.NetGamer.IsLocal)
                        {
                            HighlightArmy(player, 0, false);
                        }
                    }

                    if (player.Army >= 0 && player.Army < s_armies.Length)
                    {
                        // Only the slot's confirmed player is counted and held in place; players
                        // who are only hovering can still move.
                        if (s_armies[player.Army].ConfirmedPlayer == player)
                        {
                            if (player.State == TBSPlayer.PlayerState.CONFIRMED)
                            {
                                m_numConfirmed++;
                            }
                        }
                        else
                        {
                            // We need an input delay per controller only...
                            if (player.ControllerIndex >= 0 && player.ControllerIndex < m_inputDelays.Length && m_inputDelays[player.ControllerIndex] > 0.0f)
                            {
                                // While this controller's delay is running, its input for this
                                // frame is skipped.
                                m_inputDelays[player.ControllerIndex] -= dt;
                            }
                            else if (player.NetGamer == null || player.NetGamer.IsLocal)
                            {
                                // A hotseat player who is waiting behind someone picking a team
                                // gets no left/right input; see IsPreviousHotseatSelectingTeams.
                                if (player.ControllerIndex >= 0 && player.ControllerIndex < 4 && !IsPreviousHotseatSelectingTeams(player))
                                {
                                    PlayerIndex index = (PlayerIndex)player.ControllerIndex;

                                    if (Screen.IsPressingLeft(index))
                                    {
                                        HighlightArmy(player, GetPrevArmy(player.Army), true);
                                    }
                                    else if (Screen.IsPressingRight(index))
                                    {
                                        HighlightArmy(player, GetNextArmy(player.Army), true);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            UpdateContinueLabel();
            UpdateHotseatLabel();
            UpdateGamerCardButton();
       }

        /// <summary>
        /// Only async games set the gamer count: the roster size when a session with a roster
        /// exists, and 1 otherwise.
        /// </summary>
        private void UpdateGamerCardButton()
        {
            if (ScreenPlayLevel.IsAsyncGame)
            {
                m_numGamers = (ScreenAsyncGameList.GetSession() != null && ScreenAsyncGameList.GetSession().Roster != null) ? ScreenAsyncGameList.GetSession().Roster.Count : 1;
            }
        }

        /// <summary>
        /// True when the player is a hotseat player whose host is in TEAMSELECT, or when a hotseat
        /// player listed before it under the same host is in TEAMSELECT. The loop stops at the
        /// player itself, so hotseat players listed after it do not count.
        /// </summary>
        private bool IsPreviousHotseatSelectingTeams(TBSPlayer player)
        {
            if (player == null || !player.IsHotseat)
            {
                return false;
            }
            TBSPlayer host = player.GetHotseatParent();
            if (host == null)
            {
                return false;
            }

            if (host.State == TBSPlayer.PlayerState.TEAMSELECT)
            {
                return true;
            }
            bool bTeamSelection = false;

            for (int i = 0; i < host.HotseatPlayers.Count; i++)
            {
                if (player == host.HotseatPlayers[i])
                {
                    break;
                }
                else if (host.HotseatPlayers[i] != null && host.HotseatPlayers[i].State == TBSPlayer.PlayerState.TEAMSELECT)
                {
                    bTeamSelection = true;
                    break;
                }
            }
            return bTeamSelection;
        }

        /// <summary>
        /// Steps left with wraparound, skipping disabled slots. From slot 0 with slot 4 disabled,
        /// it checks 4 and then returns 3. If every other slot is disabled, the same slot comes
        /// back.
        /// </summary>
        private int GetPrevArmy(int army)
        {
            for (int i = 1; i < NUM_ARMIES; i++)
            {
                int prevArmy = army - i;
                if (prevArmy < 0) { prevArmy += NUM_ARMIES; }

                if (!s_armiesDisabled[prevArmy])
                {
                    return prevArmy;
                }
            }
            return army;
        }

        /// <summary>
        /// Right-hand counterpart of GetPrevArmy; from slot 4 with slot 0 free, it returns 0.
        /// </summary>
        private int GetNextArmy(int army)
        {
            for (int i = 1; i < NUM_ARMIES; i++)
            {
                int nextArmy = (army + i) % NUM_ARMIES;
                if (!s_armiesDisabled[nextArmy])
                {
                    return nextArmy;
                }
            }
            return army;
        }

        /// <summary>
        /// Called from Stop, so the disabled slots must be set again before each visit.
        /// </summary>
        public static void EnableArmies()
        {
            for (int i = 0; i < s_armiesDisabled.Length; i++)
            {
                s_armiesDisabled[i] = false;
            }
        }

        /// <summary>
        /// Takes an external army number: 0 to 3 map to the slot with the same index and 5 maps to
        /// slot 4, while any other value leaves the flags unchanged.
        /// </summary>
        public static void DisableArmy(int army)
        {
            if (army == 0)
            {
                s_armiesDisabled[0] = true;
            }
            else if (army == 1)
            {
                s_armiesDisabled[1] = true;
            }
            else if (army == 2)
            {
                s_armiesDisabled[2] = true;
            }
            else if (army == 3)
            {
                s_armiesDisabled[3] = true;
            }
            else if (army == 5)
            {
                s_armiesDisabled[4] = true;
            }
        }

        /// <summary>
        /// Calls OnAllConfirmed or OnNotAllConfirmed only when the all-confirmed result changes,
        /// not every frame.
        /// </summary>
        protected virtual void UpdateContinueLabel()
        {
            bool bAllConfirmed = CheckAllConfirmed();

            if (bAllConfirmed != m_bAllConfirmed)
            {
                m_bAllConfirmed = bAllConfirmed;

                if (m_bAllConfirmed)
                {
                    OnAllConfirmed();
                }
                else
                {
                    OnNotAllConfirmed();
                }
            }
        }

        /// <summary>
        /// Shows the add-player button only while CanAddHotseatPlayer allows one more player.
        /// </summary>
        private void UpdateHotseatLabel()
        {
            if (CanAddHotseatPlayer())
            {
                m_hotseatLabel.Enabled = true;
                m_hotseatLabel.Visible = true;
            }
            else
            {
                m_hotseatLabel.Visible = false;
                m_hotseatLabel.Enabled = false;
            }
        }

        /// <summary>
        /// Redraws the name label of every loaded slot, for example after a new player joins; null
        /// slots are skipped.
        /// </summary>
        public void UpdatePlayerLabels()
        {
            if (s_armies == null)
            {
                return;
            }
            for (int i = 0; i < s_armies.Length; i++)
            {
                if (s_armies[i] != null)
                {
                    s_armies[i].UpdateHighlightString(s_armies[i].ConfirmedPlayer != null);
                }
            }
        }

        /// <summary>
        /// Looks for a connected pad whose local player is DISCONNECTED or AVAILABLE. The prompt
        /// shows only if such a pad exists, fewer players are connected than NumArmies and the game
        /// is not async.
        /// </summary>
        protected virtual void UpdateControllerJoinLabel()
        {
            bool bLookForOpenController = false;
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState((PlayerIndex)i).IsConnected)
                {
                    TBSPlayer controllerPlayer = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)i);
                    if (controllerPlayer != null && (controllerPlayer.State == TBSPlayer.PlayerState.DISCONNECTED || controllerPlayer.State == TBSPlayer.PlayerState.AVAILABLE))
                    {
                        bLookForOpenController = true;
                        break;
                    }
                }
            }
            if (bLookForOpenController && TBSPlayerList.Instance.GetNumPlayersConnected() < ScreenPlayLevel.NumArmies && !ScreenPlayLevel.IsAsyncGame)
            {
                m_controllerJoinLabel.Visible = true;
            }
            else
            {
                m_controllerJoinLabel.Visible = false;
            }
        }

        /// <summary>
        /// B and Y both come here, along with the index of the controller that was pressed.
        /// </summary>
        public void OnBackButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            Cancel(controllerIndex);
        }

        /// <summary>
        /// The keyboard back key acts for the first controller.
        /// </summary>
        public void OnBackKeyDown(object o, Keys k)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            Cancel((int)(Screen.GetFirstController()));
        }

        /// <summary>
        /// Escape leaves the screen directly instead of stepping back one stage.
        /// </summary>
        public void OnEscapeKeyDown(object o, Keys k)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            CancelGame();
        }

        /// <summary>
        /// Steps back one stage for the controller's player, in this order: undo the newest hotseat
        /// player (unconfirm it if it holds its slot, otherwise remove it), then unconfirm the
        /// player itself, then leave the screen if this is the first controller, and otherwise drop
        /// the player from the match. Ignored after an async start.
        /// </summary>
        private void Cancel(int controllerIndex)
        {
            if (m_bAsyncGameStarted)
            {
                return;
            }

            TBSPlayer player = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)controllerIndex);

            if (player == null)
            {
                return;
            }

            PlaySound_Cancel();

            if (player.HotseatPlayers.Count > 0)
            {
                TBSPlayer hotseatPlayer = player.HotseatPlayers[player.HotseatPlayers.Count - 1];
                if (s_armies[hotseatPlayer.Army].ConfirmedPlayer == hotseatPlayer)
                {
                    UnconfirmArmy(hotseatPlayer);
                }
                else
                {
                    TBSPlayerList.Instance.RemovePlayer(hotseatPlayer);
                    m_numHotseatPlayers--;
                }
            }
            else if (player.Army >= 0 && player.Army < s_armies.Length && s_armies[player.Army].ConfirmedPlayer == player)
            {
                UnconfirmArmy(player);
            }
            else if (controllerIndex == (int)Screen.GetFirstController())
            {
                CancelGame();
            }
            else
            {
                TBSPlayerList.Instance.SetInvalidPlayer(player);
            }
        }

        /// <summary>
        /// X on a pad without a joined player joins that pad when there is room and the game is not
        /// async. Otherwise it adds a hotseat player for this pad when that is allowed and the add
        /// button is showing.
        /// </summary>
        public void OnHotseatButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            TBSPlayer player = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)controllerIndex);

            if (player != null)
            {
                if (player.State == TBSPlayer.PlayerState.AVAILABLE || player.State == TBSPlayer.PlayerState.DISCONNECTED)
                {
                    if (TBSPlayerList.Instance.GetNumPlayersConnected() < ScreenPlayLevel.NumArmies && !ScreenPlayLevel.IsAsyncGame)
                    {
                        AddLocalPlayer(player);
                        return;
                    }
                }
            }

            if (CanAddHotseatPlayer((int)(controllerIndex)) && m_hotseatLabel.Enabled && m_hotseatLabel.Visible)
            {
                AddHotseatPlayer((int)(controllerIndex));
            }
        }

        /// <summary>
        /// The keyboard X key adds a hotseat player for the first controller under the same checks.
        /// </summary>
        public void OnHotseatKeyDown(object o, Keys k)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            int controllerIndex = (int)(Screen.GetFirstController());

            if (CanAddHotseatPlayer(controllerIndex) && m_hotseatLabel.Enabled && m_hotseatLabel.Visible)
            {
                AddHotseatPlayer(controllerIndex);
            }
        }

        /// <summary>
        /// Counts the parent and its hotseat players that are still choosing (JOINED or
        /// TEAMSELECT), then confirms the player currently choosing. A new hotseat player is
        /// created only if at most one player was choosing, so with only the parent choosing, the
        /// parent is confirmed and one hotseat player is added; with two choosing, the press only
        /// confirms.
        /// </summary>
        protected virtual void AddHotseatPlayer(int parentControllerIndex)
        {
            TBSPlayer parent = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)parentControllerIndex);

            if (parent == null)
            {
                return;
            }

            int numPlayers = 0;
            if (parent.State == TBSPlayer.PlayerState.JOINED || parent.State == TBSPlayer.PlayerState.TEAMSELECT)
            {
                numPlayers++;
            }
            for (int i = 0; i < parent.HotseatPlayers.Count; i++)
            {
                if (parent.HotseatPlayers[i] != null)
                {
                    if (parent.HotseatPlayers[i].State == TBSPlayer.PlayerState.JOINED || parent.HotseatPlayers[i].State == TBSPlayer.PlayerState.TEAMSELECT)
                    {
                        numPlayers++;
                    }
                }
            }

            // Passing false for bCheckConfirm keeps this call from starting the match, even when
            // everyone is confirmed.
            Select(parentControllerIndex, false);

            if (numPlayers <= 1)
            {
                parent.CreateHotseatPlayer();

                m_numHotseatPlayers++;
            }
        }

        /// <summary>
        /// Connects the pad's player, refreshes the labels of every slot and plays the select
        /// sound.
        /// </summary>
        protected virtual void AddLocalPlayer(TBSPlayer player)
        {
            TBSPlayerList.Instance.ConnectLocalPlayer(player);
            UpdatePlayerLabels();

            World.Instance.SoundManager.PlayInGameSound(SoundCue_Select, this);
        }

        /// <summary>
        /// Returns null for out-of-range or unloaded slots as well as for slots nobody has claimed.
        /// </summary>
        protected TBSPlayer GetConfirmedPlayer(int army)
        {
            if (army < 0 || army >= s_armies.Length || s_armies[army] == null)
            {
                return null;
            }
            return s_armies[army].ConfirmedPlayer;
        }

        /// <summary>
        /// Moves the player onto newArmy and advances them one confirmation stage. In team mode,
        /// JOINED goes to TEAMSELECT, which shows the team picker, and TEAMSELECT goes to
        /// CONFIRMED; outside team mode, JOINED goes straight to CONFIRMED. A player who is already
        /// CONFIRMED is only highlighted.
        /// </summary>
        public virtual void ConfirmArmy(TBSPlayer player, int newArmy, bool bPlaySound)
        {
            if (player == null)
            {
                return;
            }

            HighlightArmy(player, newArmy, bPlaySound);

            // A player finishing team selection is refused with the cancel sound when their team,
            // counting themselves, has more than three members, for example four.
            if (ScreenPlayLevel.IsTeamMode() && player.State == TBSPlayer.PlayerState.TEAMSELECT)
            {
                if( ScreenArmySelect.GetNumPlayersOnTeam(player.Team) > 3 )
                {
                    World.Instance.SoundManager.PlayInGameSound(SoundCue_Cancel, this);
                    return;
                }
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

                // Uses the army that HighlightArmy set above, which equals newArmy whenever
                // newArmy was in range.
                if (s_armies[player.Army] != null) s_armies[player.Army].Confirm(player);

                if (SoundCue_Select != null && SoundCue_Select.Length > 0)
                {
                    World.Instance.SoundManager.PlayInGameSound(SoundCue_Select, this);
                }
            }
        }

        /// <summary>
        /// Drops the player back to JOINED and, if they hold their slot, releases it; a player in
        /// TEAMSELECT also loses the team picker through Confirm(null).
        /// </summary>
        public virtual void UnconfirmArmy(TBSPlayer player)
        {
            if (player == null)
            {
                return;
            }

            player.State = TBSPlayer.PlayerState.JOINED;

            if (player.Army >= 0 && player.Army < s_armies.Length && s_armies[player.Army] != null && s_armies[player.Army].ConfirmedPlayer == player)
            {
                s_armies[player.Army].Confirm(null);
            }
        }

        /// <summary>
        /// Moves the player's hover from the old slot to newArmy, records the army and starts the
        /// controller's input delay. Returns true only when the player left a different, valid
        /// slot; the left-click handler treats false as a second click on the same slot. An
        /// out-of-range newArmy leaves the player's army unchanged but still removes the player
        /// from every other slot.
        /// </summary>
        public virtual bool HighlightArmy(TBSPlayer player, int newArmy, bool bPlaySound)
        {
            bool d = false;

            if (player != null)
            {
                int oldArmy = player.Army;

                if (oldArmy >= 0 && oldArmy < s_armies.Length && oldArmy != newArmy && s_armies[oldArmy] != null)
                {
                    d = true;
                    s_armies[oldArmy].PlayerDeselect(player);
                }
                if (newArmy >= 0 && newArmy < s_armies.Length)
                {
                    if (s_armies[newArmy] != null)
                    {
                        s_armies[newArmy].PlayerSelect(player);
                        s_armies[newArmy].UpdateHighlightString(s_armies[newArmy].ConfirmedPlayer != null);
                    }
                    player.Army = newArmy;

                    // Starts this controller's delay so that Update ignores its left/right input
                    // until the delay runs out.
                    if (player.ControllerIndex >= 0 && player.ControllerIndex < m_inputDelays.Length)
                    {
                        m_inputDelays[player.ControllerIndex] = Screen.INPUT_DELAY;
                    }

                    // The highlight sound plays only for a real move onto a loaded slot by a
                    // player who is not yet confirmed.
                    if (bPlaySound && player.State != TBSPlayer.PlayerState.CONFIRMED && SoundCue_Highlight != null && SoundCue_Highlight.Length > 0 && oldArmy != newArmy && s_armies[newArmy] != null)
                    {
                        World.Instance.SoundManager.PlayInGameSound(SoundCue_Highlight, this);
                    }
                }

                // remove player from any other multi-select lists (but keep the player-army association)
                for (int i = 0; i < s_armies.Length; i++)
                {
                    if (s_armies[i] != null && i != newArmy && s_armies[i].SelectedPlayers.Contains(player))
                    {
                        // Deselect the army but keep the player's army selection.
                        s_armies[i].PlayerDeselect(player);
                    }
                }
            }

            return d;

        }

        /// <summary>
        /// Start joins an unjoined pad and acts as select for a pad that has already joined.
        /// </summary>
        public void OnStartButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            TryToAddLocalPlayer(controllerIndex);
        }

        /// <summary>
        /// Joined players go through Select with the start check. Unjoined players join only while
        /// fewer players are connected than NumArmies and the game is not async.
        /// </summary>
        private void TryToAddLocalPlayer(int controllerIndex)
        {
            TBSPlayer player = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)controllerIndex);

            if (player != null)
            {
                if (player.State != TBSPlayer.PlayerState.AVAILABLE && player.State != TBSPlayer.PlayerState.DISCONNECTED)
                {
                    Select(controllerIndex, true);
                }
                else
                {
                    int maxPlayers = ScreenPlayLevel.NumArmies;
                    if (TBSPlayerList.Instance.GetNumPlayersConnected() < maxPlayers && !ScreenPlayLevel.IsAsyncGame)
                    {
                        AddLocalPlayer(player);
                    }
                }
            }
        }

        /// <summary>
        /// While the continue button is disabled, A only tries to join a player; otherwise it
        /// selects.
        /// </summary>
        public void OnSelectButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            if (!m_continueLabel.Enabled)
            {
                TryToAddLocalPlayer(controllerIndex);
            }
            else
            {
                Select(controllerIndex, true);
            }
        }

        /// <summary>
        /// Keyboard version of OnSelectButtonDown, acting for the first controller.
        /// </summary>
        public void OnSelectKeyDown(object o, Keys key)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            if (!m_continueLabel.Enabled)
            {
                TryToAddLocalPlayer((int)(Screen.GetFirstController()));
            }
            else
            {
                Select((int)(Screen.GetFirstController()), true);
            }
        }

        /// <summary>
        /// Does nothing while the continue button is disabled. With bCheckConfirm, the first
        /// controller starts the game once everyone is confirmed. Otherwise an unjoined pad joins
        /// if there is room, and a joined player confirms the slot they are hovering on when it is
        /// free or already theirs.
        /// </summary>
        protected void Select(int controller, bool bCheckConfirm)
        {
            if (!m_continueLabel.Enabled)
            {
                return;
            }

            if (bCheckConfirm && m_bAllConfirmed && controller == (int)Screen.GetFirstController())
            {
                StartGame();
            }
            else
            {
                TBSPlayer player = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)controller);

                if (player == null)
                {
                    return;
                }

                if (player.State == TBSPlayer.PlayerState.AVAILABLE || player.State == TBSPlayer.PlayerState.DISCONNECTED)
                {
                    if( ScreenPlayLevel.IsAsyncGame )
                    {
                        return;
                    }

                    int maxPlayers = ScreenPlayLevel.NumArmies;
                    if (TBSPlayerList.Instance.GetNumPlayersConnected() >= maxPlayers)
                    {
                        return;
                    }

                    AddLocalPlayer(player);
                }
                else
                {
                    // A player who is already confirmed acts on behalf of one of their hotseat
                    // players who is still choosing, so one pad can confirm each of its hotseat
                    // players in turn.
                    if (player.State == TBSPlayer.PlayerState.CONFIRMED)
                    {
                        for (int i = 0; i < player.HotseatPlayers.Count; i++)
                        {
                            if (player.HotseatPlayers[i].State == TBSPlayer.PlayerState.JOINED || player.HotseatPlayers[i].State == TBSPlayer.PlayerState.TEAMSELECT)
                            {
                                player = player.HotseatPlayers[i];
                            }
                        }
                    }

                    if (player.Army >= 0 && player.Army < s_armies.Length)
                    {
                        if (s_armies[player.Army].ConfirmedPlayer == null || s_armies[player.Army].ConfirmedPlayer == player)
                        {
                            ConfirmArmy(player, player.Army, true);
                            return;
                        }
                    }

                    // Reached when another player holds the slot or the player's army is out of
                    // range.
                    PlaySound_Cancel();
                }
            }
        }

        /// <summary>
        /// Adds a per-pad check to the general limit: the pad's newest hotseat player, or the pad's
        /// own player when it has no hotseat players, must be on a slot that nobody else has
        /// confirmed.
        /// </summary>
        protected bool CanAddHotseatPlayer(int controllerIndex)
        {
            if (!CanAddHotseatPlayer())
            {
                return false;
            }

            TBSPlayer parent = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)controllerIndex);

            if (parent == null)
            {
                return false;
            }
            else if (parent.HotseatPlayers.Count > 0)
            {
                parent = parent.HotseatPlayers[parent.HotseatPlayers.Count - 1];

                if (parent == null)
                {
                    return false;
                }
            }

            TBSPlayer confirmedPlayer = GetConfirmedPlayer(parent.Army);

            return (confirmedPlayer == null || confirmedPlayer == parent);
        }

        /// <summary>
        /// Counts the connected pads that have an active player, treating zero as one, and allows
        /// another hotseat player while that count plus the hotseat count stays below NumArmies.
        /// With four armies, two active pads and one hotseat player, 3 &lt; 4 allows one more.
        /// Never allowed in async games.
        /// </summary>
        protected virtual bool CanAddHotseatPlayer()
        {
            if( ScreenPlayLevel.IsAsyncGame )
            {
                return false;
            }

            int numPlayers = 0;
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState((PlayerIndex)i).IsConnected)
                {
                    TBSPlayer player = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)i);
                    if (player != null && player.State != TBSPlayer.PlayerState.AVAILABLE && player.State != TBSPlayer.PlayerState.DISCONNECTED)
                    {
                        numPlayers++;
                    }
                }
            }
            if (numPlayers == 0)
            {
                numPlayers = 1;
            }

            return (numPlayers + m_numHotseatPlayers < ScreenPlayLevel.NumArmies);
        }

        /// <summary>
        /// A newly joined player goes to the first of slots 0 to 3 with nobody hovering on it, or
        /// to slot 0 if all four are in use.
        /// </summary>
        protected virtual void OnPlayerJoin(object sender, PlayerEventArgs e)
        {
            if (e.Player == null)
            {
                return;
            }

            int army = 0;
            for (int i = 0; i < 4; i++)
            {
                if (!s_armies[i].HasSelectedPlayers())
                {
                    army = i;
                    break;
                }
            }

            HighlightArmy(e.Player, army, true);
        }

        /// <summary>
        /// Clears the departing player's hover and, through PlayerDeselect, any confirmation they
        /// held.
        /// </summary>
        protected virtual void OnPlayerLeave(object sender, PlayerEventArgs e)
        {
            if (e.Player == null)
            {
                return;
            }

            if (e.Player.Army >= 0 && e.Player.Army < s_armies.Length)
            {
                s_armies[e.Player.Army].PlayerDeselect(e.Player);
            }
        }

        /// <summary>
        /// In async games, the first local player's CONFIRMED state decides on its own. Otherwise
        /// any player still JOINED or in TEAMSELECT blocks the start, AVAILABLE and DISCONNECTED
        /// entries do not, and an empty list counts as all confirmed.
        /// </summary>
        protected virtual bool CheckAllConfirmed()
        {
            if (ScreenPlayLevel.IsAsyncGame)
            {
                TBSPlayer player = TBSPlayerList.Instance.GetFirstLocalPlayer();
                if (player != null)
                {
                    return (player.State == TBSPlayer.PlayerState.CONFIRMED);
                }
            }

            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; i++)
            {
                if (TBSPlayerList.Instance.Players[i].State == TBSPlayer.PlayerState.JOINED || TBSPlayerList.Instance.Players[i].State == TBSPlayer.PlayerState.TEAMSELECT)
                {
                    return false;
                }
            }
            return true;
        }

        protected virtual void OnAllConfirmed()
        {
            m_continueLabel.Text = Properties.AllResources.FE_MATCH_CONTINUE;
        }

        protected virtual void OnNotAllConfirmed()
        {
            m_bAllConfirmed = false;
            m_continueLabel.Text = Properties.AllResources.FE_MATCH_SELECT;
        }

        /// <summary>
        /// Converts slot 4 back to army number 5 for confirmed players before the match is started,
        /// the reverse of the mapping in DisableArmy.
        /// </summary>
        public static void FixUpArmies()
        {
            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; i++)
            {
                if (TBSPlayerList.Instance.Players[i].State == TBSPlayer.PlayerState.CONFIRMED)
                {
                    if(TBSPlayerList.Instance.Players[i].Army == NUM_ARMIES - 1)
                    {
                        TBSPlayerList.Instance.Players[i].Army = NUM_ARMIES;
                    }
                }
            }
        }

        /// <summary>
        /// Plays the select sound, converts army numbers and sorts the players. It then starts an
        /// async game (creating it or resuming it), loads a saved game, or loads the chosen map.
        /// Repeated presses after an async start are ignored.
        /// </summary>
        protected virtual void StartGame()
        {
            if (ScreenPlayLevel.IsAsyncGame && m_bAsyncGameStarted)
            {
                return;
            }

            PlaySound_Select();

            FixUpArmies();
            TBSPlayerList.Instance.Sort();

            if (ScreenPlayLevel.IsAsyncGame)
            {
                m_bAsyncGameStarted = true;
                if (ScreenAsyncGameList.IsCreatingGame)
                {
                    ScreenAsyncGameList.CreateGame();
                }
                else
                {
                    ScreenAsyncGameList.PlayGame();
                }
            }
            else if (ScreenPlayLevel.IsSaveGame)
            {
                TBSGameManager.LoadGame(ScreenPlayLevel.MapFileName, ScreenPlayLevel.IsAutoSave);
            }
            else
            {
                TBSGameManager.LoadMap(ScreenPlayLevel.MapFileName);
            }
        }

        /// <summary>
        /// Resets the player list through Init, then moves to the screen recorded in Start.
        /// </summary>
        protected virtual void CancelGame()
        {
            World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", this);

            TBSPlayerList.Instance.Init();

            World.Instance.GameManager.MoveTo(m_prevScreenName);
        }

        /// <summary>
        /// Taps on the three buttons act like Space, Back and X; the handlers that are called do
        /// not read the key passed to them.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
            {
                return false;
            }

            BoundingBox2D optionSelectLabelBoundingBox = m_continueLabel.ResolutionAdjustedScreenBoundingBox;
            if (optionSelectLabelBoundingBox.Contains(screenCoordinates))
            {
                OnSelectKeyDown(this, Keys.Space);
                return true;
            }

            BoundingBox2D cancelLabelBoundingBox = m_cancelLabel.ResolutionAdjustedScreenBoundingBox;
            if (cancelLabelBoundingBox.Contains(screenCoordinates))
            {
                OnBackKeyDown(this, Keys.Escape);
                return true;
            }

            BoundingBox2D addCpuLabelBoundingBox = m_hotseatLabel.ResolutionAdjustedScreenBoundingBox;
            if (addCpuLabelBoundingBox.Contains(screenCoordinates))
            {
                OnHotseatKeyDown(this, Keys.Escape);
                return true;
            }

            return base.TouchUpEvent(id, screenCoordinates);
        }

        /// <summary>
        /// A tap on an enabled slot moves the first local JOINED player there, and tapping the slot
        /// that player is already on confirms it. bSelect is computed before HighlightArmy changes
        /// the army.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
            {
                return false;
            }

            for (int i = 0; i < s_armies.Length; i++)
            {
                if (s_armies[i] != null && !s_armiesDisabled[i])
                {
                    BoundingBox2D armyBoundingBox = s_armies[i].ScreenBoundingBox;

                    if (armyBoundingBox.Contains(screenCoordinates))
                    {
                        TBSPlayer player = null;

                        for (int j = 0; j < TBSPlayerList.Instance.Players.Count; j++)
                        {
                            if (TBSPlayerList.Instance.Players[j].State == TBSPlayer.PlayerState.JOINED)
                            {
                                if (TBSPlayerList.Instance.Players[j].NetGamer == null || TBSPlayerList.Instance.Players[j].NetGamer.IsLocal)
                                {
                                    player = TBSPlayerList.Instance.Players[j];
                                    break;
                                }
                            }
                        }
                        if (player != null)
                        {
                            bool bSelect = (player.Army == i && player.State == TBSPlayer.PlayerState.JOINED);

                            HighlightArmy(player, i, true);

                            if (bSelect)
                            {
                                OnSelectKeyDown(this, Keys.Enter);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A right click steps back like the back key. A left click presses a button or, on an
        /// unconfirmed enabled slot, moves the first local JOINED player there; a click that moved
        /// nothing, because the player was already there or had no valid slot, confirms instead.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled)
            {
                return false;
            }

            if (button == InputManager.MouseButton.Right)
            {
                Cancel((int)(Screen.GetFirstController()));
                return true;
            }
            else if (button == InputManager.MouseButton.Left)
            {
                BoundingBox2D optionSelectLabelBoundingBox = m_continueLabel.ResolutionAdjustedScreenBoundingBox;
                if (optionSelectLabelBoundingBox.Contains(screenCoordinates))
                {
                    OnSelectKeyDown(this, Keys.Space);
                    return true;
                }

                BoundingBox2D cancelLabelBoundingBox = m_cancelLabel.ResolutionAdjustedScreenBoundingBox;
                if (cancelLabelBoundingBox.Contains(screenCoordinates))
                {
                    Cancel((int)(Screen.GetFirstController()));
                    return true;
                }

                BoundingBox2D addCpuLabelBoundingBox = m_hotseatLabel.ResolutionAdjustedScreenBoundingBox;
                if (addCpuLabelBoundingBox.Contains(screenCoordinates))
                {
                    OnHotseatKeyDown(this, Keys.Escape);
                    return true;
                }

                for (int i = 0; i < s_armies.Length; i++)
                {
                    if (s_armies[i] != null && !s_armiesDisabled[i] && s_armies[i].ConfirmedPlayer == null)
                    {
                        BoundingBox2D armyBoundingBox = s_armies[i].ScreenBoundingBox;

                        if (armyBoundingBox.Contains(screenCoordinates))
                        {
                            TBSPlayer player = null;

                            for (int j = 0; j < TBSPlayerList.Instance.Players.Count; j++)
                            {
                                if (TBSPlayerList.Instance.Players[j].State == TBSPlayer.PlayerState.JOINED)
                                {
                                    if (TBSPlayerList.Instance.Players[j].NetGamer == null || TBSPlayerList.Instance.Players[j].NetGamer.IsLocal)
                                    {
                                        player = TBSPlayerList.Instance.Players[j];
                                        break;
                                    }
                                }
                            }
                            if (player != null)
                            {
                                bool bPlaySound = HighlightArmy(player, i, true);

                                if (!bPlaySound)
                                {
                                    Select((int)(Screen.GetFirstController()), true);
                                }
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A double click moves the first local JOINED player to the slot and confirms it in one
        /// step.
        /// </summary>
        public override bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled)
            {
                return false;
            }

            if (button != InputManager.MouseButton.Left)
            {
                return false;
            }

            for (int i = 0; i < s_armies.Length; i++)
            {
                if (s_armies[i] != null && !s_armiesDisabled[i] && s_armies[i].ConfirmedPlayer == null)
                {
                    BoundingBox2D armyBoundingBox = s_armies[i].ScreenBoundingBox;

                    if (armyBoundingBox.Contains(screenCoordinates))
                    {
                        TBSPlayer player = null;

                        for (int j = 0; j < TBSPlayerList.Instance.Players.Count; j++)
                        {
                            if (TBSPlayerList.Instance.Players[j].State == TBSPlayer.PlayerState.JOINED)
                            {
                                if (TBSPlayerList.Instance.Players[j].NetGamer == null || TBSPlayerList.Instance.Players[j].NetGamer.IsLocal)
                                {
                                    player = TBSPlayerList.Instance.Players[j];
                                    break;
                                }
                            }
                        }

                        if (player != null)
                        {
                            HighlightArmy(player, i, false);
                            Select((int)(Screen.GetFirstController()), true);
                            return true;
                        }
                    }
                }
            }

            return base.MouseDoubleClickEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Builds all five slots once, with unit X positions 228 apart and a different team color
        /// for each slot.
        /// </summary>
        protected static void LoadArmies()
        {
            if (s_armies[0] == null)
            {
                s_armies[0] = new ArmySelect(184, 350, UnitArchetype.TeamColor.Red);
                s_armies[1] = new ArmySelect(412, 350, UnitArchetype.TeamColor.Blue);
                s_armies[2] = new ArmySelect(640, 350, UnitArchetype.TeamColor.Yellow);
                s_armies[3] = new ArmySelect(868, 350, UnitArchetype.TeamColor.Green);
                s_armies[4] = new ArmySelect(1096, 350, UnitArchetype.TeamColor.Purple);
            }
        }

        /// <summary>
        /// Keeps players in the list when their pad disconnects.
        /// </summary>
        protected void OnPlayerControllerDisconnect(object sender, PlayerControllerDisconnectEventArgs e)
        {
            e.RemovePlayer = false;
        }

        /// <summary>
        /// Advances the background loading animation only while this screen is the current one.
        /// </summary>
        public void ReceiveMessage(Message msg)
        {
            if (msg != null && msg.Name == s_bkgdUpdMsgName && World.Instance.GameManager.GetCurrentScreen() == this)
            {
                TBSScreenMenu.UpdateBkgdLoading();
            }
        }

    }

}
