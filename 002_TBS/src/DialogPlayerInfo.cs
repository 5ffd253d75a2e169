/*
 * Displays a modal panel with one column per army in the match and lets the local player pick
 * another army and open an alliance offer or break dialog for it. A single shared instance is
 * reused: Create sets the viewing player, then Start fills the four PlayerInfo panels (the
 * viewer's own army first, then the other team colors in enum order), adds every widget to the
 * "PlayerScroll" layer and registers input handlers, which Stop removes again. Update and the
 * mouse and touch handlers move the PlayerSelect highlight between panels. Action input goes
 * through DeadlyAlliance, and IsDone reports the m_bDone flag that every exit path sets. In
 * campaign mode, gold-skull objective icons and texts are also shown under the panels.
 */
namespace TBS
{
    using System;
    using System.Collections.Generic;
    using AngelXNA.Infrastructure;
    using AngelXNA.Input;
    using AngelXNA.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using skullsoftheshogun.droid;
    using TBS.Properties;
    using TBS.UI.Util;

    /// <summary>
    /// Single-instance dialog: the constructor is private and instances come only from Create, so
    /// all widget objects are built once and reused on every opening.
    /// </summary>
    public class DialogPlayerInfo : Dialog
    {
        /// <summary>
        /// One army's column. SetUnitOwner fills and lays it out, and it also computes CanAct,
        /// which tells the selector and DeadlyAlliance whether the viewing player may act on this
        /// army's alliance.
        /// </summary>
        private class PlayerInfo : UIWidget
        {
            private UILabel m_playerName;
            private UILabel m_playerNum;
            private UILabel m_riceLabel;
            private UILabel m_riceCount;
            private UILabel m_unitLabel;
            private UILabel m_unitCount;
            private UILabel m_allyLabel;
            private UILabel m_allyStatus;
            private UISpriteWidget m_general;
            private UnitOwner m_owner;
            /// <summary>
            /// Set only in the last branch of SetUnitOwner, and reset by ClearUnitOwner; every
            /// other branch forces it to false.
            /// </summary>
            private bool m_bCanAct;
            private int m_NameOffsetLabelX = 10;

            public UnitOwner UnitOwner
            {
                get { return this.m_owner; }
            }

            public bool CanAct
            {
                get { return this.m_bCanAct; }
            }

            public PlayerInfo()
            {
                // The field initializer's 10 is replaced here: the gap is 30, or 60 on
                // high-resolution devices, between a row label's right edge and its count.
                this.m_NameOffsetLabelX = 30;

                if (MainActivity.HighRes)
                {
                    this.m_NameOffsetLabelX *= 2;
                }

                // Scaled with resolution, and the resulting box is what MouseMotionEvent and
                // MouseDownEvent hit-test against.
                this.ScreenSize = new Vector2(230, 475);
                this.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;

                this.m_playerName = new UILabel();
                this.m_playerName.FontName = "CustardPlayerName";
                this.m_playerName.Color = Color.Black;
                this.m_playerName.BaseResolutionAdjustSize = BaseResolutionAdjust.None;
                // Negative spacing tightens the two-line names produced when AddPlayerName splits
                // a long name.
                this.m_playerName.LineSpacing = -10;

                this.m_playerNum = new UILabel();
                this.m_playerNum.FontName = "AllianceMessage";
                this.m_playerNum.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Right;
                this.m_playerNum.Color = Color.Black;
                // Row titles and the slot number scale with resolution only when the game manager
                // allows it; otherwise they keep their font's native size.
                if (TBSGameManager.AllowRoundTitlePlayerFontScaling())
                {
                    this.m_playerNum.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;
                }

                String profileFont =                       "ShowcardGothicUIBig";
                String profileTitleFont =                  "FEGameInfoButtonText";
                if (MainActivity.HighRes)
                {
                    profileFont = "ShowcardGothicUIBigRetina";
                }
                this.m_riceLabel = new UILabel();
                this.m_riceLabel.FontName = profileTitleFont;
                this.m_riceLabel.AddText(AllResources.UI_RICE);
                if (TBSGameManager.AllowRoundTitlePlayerFontScaling())
                {
                    this.m_riceLabel.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;
                }

                this.m_riceCount = new UILabel();
                this.m_riceCount.FontName = profileFont;
                this.m_riceCount.Color = Color.Black;
                // Position is not adjusted because SetUnitOwner computes it from the row label's
                // ResolutionAdjustedScreenBoundingBox, which already carries the scaling;
                // adjusting it again would scale the offset twice.
                this.m_riceCount.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                this.m_riceCount.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;
                this.m_riceCount.VerticalAlignment = UILabel.VerticalAlignmentType.Center;

                this.m_unitLabel = new UILabel();
                this.m_unitLabel.FontName = profileTitleFont;
                this.m_unitLabel.AddText(AllResources.UI_UNITS);
                if (TBSGameManager.AllowRoundTitlePlayerFontScaling())
                {
                    this.m_unitLabel.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;
                }

                this.m_unitCount = new UILabel();
                this.m_unitCount.FontName = profileFont;
                this.m_unitCount.Color = Color.Black;
                this.m_unitCount.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                this.m_unitCount.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;
                this.m_unitCount.VerticalAlignment = UILabel.VerticalAlignmentType.Center;

                String smallfont =                         "ShowcardGothicUIMed";
                if (MainActivity.HighRes) 
                {
                    smallfont = "ShowcardGothicUIBigRetina";
                }

                this.m_allyLabel = new UILabel();
                this.m_allyLabel.FontName = smallfont;
                this.m_allyLabel.Color = new Color(55, 55, 55);
                // Placed in SetUnitOwner from the rice label's adjusted position, so, like the
                // counts, it skips position scaling.
                this.m_allyLabel.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                this.m_allyLabel.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;

                this.m_allyStatus = new UILabel();
                this.m_allyStatus.FontName = smallfont;
                this.m_allyStatus.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                this.m_allyStatus.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;
                this.m_allyStatus.LineSpacing = -8;

                // Portrait of the army's general, recolored per team in SetUnitOwner.
                this.m_general = new UISpriteWidget();
                this.m_general.LoadASEFile("Anims\\Units\\General.ase");
                this.m_general.ScreenSize = new Vector2(15.75f, 15.75f);
                this.m_general.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;

                // When the sprite loaded, the non-looping "PlayerInfoMenu" animation is started
                // and its time jumped to the end, so the panel shows the final pose at once
                // instead of playing it.
                if (this.m_general.SpriteObject != null)
                {
                    this.m_general.SpriteObject.BlendEnable = false;
                    this.m_general.PlayAnim("PlayerInfoMenu", false);
                    this.m_general.SpriteObject.GetCurrentAnim().SetTime(this.m_general.SpriteObject.GetCurrentAnim().GetDuration());
                }

                this.AddChild(this.m_playerName);
                this.AddChild(this.m_riceLabel);
                this.AddChild(this.m_riceCount);
                this.AddChild(this.m_unitLabel);
                this.AddChild(this.m_unitCount);
                this.AddChild(this.m_allyLabel);
                this.AddChild(this.m_allyStatus);
                this.AddChild(this.m_general);
                this.AddChild(this.m_playerNum);
            }

