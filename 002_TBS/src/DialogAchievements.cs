/*
 * Shows a grid of 27 achievement icons, seven per row, with a movable selector and a panel giving
 * the selected achievement's name and description. Both Create methods hand out one shared
 * instance and set the owning player and, optionally, a signed-in gamer. Start adds every widget
 * to the UI layer, resets all icons to the locked sprite, asks the gamer service for achievements
 * asynchronously and binds the close inputs; OnGetCheevos later swaps in the earned icons.
 * Directional input, mouse hover and touch all go through Select, and each close input sets the
 * flag that IsDone reports; Stop removes what Start added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Actors;

namespace TBS
{
    /// <summary>
    /// The instance is reused across openings, so per-visit state (sprites, selection, timer, done
    /// flag, input bindings) is reset in Start or Select rather than in the constructor.
    /// </summary>
    public class DialogAchievements : Dialog
    {
        private const int SCREEN_MIN_X = 100;
        private const int SCREEN_MIN_Y = 50;
        private const int SCREEN_MAX_X = 1180;
        private const int SCREEN_MAX_Y = 670;

        /// <summary>
        /// Icons sit on a 7-column grid that starts at (ICON_MIN_X, ICON_MIN_Y) with ICON_WIDTH by
        /// ICON_HEIGHT spacing; icon 10 is in column 3, row 1, at (190+140*3, 265+76) = (610, 341).
        /// </summary>
        private const int ICON_MIN_X = 190;
        private const int ICON_MIN_Y = 265;
        private const int ICON_MAX_X = 1115;
        private const int ICON_MAX_Y = 515;
        private const int ICON_WIDTH = 140;
        private const int ICON_HEIGHT = 76;
        private const int ICON_SIZE = 55;
        /// <summary>
        /// The selector is ICON_SIZE+10 square and is shifted up and left by this offset, so it
        /// frames a 55 pixel icon with a 5 pixel border on every side.
        /// </summary>
        private const int SELECTOR_OFFSET = 5;

        /// <summary>
        /// The shared instance returned by both Create overloads; its widgets are built once in the
        /// constructor and reused.
        /// </summary>
        private static DialogAchievements s_instance;
        /// <summary>
        /// Null when the dialog is opened through Create(PlayerIndex) or with a null gamer; Start
        /// then skips the achievement request and every icon stays locked.
        /// </summary>
        private SignedInGamer m_gamer;

        private UIWidget m_bkgd;

        private UILabel m_text;

        private TBSFEMenuButton m_backLabel;

        private UIWidget m_selector;
        /// <summary>
        /// Large preview of the selected icon. It copies the icon's texture at selection time, so
        /// it has to be refreshed whenever that icon's sprite changes.
        /// </summary>
        private UIWidget m_selectedCheevo;

        /// <summary>
        /// The index in this list is both the grid slot and the achievement number, and
        /// OnGetCheevos indexes it with the AchievementType value.
        /// </summary>
        private List<UIWidget> m_cheevoWidgets = new List<UIWidget>(27);
        
        /// <summary>
        /// Index into m_cheevoWidgets of the highlighted icon, kept within 0..26 by Select.
        /// </summary>
        private int m_curSel;
        /// <summary>
        /// Seconds left before directional input is read again; input is polled only after this
        /// drops below zero.
        /// </summary>
        private float m_timer;
        /// <summary>
        /// Set by any close input and reported by IsDone; cleared in Start.
        /// </summary>
        private bool m_bDone;

        /// <summary>
        /// Reuses the shared instance and binds it to the gamer's controller. When g is null it
        /// falls back to PlayerIndex value 0 and leaves m_gamer null, so no achievements are
        /// fetched.
        /// </summary>
        public static DialogAchievements Create(SignedInGamer g)
        {
            if (s_instance == null)
            {
                s_instance = new DialogAchievements();
            }

            s_instance.m_gamer = g;
            s_instance.PlayerIndex = g != null ? g.PlayerIndex : 0;

            return s_instance;
        }

        /// <summary>
        /// When a title update is required, this asks the game to run it and returns null, so
        /// callers must check the result. Otherwise it clears any gamer left from an earlier
        /// opening, and Start then shows every icon locked.
        /// </summary>
        public static DialogAchievements Create(PlayerIndex pi)
        {
            if (s_instance == null)
            {
                s_instance = new DialogAchievements();
            }
            
			if (((ClientGame)World.Instance.Game).IsTitleUpdateRequired())
			{
				((ClientGame)World.Instance.Game).TitleUpdate(true);
				return null;
			}

            s_instance.m_gamer = null;
            s_instance.PlayerIndex = pi;

            return s_instance;
        }

        /// <summary>
        /// Builds every widget once for the shared instance; Start only adds them to the world and
        /// resets their sprites.
        /// </summary>
        private DialogAchievements()
        {
            m_bkgd = new UIWidget();
            m_bkgd.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            // The offset is exactly minus half of the 1080 by 620 ScreenSize set below.
            m_bkgd.ClientPosition = new Vector2(-540, -310);
            m_bkgd.ScreenSize = new Vector2(1080, 620);
            m_bkgd.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_bkgd.SetSprite("UI/gameover_menu");
            
            m_selector = new UIWidget();
            m_selector.SetSprite("UI\\DA_select");
            m_selector.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_selector.ScreenSize = new Vector2(ICON_SIZE + 10, ICON_SIZE + 10);

            m_backLabel = new TBSFEMenuButton(InputManager.GamePadButton.Back);

            m_backLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_backLabel.FontName = "ShowcardGothicUIBigger";
            m_backLabel.Text = TBS.Properties.AllResources.FE_BACK;
            m_backLabel.ClientDock = UIWidget.ClientDockType.BottomCenter;
            m_backLabel.ClientPosition = new Vector2(0, -160);

            m_selectedCheevo = new UIWidget();
            m_selectedCheevo.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            // The preview sits above the grid and lines up with the first column; its Y is 215-80
            // = 135.
            m_selectedCheevo.ScreenPosition = new Vector2(ICON_MIN_X, 215-80);
            m_selectedCheevo.ScreenSize = new Vector2(120, 120);

            m_text = new UILabel();
            m_text.ScreenPosition = new Vector2(420, 140);
            m_text.FontName = "ShowcardGothicUIMed";
            m_text.Color = Color.Black;
            // Select(0) in Start clears this text and writes the first achievement's description
            // in its place.
            m_text.AddText("Test\r\nTest\r\nTest");

			for (int i = 0; i < 27; i++)
			{
				UIWidget cheevoBkgd = new UIWidget();
				
				// Sprite names use two digits: i = 0 loads Achievement01 and i = 9 loads
				// Achievement10. Start later replaces these with the locked sprite.
				if (i < 9)
				{
					cheevoBkgd.SetSprite("UI\\Achievements\\Achievement0" + (i + 1));
				}
				else
				{
					cheevoBkgd.SetSprite("UI\\Achievements\\Achievement" + (i + 1));
				}

                cheevoBkgd.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
                // Column is i % 7 and row is i / 7. The 27 icons fill rows 0 to 2 and the first
                // six slots of row 3 (indices 21 to 26).
                cheevoBkgd.ScreenPosition = new Vector2(ICON_MIN_X + ICON_WIDTH * (i % 7), ICON_MIN_Y + ICON_HEIGHT * (i / 7));
				cheevoBkgd.ScreenSize = new Vector2(ICON_SIZE, ICON_SIZE);

				m_cheevoWidgets.Add(cheevoBkgd);
			}
		}

        public override bool IsDone()
        {
            return m_bDone;
        }


        /// <summary>
        /// Must run for each opening before Update and the input callbacks, because it resets the
        /// timer, done flag, sprites and selection left over from the previous opening.
        /// </summary>
        public override void Start()
        {
            base.Start();

			// PlayerScroll is hidden and disabled while the grid is open; Stop turns it back on.
			PlayerScroll.Instance.Enabled = false;
			PlayerScroll.Instance.Visible = false;

            m_timer = 0.0f;
            
            m_bDone = false;
            World.Instance.Add(m_bkgd, "UI");
            World.Instance.Add(m_backLabel, "UI");
			

           for (int i = 0; i < m_cheevoWidgets.Count; i++)
			{
				World.Instance.Add(m_cheevoWidgets[i], "UI");
			}
            
            World.Instance.Add(m_text, "UI");
            World.Instance.Add(m_selectedCheevo, "UI");
            World.Instance.Add(m_selector, "UI");

			// Every icon starts locked on each opening, and only OnGetCheevos restores the earned
			// ones, so a failed or skipped request leaves the whole grid locked.
			for (int i = 0; i < m_cheevoWidgets.Count; i++)
			{
				m_cheevoWidgets[i].SetSprite("UI\\Achievements\\locked_achievement");
			}

            if (m_gamer != null)
            {
                // The request is asynchronous, and OnGetCheevos runs later with this dialog as
                // state. A required game update starts the title update flow; any other failure is
                // ignored and the icons stay locked.
                try
                {
                    m_gamer.BeginGetAchievements(OnGetCheevos, this);
                }
                catch (GameUpdateRequiredException)
                {
                    ((ClientGame)World.Instance.Game).TitleUpdate();
                }
                catch { }
            }
			

            // Resets the highlight to the first icon without a sound and rebuilds the description
            // text.
            Select(0, false);

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            // Back, B and both shoulder buttons close the dialog. Each binding is owned by this
            // dialog and removed in Stop, so the two lists must be kept in step.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.LeftShoulder, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.RightShoulder, OnBackButtonDown, this);

            // The keyboard close keys include Space and Enter as well as Escape and the configured
            // cancel key. Stop reads Key_Cancel again to remove that binding.
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnBackKeyDown, this);
        }

        /// <summary>
        /// Completion callback for BeginGetAchievements. Each returned achievement's Key is looked
        /// up among the values of googleplayAchievementMap, and the integer value of the matching
        /// AchievementType picks the widget, so those values must lie in 0..26. Achievements with
        /// no match are skipped.
        /// </summary>
        private void OnGetCheevos(IAsyncResult ar)
        {
            try
            {
                AchievementCollection achCol = m_gamer.EndGetAchievements(ar);

                for (int i = 0; i < achCol.Count; i++)
                {
                    int type = -1;
                    foreach(System.Collections.Generic.KeyValuePair<AchievementType, string>  kvp in AchievementManager.googleplayAchievementMap)
                    {
                        if (kvp.Value == achCol[i].Key)
                        {
                            type = (int)kvp.Key;
                            break;
                        }
                    }

                    if (type != -1)
                    {
                        m_cheevoWidgets[type].UserData = achCol[i].GamerScore;

                        if (achCol[i].IsEarned)
                        {
                            // Uses the same two-digit naming as the constructor: type 4 gives
                            // Achievement05 and type 12 gives Achievement13.
                            m_cheevoWidgets[type].SetSprite("UI\\Achievements\\Achievement" + (type < 9 ? "0" : "") + (type + 1));
                        }
                        else
                        {
                            m_cheevoWidgets[type].SetSprite("UI\\Achievements\\locked_achievement");
                        }
                    }
                }

                // The preview still holds the old texture, so selecting the current icon again
                // refreshes it with the sprite just set.
                Select(m_curSel, false);
            }
            catch (GameUpdateRequiredException)
            {
                ((ClientGame)World.Instance.Game).TitleUpdate();
            }
            catch
            {
                // On any other failure both the grid and the preview fall back to the locked
                // sprite.
                for (int i = 0; i < m_cheevoWidgets.Count; i++)
                {
                    m_cheevoWidgets[i].SetSprite("UI\\Achievements\\locked_achievement");

                    if (i == m_curSel)
                    {
                        m_selectedCheevo.SetSprite("UI\\Achievements\\locked_achievement");
                    }
                }
            }
        }

        /// <summary>
        /// Undoes Start: it restores PlayerScroll, removes every widget that Start added and
        /// unbinds the same buttons and keys.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

			PlayerScroll.Instance.Enabled = true;
			PlayerScroll.Instance.Visible = true;

			for (int i = 0; i < m_cheevoWidgets.Count; i++)
			{
				World.Instance.Remove(m_cheevoWidgets[i]);
			}
			
			World.Instance.Remove(m_bkgd);
            World.Instance.Remove(m_backLabel);
            World.Instance.Remove(m_text);
            World.Instance.Remove(m_selector);
            World.Instance.Remove(m_selectedCheevo);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.LeftShoulder, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.RightShoulder, OnBackButtonDown, this);

            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnBackKeyDown, this);
        }

        /// <summary>
        /// A gamepad close counts only for the controller this dialog belongs to; the keyboard
        /// close in OnBackKeyDown has no such check.
        /// </summary>
        private void OnBackButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (controllerIndex != (int)PlayerIndex)
            {
                return;
            }

            m_bDone = true;
        }

        private void OnBackKeyDown(object o, Keys k)
        {
            m_bDone = true;
        }

        /// <summary>
        /// Directional input moves the selection at most once per INPUT_DELAY seconds. The timer
        /// starts at 0 and input is read only while it is below zero, so the first frame after
        /// Start only counts down.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            if (m_timer < 0.0f)
            {
                if (IsPressingLeft(PlayerIndex))
                {
                    // Left from column 0 wraps to column 6 of the same row. From 21 that gives 27,
                    // which Select rejects, so the selection stays put but the delay is still
                    // applied.
                    if (m_curSel % 7 == 0)
                    {
                        Select(m_curSel + 6, true);
                    }
                    else
                    {
                        Select(m_curSel - 1, true);
                    }
                    m_timer = INPUT_DELAY;
                }
                else if (IsPressingRight(PlayerIndex))
                {
                    // Right from column 6 wraps to column 0 of the same row; for example, 13 goes
                    // to 7.
                    if (m_curSel % 7 == 6)
                    {
                        Select(m_curSel - 6, true);
                    }
                    else
                    {
                        Select(m_curSel + 1, true);
                    }
                    m_timer = INPUT_DELAY;
                }
                else if (IsPressingUp(PlayerIndex))
                {
                    // Up from the top row wraps to the same column in row 3: 2 goes to 23, while 6
                    // gives 27, which Select ignores.
                    if (m_curSel >= 7)
                    {
                        Select(m_curSel - 7, true);
                    }
                    else
                    {
                        Select((3 * 7) + m_curSel % 7, true);
                    }
                    m_timer = INPUT_DELAY;
                }
                else if (IsPressingDown(PlayerIndex))
                {
                    // Down adds a row for indices up to 20; 20 gives 27, which is ignored. From
                    // row 3 (21 to 26) it wraps to the top row, so 24 goes to 24 % 7 = 3.
                    if (m_curSel <= 20)
                    {
                        Select(m_curSel + 7, true);
                    }
                    else
                    {
                        Select(m_curSel % 7, true);
                    }
                    m_timer = INPUT_DELAY;
                }
            }
            else
            {
                m_timer -= (float)aTime.ElapsedGameTime.TotalSeconds;
            }
        }

        /// <summary>
        /// A left click on the back label, or any right click, closes the dialog the same way
        /// Escape does; other clicks go to the base dialog.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left)
            {
                if (m_backLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    OnBackKeyDown(this, Keys.Escape);
                    return true;
                }
            }

            if(button == InputManager.MouseButton.Right)
            {
                OnBackKeyDown(this, Keys.Escape);
                return true;
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Hovering over an icon selects it, and the highlight sound plays only when the selection
        /// changes. Returns true while the pointer is over an icon.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            for (int i = 0; i < m_cheevoWidgets.Count; i++)
            {
                if (m_cheevoWidgets[i].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    Select(i, true);
                    return true;
                }
            }

            return base.MouseMotionEvent(screenCoordinates);
        }

        /// <summary>
        /// A touch on an icon selects it. A touch on the back label is consumed, but closing waits
        /// for TouchUp over the label, so sliding off before lifting does not close the dialog.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (MouseMotionEvent(screenCoordinates))
            {
                return true;
            }

            if(m_backLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dragging a finger across the grid moves the selection in the same way mouse hover does.
        /// </summary>
        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return MouseMotionEvent(screenCoordinates);
        }

        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (m_backLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                OnBackKeyDown(this, Keys.Escape);
                return true;
            }

            return base.TouchUpEvent(id, screenCoordinates);
        }

        /// <summary>
        /// The central selection step used by input, Start and the achievement callback. It ignores
        /// indices outside 0..26, moves the frame, copies the icon's current texture into the
        /// preview and rewrites the description.
        /// </summary>
        private void Select(int i, bool bPlaySound)
        {
            if (i < 0 || i >= m_cheevoWidgets.Count)
            {
                return;
            }

            // The sound plays only when it is requested and the index actually changes, so
            // repeated hover over the same icon stays silent.
            bPlaySound = bPlaySound && m_curSel != i;
            if (bPlaySound)
            {
                World.Instance.SoundManager.PlayInGameSound("2D_MenuHighlight", null);
            }
            m_selector.ScreenPosition = m_cheevoWidgets[i].ScreenPosition - Vector2.One * SELECTOR_OFFSET;
            m_curSel = i;
            m_selectedCheevo.SetSpriteTexture(m_cheevoWidgets[i].GetSpriteTexture());

            // Select can be reached from the asynchronous achievement callback as well as from
            // input, so the label is cleared and refilled under a lock on the label itself.
            lock (m_text)
            {
                m_text.Clear();

                string achievementValueText = "";

                // Case n writes resource NAME(n+1) on one line and TEXT(n+1) on the next; for
                // example, index 0 uses NAME1 and TEXT1.
                switch (m_curSel)
                {
                    case 0:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME1 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT1);
                        break;
                    case 1:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME2 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT2);
                        break;
                    case 2:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME3 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT3);
                        break;
                    case 3:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME4 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT4);
                        break;
                    case 4:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME5 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT5);
                        break;
                    case 5:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME6 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT6);
                        break;
                    case 6:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME7 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT7);
                        break;
                    case 7:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME8 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT8);
                        break;
                    case 8:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME9 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT9);
                        break;
                    case 9:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME10 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT10);
                        break;
                    case 10:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME11 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT11);
                        break;
                    case 11:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME12 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT12);
                        break;
                    case 12:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME13 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT13);
                        break;
                    case 13:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME14 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT14);
                        break;
                    case 14:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME15 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT15);
                        break;
                    case 15:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME16 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT16);
                        break;
                    case 16:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME17 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT17);
                        break;
                    case 17:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME18 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT18);
                        break;
                    case 18:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME19 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT19);
                        break;
                    case 19:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME20 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT20);
                        break;
                    case 20:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME21 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT21);
                        break;
                    case 21:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME22 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT22);
                        break;
                    case 22:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME23 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT23);
                        break;
                    case 23:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME24 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT24);
                        break;
                    case 24:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME25 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT25);
                        break;
                    case 25:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME26 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT26);
                        break;
                    case 26:
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME27 + achievementValueText);
                        m_text.NewLine();
                        m_text.AddText(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_TEXT27);
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a zero-based grid index to its one-based name resource and returns an empty string
        /// outside 0..26.
        /// </summary>
        private string GetCheevoName(int i)
        {
            switch (i)
            {
                case 0:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME1;
                case 1:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME2;
                case 2:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME3;
                case 3:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME4;
                case 4:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME5;
                case 5:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME6;
                case 6:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME7;
                case 7:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME8;
                case 8:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME9;
                case 9:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME10;
                case 10:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME11;
                case 11:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME12;
                case 12:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME13;
                case 13:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME14;
                case 14:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME15;
                case 15:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME16;
                case 16:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME17;
                case 17:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME18;
                case 18:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME19;
                case 19:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME20;
                case 20:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME21;
                case 21:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME22;
                case 22:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME23;
                case 23:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME24;
                case 24:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME25;
                case 25:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME26;
                case 26:
                    return TBS.Properties.AllResources.DLG_ACHIEVEMENTS_NAME27;
            }

            return "";
        }
    }
}