            /// <summary>
            /// Marks the slot empty. The dialog's Visible setter keeps slots with a null owner
            /// hidden, and CanAct false keeps the selector from offering an action on it.
            /// </summary>
            public void ClearUnitOwner()
            {
                this.m_owner = null;
                this.m_bCanAct = false;
            }

            /// <summary>
            /// Rebuilds the whole panel for army uo in column playerIndex. Labels holding per-army
            /// text are cleared first because AddText appends. The layout runs top to bottom, and
            /// later rows are positioned from the measured boxes of earlier ones.
            /// </summary>
            public void SetUnitOwner(UnitOwner uo, int playerIndex)
            {
                // Column X from MarginX. With four armies, slot 1 gives 160 + 255 * 1 + 0 = 415.
                int xoffset = MarginX(playerIndex);

                this.m_owner = uo;

                this.Visible = true;
                this.m_playerName.Clear();
                this.m_playerNum.Clear();
                this.m_riceCount.Clear();
                this.m_unitCount.Clear();

                AddPlayerName(this.m_playerName, uo);
                this.m_riceCount.AddText(uo.Rice.ToString());
                this.m_unitCount.AddText(uo.AliveUnits.Count.ToString());

                this.m_riceLabel.Color = uo.UIColor;
                this.m_unitLabel.Color = uo.UIColor;

                // Panel origin and player name share the column's top edge at Y 140; the name is
                // nudged 4 units left.
                this.ScreenPosition = new Vector2(xoffset, PLAYERINFO_MIN_Y);
                this.m_playerName.ScreenPosition = new Vector2(xoffset - 4, PLAYERINFO_MIN_Y); 
                // Slot number is shown 1-based, right-aligned near the panel's right edge at
                // xoffset + 195.
                this.m_playerNum.AddText((playerIndex+1).ToString());
                this.m_playerNum.ScreenPosition = new Vector2(xoffset + PLAYERINFO_WIDTH - 15, PLAYERINFO_MIN_Y + 5);
                this.m_playerNum.CalcDisplay();

                // Defeated armies get a gray general; others are drawn untinted before the team
                // tint below is applied.
                if (uo.IsDefeated())
                {
                    this.m_general.Color = Color.Gray;
                }
                else
                {
                    this.m_general.Color = Color.White;
                }
                this.m_general.ScreenPosition = new Vector2(xoffset + 73.5f, 320);
                
                // Crest is recolored for the army's team, then the sprite is multiplied by the
                // tint picked from s_teamTints by the TeamColor enum value.
                UnitArchetypes.P1General.UpdateCrest(this.m_general.SpriteObject, uo.TeamColor);
                this.m_general.TintColorBlendMode(UnitArchetype.s_teamTints[(int)uo.TeamColor], AngelXNA.Actors.SpritePart.ColorBlendMode.Multiply);

                this.m_unitLabel.ScreenPosition = new Vector2(xoffset, 335);
                // CalcDisplay must run before the bounding box is read, so that the box reflects
                // the new text; the count is then placed m_NameOffsetLabelX past the label's right
                // edge and centered on its height.
                this.m_unitLabel.CalcDisplay();
                this.m_unitCount.ScreenPosition = new Vector2(this.m_unitLabel.ResolutionAdjustedScreenBoundingBox.Max.X + m_NameOffsetLabelX, this.m_unitLabel.ResolutionAdjustedScreenBoundingBox.Centroid().Y);

                this.m_riceLabel.ScreenPosition = new Vector2(xoffset, 370);
                this.m_riceLabel.CalcDisplay();
                this.m_riceCount.ScreenPosition = new Vector2(this.m_riceLabel.ResolutionAdjustedScreenBoundingBox.Max.X + m_NameOffsetLabelX, this.m_riceLabel.ResolutionAdjustedScreenBoundingBox.Centroid().Y);

                this.m_allyLabel.Clear();
                this.m_allyStatus.Clear();

                // s is null when the current screen is not a play level; only the first branch
                // below tests it.
                ScreenPlayLevel s = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                UnitOwner player = ScreenPlayLevel.GetPlayer();

                // Branches are checked in order: an async team match in its first round hides the
                // teammates behind "???"; fixed teammates are listed; modes or states without
                // dynamic alliances hide the ally rows; otherwise the dynamic ally is shown and
                // CanAct is decided.
                if (ScreenPlayLevel.IsAsyncGame && ScreenPlayLevel.Game == ScreenPlayLevel.GameType.TeamDeathMatch && s != null && s.RoundNum <= 1)  // in a async team death match, don't show teams until the first round is over
                {
                    this.m_allyLabel.Visible = true;
                    this.m_allyLabel.AddText(AllResources.DLG_GAMEINFO_TEAMMATE);
                    this.m_allyLabel.CalcDisplay();
                    this.m_allyStatus.Visible = true;
                    this.m_allyStatus.AddText("???", this.m_allyLabel.Color);
                    this.m_bCanAct = false;
                }
                else if (uo.Teammates.Count > 0)
                {
                    this.m_allyLabel.Visible = true;
                    this.m_allyLabel.AddText(AllResources.DLG_GAMEINFO_TEAMMATE);
                    this.m_allyLabel.CalcDisplay();
                    this.m_allyStatus.Visible = true;
                    // First teammate on the first line and each further one on a new line, each in
                    // its own UI color.
                    this.m_allyStatus.AddText(uo.Teammates[0].TeamColorString, uo.Teammates[0].UIColor);
                    for (int j = 1; j < uo.Teammates.Count; j++)
                    {
                        this.m_allyStatus.NewLine();
                        this.m_allyStatus.AddText(uo.Teammates[j].TeamColorString, uo.Teammates[j].UIColor);
                    }
                    this.m_bCanAct = false;
                }
                else if (ScreenPlayLevel.Game == ScreenPlayLevel.GameType.TeamDeathMatch || !DialogPlayerInfo.HasEnoughActiveArmies() || uo is UnitOwner_AI)
                {
                    this.m_allyLabel.Visible = false;
                    this.m_allyStatus.Visible = false;
                    this.m_bCanAct = false;
                }
                else
                {
                    this.m_allyLabel.Visible = true;
                    // The viewer can act on any other army that is still alive.
                    this.m_bCanAct = player != uo && !uo.IsDefeated();
                    // Once the viewing player has offered an alliance this turn, no panel is
                    // actionable for the rest of that turn.
                    if (this.m_bCanAct &&
                        player is UnitOwner_Player &&
                        ((UnitOwner_Player)player).OfferedAllianceThisTurn)
                    {
                        this.m_bCanAct = false;
                    }

                    // Only the first dynamic ally is displayed, in that ally's UI color.
                    if (uo.DynamicAllies.Count > 0)
                    {
                        this.m_allyLabel.AddText(AllResources.DLG_GAMEINFO_ALLY);
                        this.m_allyLabel.CalcDisplay();

                        this.m_allyStatus.Visible = true;
                        this.m_allyStatus.AddText(uo.DynamicAllies[0].TeamColorString);
                        this.m_allyStatus.Color = uo.DynamicAllies[0].UIColor;
                    }
                    else
                    {
                        // Without an ally, the label itself carries the "not allied" text and the
                        // status line stays hidden.
                        this.m_allyLabel.AddText(AllResources.DLG_GAMEINFO_NOTALLIED);
                        this.m_allyStatus.Visible = false;
                    }
                }

                // The ally row sits one row spacing, stretched by 1.1, below the rice row. At
                // scale 1 the rows are at 335 and 370, so ydelta is 35 * 1.1 = 38.5 and the ally
                // label lands at Y 408.5.
                float ydelta = (m_riceLabel.ResolutionAdjustedScreenPosition.Y - m_unitLabel.ResolutionAdjustedScreenPosition.Y) * 1.1f;
                this.m_allyLabel.ScreenPosition = new Vector2(this.m_riceLabel.ResolutionAdjustedScreenPosition.X, this.m_riceLabel.ResolutionAdjustedScreenPosition.Y + ydelta);
                // Status text starts 10 units right of the ally label's adjusted right edge, on
                // the same line.
                this.m_allyStatus.ScreenPosition = new Vector2(this.m_allyLabel.ResolutionAdjustedScreenPosition.X + this.m_allyLabel.ResolutionAdjustedScreenSize.X + 10, this.m_allyLabel.ResolutionAdjustedScreenPosition.Y);
            }

            /// <summary>
            /// AI owners get one of three fixed names chosen by TBSHostIndex: 2 maps to the third
            /// name, 1 to the second, and anything else to the first. Human owners get their
            /// profile name decorated with prestige and level.
            /// </summary>
            private void AddPlayerName(UILabel l, UnitOwner uo)
            {
                UnitOwner_AI ai;
                if (uo is UnitOwner_AI)
                {
                    ai = uo as UnitOwner_AI;
                    if (ai.TBSHostIndex == 2)
                    {
                        l.AddText(AllResources.DLG_GAMEINFO_AINAME3);
                    }
                    else if (ai.TBSHostIndex == 1)
                    {
                        l.AddText(AllResources.DLG_GAMEINFO_AINAME2);
                    }
                    else
                    {
                        l.AddText(AllResources.DLG_GAMEINFO_AINAME1);
                    }
                }
                else  // human player
                {
                    String name = uo.TBSPlayer.Name;
                    // Both tests are needed: the name must render wider than 190 units and have
                    // more than 15 characters. A 20-character wide name becomes its first 15
                    // characters, a hyphen, a line break and the remaining 5, so the second line
                    // is never empty and Substring stays in range.
                    if (FontCache.Instance.GetTextExtents(name, this.m_playerName.FontName).X > 190 && name.Length > 15)
                    {
                        name = name.Substring(0, 15) + "-" + "\r\n" + name.Substring(15, name.Length - 15);
                    }
                    // Cleared again because SetNameLabelPrestigeAndRank writes the full label
                    // content, and the XP total is converted to a level before being passed in.
                    l.Clear();

                    ExperienceUtility.SetNameLabelPrestigeAndRank(l, (uint)uo.TBSPlayer.Prestige, name, ExperienceUtility.GetLevelFromExperience((uint)uo.TBSPlayer.XP));
                }
            }
        }

        /// <summary>
        /// Highlight frame drawn around the selected panel. When that panel is actionable, it also
        /// shows a bouncing bubble with form/break text and, with a gamepad, a button icon under
        /// the panel.
        /// </summary>
        private class PlayerSelect : UIWidget
        {
            private UILabel m_actLabelTop;
            private UILabel m_actLabelBtm;
            /// <summary>
            /// Public so the dialog's Visible setter can keep the bubble and button in step with
            /// the selection.
            /// </summary>
            public UIWidget m_actBkdg;
            public UIWidget m_actButton;
            private int m_index;

            public TBSFEMenuButton m_gamerCardButton;

            public PlayerSelect()
            {
                this.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;
                this.SetSprite("UI\\DA_select");
                
                this.m_actBkdg = new UIWidget();
                this.m_actBkdg.SetSprite("UI\\DA_bubble");
                this.m_actBkdg.BounceCurveX = TBSGameManager.UITextBounceCurveX;
                this.m_actBkdg.BounceCurveY = TBSGameManager.UITextBounceCurveX;
                this.m_actBkdg.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;

                this.m_actLabelTop = new UILabel();
                this.m_actLabelTop.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
                this.m_actLabelTop.FontName = "ShowcardGothicUIBig";
                this.m_actLabelTop.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;

                this.m_actLabelBtm = new UILabel();
                this.m_actLabelBtm.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
                this.m_actLabelBtm.LineSpacing = -15;
                this.m_actLabelBtm.FontName = "FEGameInfoButtonText";
                if (TBSGameManager.AllowRoundTitlePlayerFontScaling())
                {
                    this.m_actLabelBtm.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;
                }

                this.m_actButton = new UIWidget();
                this.m_actButton.ScreenSize = new Vector2(32, 32);
                this.m_actButton.BounceCurveX = TBSGameManager.UITextBounceCurveX;
                this.m_actButton.BounceCurveY = TBSGameManager.UITextBounceCurveX;
                this.m_actButton.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;

                this.m_gamerCardButton = new TBSFEMenuButton(InputManager.GamePadButton.X);
                this.m_gamerCardButton.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
                this.m_gamerCardButton.Text = AllResources.DLG_GAMEINFO_GAMERCARD;
                this.m_gamerCardButton.FontName = "ShowcardGothicUITiny";
                this.m_gamerCardButton.LineSpacing = -2;

                this.AddChild(m_actBkdg);
                this.AddChild(m_actLabelTop);
                this.AddChild(m_actLabelBtm);
                this.AddChild(m_actButton);
                this.AddChild(this.m_gamerCardButton);
            }

            public int Index
            {
                get { return this.m_index; }
            }

            /// <summary>
            /// Moves the highlight to slot i and rebuilds the action bubble for playerInfo. The
            /// highlight sound plays only when the slot actually changes and bPlaySound is set;
            /// Start passes false so opening the dialog is silent.
            /// </summary>
            public void SetIndex(int i, PlayerInfo playerInfo, bool bPlaySound)
            {
                int xoffset = MarginX(i);

                if (this.m_index != i)
                {
                    if (bPlaySound) {
                        World.Instance.SoundManager.PlayInGameSound("2D_MenuHighlight", this);
                    }
                }

                this.m_index = i;

                this.m_actLabelTop.Clear();
                this.m_actLabelBtm.Clear();

                // Frame is 10 units left and 5 above the panel and 20 wider. With four armies,
                // slot 0 gives a frame at (150, 135) of size 230 by 310.
                this.ScreenPosition = new Vector2(xoffset - HIGHLIGHT_OFFSETX, PLAYERINFO_MIN_Y - SELECTOR_OFFSETY);
                this.ScreenSize = new Vector2(PLAYERINFO_WIDTH + 20, 310);

                // A null or non-actionable panel takes the else branch and hides every action
                // element.
                if (playerInfo != null && playerInfo.CanAct)
                {
                    UnitOwner player = ScreenPlayLevel.GetPlayer();
                    // If the selected army is already a dynamic ally of the current level player,
                    // the bubble offers to break; otherwise it offers to form.
                    if (playerInfo.UnitOwner.DynamicAllies.Contains(player))
                    {
                        this.m_actLabelTop.AddText(AllResources.DLG_GAMEINFO_BREAK);
                        this.m_actLabelBtm.AddText(AllResources.DLG_GAMEINFO_DEADLYALLIANCEBREAK);
                    }
                    else
                    {
                        this.m_actLabelTop.AddText(AllResources.DLG_GAMEINFO_FORM);
                        this.m_actLabelBtm.AddText(AllResources.DLG_GAMEINFO_DEADLYALLIANCEFORM);
                    }

                    this.m_actBkdg.Visible = true;
                    this.m_actBkdg.Bounce = true;
                    this.m_actLabelTop.Visible = true;
                    this.m_actLabelBtm.Visible = true;

                    // Bubble top is at Y 445 with both text lines centered at xoffset + 105, at Y
                    // 470 and 500.
                    this.m_actBkdg.ScreenPosition = new Vector2(xoffset, 470 - 25);
                    this.m_actBkdg.ScreenSize = new Vector2(PLAYERINFO_WIDTH, SELECTOR_HEIGHT);
                    this.m_actLabelTop.ScreenPosition = new Vector2(xoffset + PLAYERINFO_WIDTH / 2, 470);
                    this.m_actLabelBtm.ScreenPosition = new Vector2(xoffset + PLAYERINFO_WIDTH / 2, 500);
                    
                    if (InputManager.Instance.IsGamePadConnected())
                    {
                        this.m_actButton.Visible = true;
                        this.m_actButton.Bounce = true;
                        // Icon is centered a quarter width left of X xoffset + 191.25 and on Y
                        // 573: with its 32-unit size, the corner is at (xoffset + 167.25, 557).
                        this.m_actButton.ScreenPosition = new Vector2(xoffset + 191.25f - m_actButton.ScreenSize.X * 0.75f, 573 - m_actButton.ScreenSize.Y * 0.5f);
                    }
                    else
                    {
                        this.m_actButton.Visible = false;
                    }
                }
                else
                {
                    this.m_actBkdg.Bounce = false;
                    this.m_actBkdg.Visible = false;
                    this.m_actLabelTop.Visible = false;
                    this.m_actLabelBtm.Visible = false;
                    this.m_actButton.Visible = false;
                }

                bool bEnableGamerCard = false;

                if (bEnableGamerCard)
                {
                    this.m_gamerCardButton.Visible = true;
                    this.m_gamerCardButton.Enabled = true;
                    this.m_gamerCardButton.ClientPosition = new Vector2(20, 35);
                }
                else
                {
                    this.m_gamerCardButton.Visible = false;
                    this.m_gamerCardButton.Enabled = false;
                }
            }
        }

        private const int SELECTOR_OFFSETY = 5;
        private const int SELECTOR_HEIGHT = 160;
        private const int HIGHLIGHT_OFFSETX = 10;
        private const int HIGHLIGHT_OFFSETY = 5;
        private static readonly Vector2 ALLY_BTN_SIZE = new Vector2(110, 200);
        private const int SCREEN_MIN_X = 70;
        private const int SCREEN_MAX_X = 1210;
        private const int SCREEN_MIN_Y = 60;
        private const int SCREEN_MAX_Y = 650;
        /// <summary>
        /// Left edge of column 0 when four armies fill the screen; MarginX adds centering for
        /// fewer.
        /// </summary>
        private const int PLAYERINFO_MIN_X = 160;
        private const int PLAYERINFO_MIN_Y = 140;
        private const int PLAYERINFO_WIDTH = 210;
        private const int PLAYERINFO_HEIGHT = 300;
        private const int NUMLABEL_OFFSETX = 10;
        private const int NUMLABEL_OFFSETY = 3;
        private const int LABEL_LINEHEIGHT = 35;
        private const int GENERAL_HEIGHT = 180;
        /// <summary>
        /// Horizontal distance between neighboring army columns.
        /// </summary>
        private const int PLAYERINFO_OFFSETX = 255;

        /// <summary>
        /// Created on the first Create call and reused afterward.
        /// </summary>
        private static DialogPlayerInfo s_instance; // singleton

        /// <summary>
        /// Fixed four slots; Start fills them from slot 0 and leaves the rest cleared.
        /// </summary>
        private PlayerInfo[] m_playerInfos = new PlayerInfo[4];
        private PlayerSelect m_selector;
        private bool m_bDone;
        private UnitOwner m_player;
        /// <summary>
        /// Seconds left before Update accepts selector movement; reset to INITIAL_INPUT_DELAY in
        /// Start and INPUT_DELAY after each move.
        /// </summary>
        private float m_inputDelay;
        private UILabel m_prompt;
        private UISpriteWidget[] m_skulls = new UISpriteWidget[3];
        private UILabel[] m_skullInfos = new UILabel[3];
        /// <summary>
        /// Touch id whose press moved the selector, so the release of that same touch is swallowed
        /// instead of triggering an action; -1 means none.
        /// </summary>
        private int m_ignoreTouchId = -1;

        /// <summary>
        /// Always returns the single shared instance and replaces its viewing player. Stop nulls
        /// m_player, so Create must be called again before every Start.
        /// </summary>
        public static DialogPlayerInfo Create(UnitOwner player)
        {
            if (s_instance == null)
            {
                s_instance = new DialogPlayerInfo();
            }
            s_instance.m_player = player;
            return s_instance;
        }

        /// <summary>
        /// Centers the used columns by shifting them half of the unused columns' width. With two
        /// armies the margin is (2 * 255) / 2 = 255, so slots sit at 415 and 670; with three it is
        /// 127 after integer division.
        /// </summary>
        public static int MarginX(int index)
        {
            int NumArmies = ScreenPlayLevel.NumArmies;
            int MarginX = ((4 - NumArmies) * PLAYERINFO_OFFSETX) / 2;
            return PLAYERINFO_MIN_X + PLAYERINFO_OFFSETX * index + MarginX;
        }

        /// <summary>
        /// Besides the dialog itself, visibility is pushed to the selector (only when it may be
        /// used), to filled slots (empty slots stay hidden), to the skull widgets and to the
        /// prompt. The action button shows only for the selected slot when it is actionable, and
        /// the bubble follows the button.
        /// </summary>
        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;
                this.m_selector.Visible = value && this.CanUseSelector();
                for (int i = 0; i < this.m_playerInfos.Length; i++)
                {
                    if (this.m_playerInfos[i].UnitOwner != null)
                    {
                        this.m_playerInfos[i].Visible = value;
                        if (this.m_selector.Index == i)
                        {
                            this.m_selector.m_actButton.Visible = this.m_selector.Visible && this.m_playerInfos[i].CanAct;
                        }
                    }
                    else
                    {
                        this.m_playerInfos[i].Visible = false;
                        if (this.m_selector.Index == i)
                        {
                            this.m_selector.m_actButton.Visible = false;
                        }
                    }
                    // Gamer-card button is forced hidden and disabled on every visibility change.
                    this.m_selector.m_gamerCardButton.Visible = false;
                    this.m_selector.m_gamerCardButton.Enabled = false;
                }
                this.m_selector.m_actBkdg.Visible = this.m_selector.m_actButton.Visible;

                for (int i = 0; i < this.m_skulls.Length; i++)
                {
                    this.m_skulls[i].Visible = value;
                }
                for (int i = 0; i < this.m_skullInfos.Length; i++)
                {
                    this.m_skullInfos[i].Visible = value;
                }

                // Prompt appears only when the viewer could choose allies but the selected panel
                // offers no action.
                this.m_prompt.Visible = value && this.CanChooseAllies() && !this.m_playerInfos[this.m_selector.Index].CanAct;
            }
        }

        /// <summary>
        /// Builds every widget once; Start later positions, fills and adds them to the world.
        /// </summary>
        private DialogPlayerInfo()
        {
            this.SetBackground("UI\\gameover_menu", 0, 0);

            this.SoundCue_Start = "UI_Dialog_Enter";

            for (int i = 0; i < m_playerInfos.Length; i++)
            {
                this.m_playerInfos[i] = new PlayerInfo();
            }
            this.m_selector = new PlayerSelect();

            this.m_prompt = new UILabel();
            this.m_prompt.FontName = "ShowcardGothicUIBigger";
            // Prompt is docked at the top center and offset 250 units up from that dock point.
            this.m_prompt.ClientPosition = new Vector2(0, -250);
            this.m_prompt.ClientDock = UIWidget.ClientDockType.TopCenter;
            this.m_prompt.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            this.m_prompt.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
            this.m_prompt.Color = Color.Black;
            this.m_prompt.AddText(AllResources.DLG_GAMEINFO_ALLYPROMPT);

            String smallfont = "ShowcardGothicUIMed";
            // High-resolution Spanish and German builds use a smaller font for objective text;
            // other high-resolution builds use the retina font.
            if (MainActivity.HighRes && (AllResources.Culture.TwoLetterISOLanguageName == "es" || AllResources.Culture.TwoLetterISOLanguageName == "de"))
            {
                smallfont = "ShowcardGothicUISmall";
            }
            else if(MainActivity.HighRes)
            {
                smallfont = "ShowcardGothicUIBigRetina";
            }

            for (int i = 0; i < this.m_skulls.Length; i++)
            {
                this.m_skulls[i] = new UISpriteWidget();
                this.m_skulls[i].LoadASEFile("Anims\\UI\\worldmap_goldskull.ase");
                this.m_skulls[i].SpriteObject.BlendEnable = false;
                this.m_skulls[i].BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                // Three objective columns at X 315, 640 and 965; icons at Y 140 + 300 + 30 = 470
                // and their texts 40 units lower at 510.
                this.m_skulls[i].ClientPosition = new Vector2(i * 325 + 315, PLAYERINFO_MIN_Y + PLAYERINFO_HEIGHT + 30);
                this.m_skulls[i].ScreenSize = new Vector2(90, 90);

                // Setup text for the objective on the bottom
                this.m_skullInfos[i] = new UILabel();
                this.m_skullInfos[i].FontName = smallfont;
                this.m_skullInfos[i].Color = Color.Black;
                this.m_skullInfos[i].LineSpacing = -5;
                this.m_skullInfos[i].HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
                this.m_skullInfos[i].BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                this.m_skullInfos[i].ScreenPosition = new Vector2(i * 325 + 315, PLAYERINFO_MIN_Y + PLAYERINFO_HEIGHT + 70);
            }
        }

        /// <summary>
        /// Selector is usable only outside campaign mode and only when allies can be chosen; an
        /// alliance already offered this turn disables it.
        /// </summary>
        private bool CanUseSelector()
        {
            if (this.m_player is UnitOwner_Player &&
                ((UnitOwner_Player)this.m_player).OfferedAllianceThisTurn)
            {
                return false;
            }
            return !ScreenPlayLevel.InCampaignMode && this.CanChooseAllies();
        }

        /// <summary>
        /// Requires a mode other than team death match, a living viewing player, no alliance
        /// offered this turn and enough active armies.
        /// </summary>
        private bool CanChooseAllies()
        {
            if (this.m_player is UnitOwner_Player &&
                ((UnitOwner_Player)this.m_player).OfferedAllianceThisTurn)
            {
                return false;
            }
            return ScreenPlayLevel.Game != ScreenPlayLevel.GameType.TeamDeathMatch &&
                this.m_player != null && !this.m_player.IsDefeated() && HasEnoughActiveArmies();
        }

        /// <summary>
        /// Needs more than two armies, more than one player in the game, and more than two
        /// undefeated non-Oni owners. With four armies and one defeated the count is 3 and the
        /// result is true; with two defeated it is 2 and false.
        /// </summary>
        private static bool HasEnoughActiveArmies()
        {
            if (ScreenPlayLevel.NumArmies <= 2 || TBSPlayerList.Instance.GetNumPlayersInGame() <= 1)
            {
                return false;
            }

            int numUndefeatedHumanPlayers = 0;
            for (int i = 0; i < UnitOwner.Players.Length; i++)
            {
                UnitOwner player = UnitOwner.Players[i];
                if (player != null && !(player is UnitOwner_Oni) && !player.IsDefeated())
                {
                    numUndefeatedHumanPlayers++;
                }
            }
            return numUndefeatedHumanPlayers > 2;
        }

        /// <summary>
        /// Resets per-opening state and reparents the background into the "PlayerScroll" layer,
        /// where all of this dialog's widgets are added.
        /// </summary>
        public override void Start()
        {
            base.Start();

            World.Instance.Remove(this.m_background);
            World.Instance.Add(this.m_background, "PlayerScroll");

            this.m_ignoreTouchId = -1;
            this.m_inputDelay = AngelXNA.UI.Screen.INITIAL_INPUT_DELAY;

            ScreenPlayLevel s = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;

            // Every slot is hidden and emptied before refilling, so owners from a previous opening
            // never linger in unused slots.
            for (int i = 0; i < this.m_playerInfos.Length; i++)
            {
                this.m_playerInfos[i].Visible = false;
                this.m_playerInfos[i].ClearUnitOwner();
                World.Instance.Add(this.m_playerInfos[i], "PlayerScroll");
            }
            World.Instance.Add(this.m_prompt, "PlayerScroll");

            this.m_prompt.Visible = false;

            // Slot 0 is always the viewing player's own army. This line and the loop below rely on
            // s being a play level.
            this.m_playerInfos[0].SetUnitOwner(s.GetPlayer(this.m_player.TeamColor), 0);
            int n = 1;
            // Walks team color values 0 to 7, skipping the viewer's color, the Max marker and
            // colors without an owner; remaining armies fill slots 1 onward in enum order.
            for (int i = 0; i < 8; i++)
            {
                if (i == (int)this.m_player.TeamColor)
                {
                    continue;
                }
                UnitArchetype.TeamColor tc = (UnitArchetype.TeamColor)i;
                if (tc == UnitArchetype.TeamColor.Max)
                {
                    continue;
                }
                UnitOwner player = s.GetPlayer(tc);
                if (player == null)
                {
                    continue;
                }
                this.m_playerInfos[n].SetUnitOwner(player, n);
                n++;
            }

            this.m_bDone = false;

            // Selector starts on the first actionable slot, or on slot 0 when none is actionable.
            this.m_selector.Visible = this.CanUseSelector();
            int firstPlayerIndex = 0;
            for (int i = 0; i < this.m_playerInfos.Length; i++)
            {
                if (this.m_playerInfos[i].CanAct)
                {
                    firstPlayerIndex = i;
                    break;
                }
            }

            this.m_selector.SetIndex(firstPlayerIndex, this.m_playerInfos[firstPlayerIndex], false);

            World.Instance.Add(this.m_selector, "PlayerScroll");

            // Scale factors convert base-resolution units to the current window size.
            float xscale = (float)World.Instance.Camera.WindowWidth / UIWidget.BaseWindowWidth;
            float yscale = (float)World.Instance.Camera.WindowHeight / UIWidget.BaseWindowHeight;

            // Background box is centered at (640, 355) with half sizes 570 by 295, spanning (70,
            // 60) to (1210, 650) in base units before scaling.
            float halfWidth = 570.0f * xscale;
            float halfHeight = 295.0f * yscale;
            Vector2 center = new Vector2(640.0f * xscale, 355.0f * yscale);
            UpdateBackground(new BoundingBox2D(center - new Vector2(halfWidth, halfHeight), center + new Vector2(halfWidth, halfHeight)));

            // Campaign mode also refreshes gold-skull progress, moves the map play timer into this
            // layer and shows this map's objectives.
            if (ScreenPlayLevel.InCampaignMode)
            {
                TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
                if (map != null && map.GoldSkullProgress != null)
                {
                    map.GoldSkullProgress.Refresh();
                }

                World.Instance.Remove(MapPlayTimer.Instance);
                World.Instance.Add(MapPlayTimer.Instance, "PlayerScroll");

                TBSOptionsCampaign.CampaignLevelData campaignData = TBSOptionsCampaign.Instance.CampaignData[ScreenWorldMap.CurrentMapIndex];
                ScreenWorldMap.GoldSkullType[] goldSkulls = ScreenWorldMap.GetGoldSkullObjectives(ScreenWorldMap.CurrentMapIndex);
                ScreenWorldMap worldMap = World.Instance.GameManager.GetScreen("WorldMap") as ScreenWorldMap;
                for (int i = 0; i < this.m_skulls.Length; i++)
                {
                    // Unused objective slots are skipped, so their widgets are never added to the
                    // world.
                    if(goldSkulls[i] == ScreenWorldMap.GoldSkullType.INVALID)
                    {
                        continue;
                    }

                    World.Instance.Add(this.m_skulls[i], "PlayerScroll");
                    World.Instance.Add(this.m_skullInfos[i], "PlayerScroll");

                    // Three icon states: already earned in campaign data plays the unlocked idle,
                    // currently satisfied according to the world map plays semilocked, and
                    // anything else plays locked.
                    if (campaignData != null && campaignData.m_goldSkulls[i])
                    {
                        this.m_skulls[i].PlayAnim("Unlocked_idle", true);

                        // Offset the animation times so the sparkles aren't in sync
                        float offset = this.m_skulls[i].SpriteObject.GetCurrentAnim().GetDuration() / this.m_skulls.Length;
                        this.m_skulls[i].SpriteObject.GetCurrentAnim().SetTime(offset * i);
                    }
                    else if (worldMap != null && worldMap.GoldSkullUnlocked(goldSkulls[i], ScreenPlayLevel.GetPlayer()))
                    {
                        this.m_skulls[i].PlayAnim("semilocked_idle", true);
                    }
                    else
                    {
                        this.m_skulls[i].PlayAnim("Locked_idle", true);
                    }

                    this.m_skullInfos[i].Clear();
                    this.m_skullInfos[i].AddText(ScreenWorldMap.GetGoldSkullText(goldSkulls[i]));
                }
            }

            // Every handler registered here is removed in Stop with the same arguments.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, this.OnActionButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, this.OnGamerCardButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, this.OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, this.OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, this.OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, this.OnBackButtonDown, this);

            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, this.OnActionKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, this.OnActionKeyDown, this);
            
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, this.OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_PlayerInfo, this.OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, this.OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.PageUp, this.OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.NumPad9, this.OnBackKeyDown, this);            
            
            // Gamepad handlers compare the pressing controller against this index, so only the
            // viewing player's controller drives the dialog.
            this.PlayerIndex = this.m_player.ControlPlayerIndex;  // get all input
        }

        /// <summary>
        /// Undoes Start: removes panels, prompt, handlers and selector. Skulls are removed only in
        /// campaign mode, matching where Start adds them. m_player is cleared after base.Stop.
        /// </summary>
        public override void Stop()
        {
            for (int i = 0; i < this.m_playerInfos.Length; i++)
            {
                World.Instance.Remove(this.m_playerInfos[i]);
                this.m_playerInfos[i].ClearUnitOwner();
            }
            World.Instance.Remove(this.m_prompt);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, this.OnActionButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, this.OnGamerCardButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, this.OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, this.OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, this.OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, this.OnBackButtonDown, this); 

            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, this.OnActionKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, this.OnActionKeyDown, this);
            
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, this.OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_PlayerInfo, this.OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, this.OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.PageUp, this.OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.NumPad9, this.OnBackKeyDown, this);            

            World.Instance.Remove(this.m_selector);

            if (ScreenPlayLevel.InCampaignMode)
            {
                for (int i = 0; i < this.m_skulls.Length; i++)
                {
                    World.Instance.Remove(this.m_skulls[i]);
                    World.Instance.Remove(this.m_skullInfos[i]);
                }
            }

            base.Stop();
            this.m_player = null;
        }

        /// <summary>
        /// Counts the input delay down and returns early while it is positive, then moves the
        /// selector one slot per press. Left from slot 0 wraps to NumArmies - 1; right wraps by
        /// modulo, so with three armies slot 2 goes to 0.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            float elapsedtime = (float)aTime.ElapsedGameTime.TotalSeconds;

            if (this.m_inputDelay > 0)
            {
                this.m_inputDelay -= elapsedtime;
                return;
            }

            if (this.m_selector.Visible)
            {
                if (AngelXNA.UI.Screen.IsPressingLeft(this.PlayerIndex))
                {
                    int index = this.m_selector.Index - 1;
                    if (index < 0)
                    {
                        index = ScreenPlayLevel.NumArmies - 1;
                    }
                    this.m_selector.SetIndex(index, this.m_playerInfos[index], true);
                    this.m_inputDelay = AngelXNA.UI.Screen.INPUT_DELAY;
                }
                else if (AngelXNA.UI.Screen.IsPressingRight(this.PlayerIndex))
                {
                    int index = (this.m_selector.Index + 1) % ScreenPlayLevel.NumArmies;
                    this.m_selector.SetIndex(index, this.m_playerInfos[index], true);
                    this.m_inputDelay = AngelXNA.UI.Screen.INPUT_DELAY;
                }

                // Prompt visibility is recomputed every frame from the current selection.
                this.m_prompt.Visible = this.CanChooseAllies() && !this.m_playerInfos[this.m_selector.Index].CanAct;
            }
        }

        /// <summary>
        /// Ignores input while disabled or from another controller. m_bDone is set before
        /// DeadlyAlliance, so the dialog closes even when the selected panel offers no action.
        /// </summary>
        public void OnActionButtonDown(Object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || (int)this.PlayerIndex != controllerIndex)
            {
                return;
            }
            this.m_bDone = true;
            DeadlyAlliance();
        }

        /// <summary>
        /// Acts only when the gamer-card button is both visible and enabled; the profile is looked
        /// up by gamertag in the async session.
        /// </summary>
        public void OnGamerCardButtonDown(Object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || (int)this.PlayerIndex != controllerIndex ||
                !this.m_selector.m_gamerCardButton.Visible || !this.m_selector.m_gamerCardButton.Enabled)
            {
                return;
            }

            UnitOwner uo = this.m_playerInfos[this.m_selector.Index].UnitOwner;
            if (uo != null && uo.TBSPlayer != null)
            {
                try
                {
                    AngelXNA.Net.AsyncPlayer p = null;
                    if (AsyncTurnLog.Instance.Session != null)
                    {
                        p = AsyncTurnLog.Instance.Session.GetPlayerByGamertag(uo.TBSPlayer.Gamertag);
                    }

                    World.Instance.GameManager.AddDialog(DialogViewGamerCard.Create(this.PlayerIndex, p.Xuid, p.Gamertag));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Keyboard variant of the action: the same close-and-act path without a controller check.
        /// </summary>
        public void OnActionKeyDown(Object o, Keys key)
        {
            if (!this.Enabled)
            {
                return;
            }
            this.m_bDone = true;
            DeadlyAlliance();
        }

        /// <summary>
        /// Closes the dialog with the exit sound; the keyboard variant below follows the same path.
        /// </summary>
        public void OnBackButtonDown(Object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || (int)this.PlayerIndex != controllerIndex)
            {
                return;
            }
            this.m_bDone = true;
            World.Instance.SoundManager.PlayInGameSound("UI_Dialog_Exit", this);
        }

        public void OnBackKeyDown(Object o, Keys key)
        {
            if (!this.Enabled)
            {
                return;
            }
            this.m_bDone = true;
            World.Instance.SoundManager.PlayInGameSound("UI_Dialog_Exit", this);
        }

        public override bool IsDone()
        {
            return this.m_bDone;
        }

        /// <summary>
        /// Acts only when the selected panel is actionable. Already allied with the selection opens
        /// a break of that alliance; allied with someone else opens a break of the current ally
        /// with the selection passed as the next partner; no ally opens an offer. Otherwise only
        /// the exit sound plays.
        /// </summary>
        private void DeadlyAlliance()
        {
            UnitOwner ally = null;
            if (this.m_playerInfos[this.m_selector.Index].CanAct)
            {
                ally = this.m_playerInfos[this.m_selector.Index].UnitOwner;
            }

            if (ally != null)
            {
                World.Instance.SoundManager.PlayInGameSound("2D_MenuSelect", this);

                if (this.m_player.DynamicAllies.Contains(ally))
                {
                    World.Instance.GameManager.AddDialog(DialogAllianceBreak.Create(this.m_player, ally, null));
                }
                else if (this.m_player.DynamicAllies.Count > 0)
                {
                    World.Instance.GameManager.AddDialog(DialogAllianceBreak.Create(this.m_player, this.m_player.DynamicAllies[0], ally));
                }
                else
                {
                    World.Instance.GameManager.AddDialog(DialogAllianceOffer.Create(this.m_player, ally));
                }
                this.m_bDone = true;
            }
            else
            {
                World.Instance.SoundManager.PlayInGameSound("UI_Dialog_Exit", this);
            }
        }

        /// <summary>
        /// A left click first tries to move the selector. If that happens the click is consumed, so
        /// the first click on another panel selects it and a second click on the selected,
        /// actionable panel acts. A right click closes the dialog.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left && this.m_selector.Visible)
            {
                if (MouseMotionEvent(screenCoordinates))
                {
                    return true;
                }
                if (this.m_selector.m_gamerCardButton.Visible && this.m_selector.m_gamerCardButton.Enabled && this.m_selector.m_gamerCardButton.Visible)
                {
                    BoundingBox2D bb = this.m_selector.m_gamerCardButton.ResolutionAdjustedScreenBoundingBox;
                    if (bb.Contains(screenCoordinates))
                    {
                        OnGamerCardButtonDown(this, InputManager.GamePadButton.X, (int)this.PlayerIndex);
                        return true;
                    }
                }

                if (this.m_playerInfos[this.m_selector.Index].CanAct &&
                    this.m_playerInfos[this.m_selector.Index].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    DeadlyAlliance();
                    return true;
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                this.m_bDone = true;
                World.Instance.SoundManager.PlayInGameSound("UI_Dialog_Exit", this);
            }
            return false;
        }

        /// <summary>
        /// Hit-tests the panels of the armies in play, skipping the one already selected. It
        /// returns true only when the selection moved, which callers use to tell a selecting press
        /// from an acting one.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            // ok, let's check to see if we're inside of one of the info boxes
            if (this.m_selector.Visible)
            {
                for (int index = 0; index < this.m_playerInfos.Length && index < ScreenPlayLevel.NumArmies; index++)
                {
                    PlayerInfo playerInfo = this.m_playerInfos[index];
                    if (playerInfo == null || index == this.m_selector.Index)
                    {
                        continue;
                    }
                    if (playerInfo.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                    {
                        this.m_selector.SetIndex(index, this.m_playerInfos[index], true);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Touches on the pause or player-info mobile buttons are not consumed so those buttons can
        /// react. Any other touch is consumed, and if it moved the selector its id is remembered so
        /// the matching release does not also act.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            BoundingBox2D bb = TBS.MobileButton_PauseMenu.Instance.GetTouchBoundingBox();
            if (bb.Contains(screenCoordinates) ||
                MobileButton_PlayerInfoMenu.Instance.GetTouchBoundingBox().Contains(screenCoordinates))
            {
                return false;
            }
            if (MouseMotionEvent(screenCoordinates))
            {
                this.m_ignoreTouchId = id;
            }
            return true;
        }

        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return this.MouseMotionEvent(screenCoordinates);
        }

        /// <summary>
        /// The release of a selecting touch is swallowed; any other release is handled as a left
        /// click. Tapping a new panel therefore only selects it, and tapping it again opens the
        /// alliance dialog.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (this.m_ignoreTouchId == id)
            {
                this.m_ignoreTouchId = -1;
                return true;
            }
            return this.MouseDownEvent(screenCoordinates, InputManager.MouseButton.Left);
        }

        /// <summary>
        /// Marks the dialog done so it closes.
        /// </summary>
        public void Resume()
        {
            this.m_bDone = true;
        }
    }
}
