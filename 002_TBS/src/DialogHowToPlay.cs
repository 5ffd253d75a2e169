/*
 * Shows a how-to-play screen: a list of twelve topics on the left and, on the right, a picture
 * page for the chosen topic with one to three centred text columns under it. Create always hands
 * out one shared instance, built once, and only changes which controller owns it. Start puts the
 * list, its backdrop and a back button in the world's "UI" layer, hides three HUD elements after
 * saving where they were, and hooks gamepad and keyboard handlers; Stop undoes each of those
 * steps. Changing the list selection swaps which page is in the world. Back input, a touch on the
 * back button or a right-click sets the flag that IsDone reports.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using AngelXNA.Input;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Actors;
using AngelXNA;

namespace TBS
{
    public class DialogHowToPlay : Dialog
    {
        /// <summary>
        /// Width of the list backdrop. Its height is LIST_HEIGHT.
        /// </summary>
        static readonly int LIST_WIDTH = 300;

        /// <summary>
        /// Size of each topic picture in base-resolution pixels. The text columns are placed at
        /// fractions of IMG_WIDTH.
        /// </summary>
        static readonly int IMG_WIDTH = 703;
        static readonly int IMG_HEIGHT = 286;

        /// <summary>
        /// Rectangle that UpdateBackground scales to the window: 0..1280 by 0..720.
        /// </summary>
        static readonly int SCREEN_MIN_X = 0;
        static readonly int SCREEN_MAX_X = 1280;
        static readonly int SCREEN_MIN_Y = 0;
        static readonly int SCREEN_MAX_Y = 720;

        /// <summary>
        /// Spacing between list rows. It is passed to the list as ItemScreenOffset and also sizes
        /// LIST_HEIGHT.
        /// </summary>
        static readonly int LIST_ROWHEIGHT = 40;
        static readonly int LIST_MIN_X = 100;
        static readonly int LIST_MIN_Y = 100;

        static readonly int IMG_MIN_X = 420;
        static readonly int IMG_MIN_Y = 60;

        static readonly int INFO_MIN_X = 420;
        /// <summary>
        /// Text row sits 10 pixels below the picture: 60 + 286 + 10 = 356.
        /// </summary>
        static readonly int INFO_MIN_Y = IMG_MIN_Y + IMG_HEIGHT + 10;

        /// <summary>
        /// Room for twelve rows plus a margin: 40 * 12 + 20 = 500.
        /// </summary>
        static readonly int LIST_HEIGHT = LIST_ROWHEIGHT * 12 + 20;

        static readonly Vector2 ALLY_BTN_SIZE = new Vector2(110, 200);

        /// <summary>
        /// Single instance shared by every Create call. Its widgets and page objects are reused
        /// each time the dialog opens.
        /// </summary>
        static private DialogHowToPlay s_instance = null;
        /// <summary>
        /// Makes the instance on first use and afterwards returns the same one. PlayerIndex is
        /// overwritten on each call, so the latest caller's controller owns the dialog.
        /// </summary>
        static public DialogHowToPlay Create(PlayerIndex player)
        {
            if (s_instance == null)
            {
                s_instance = new DialogHowToPlay();
            }
            s_instance.PlayerIndex = player;
            return s_instance;
        }

        /// <summary>
        /// List box that selects its first row when it enters the world and takes its controller
        /// from the open how-to-play dialog.
        /// </summary>
        private class HowToPlayListBox : UIListBox
        {
            public override void AddedToWorld()
            {
                base.AddedToWorld();
                SelectedIndex = 0;
            }
            public override PlayerIndex GetPlayerIndex()
            {
                // Looks up the dialog of this type through the game manager. If none is found, it
                // falls back to the list's own player index.
                Dialog d = World.Instance.GameManager.GetDialog(typeof(DialogHowToPlay));
                if (d != null)
                {
                    return d.PlayerIndex;
                }

                return base.GetPlayerIndex();
            }
            /// <summary>
            /// Corrects the last row's position when the row before it wraps onto two or more
            /// lines.
            /// </summary>
            public override void Update(GameTime aTime)
            {
                base.Update(aTime);

                // Needs at least three items, because it reads both the last and the
                // second-to-last item.
                if (Visible && Items.Count > 2)
                {
                    UILabel l = Items[Items.Count - 2] as UILabel;
                    if (l != null && l.GetLineCount() > 1)
                    {
                        if (Items[Items.Count - 1].Visible || Items[Items.Count - 1].Enabled)
                        {
                            // Moves the last row half a row further down than its normal slot.
                            // With 12 items and a spacing of 40 it lands at list Y + 11 * 40 + 20
                            // = list Y + 460, below the wrapped label.
                            Items[Items.Count - 1].ScreenPosition = new Vector2(this.ScreenPosition.X, this.ScreenPosition.Y + ((Items.Count - 1) * m_itemSpacing) + m_itemSpacing / 2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Showing or hiding the dialog also sets all twelve pages, the list, its backdrop and the
        /// back label, including pages that are not in the world at the moment.
        /// </summary>
        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;
                for (int i = 0; i < m_pages.Length; i++)
                {
                    m_pages[i].Visible = value;
                }
                m_list.Visible = value;
                m_listBkgd.Visible = value;
                m_backLabel.Visible = value;
            }
        }
        /// <summary>
        /// Index of the page now added to the world, or -1 when none is. OnNewPageSelected compares
        /// against it and uses it to remove the old page.
        /// </summary>
        int m_curSel = -1;
        /// <summary>
        /// One page per list row. Page i belongs to list item i.
        /// </summary>
        HowToPlayInfoPage[] m_pages = new HowToPlayInfoPage[12];
        /// <summary>
        /// Topic picture widget that owns up to three black, centred text labels as children,
        /// placed in a row under the picture.
        /// </summary>
        class HowToPlayInfoPage : UIWidget
        {
            /// <summary>
            /// Passes visibility on to the labels. Null slots are skipped, since a label is only
            /// created for non-empty column text.
            /// </summary>
            public override bool Visible
            {
                get { return base.Visible; }
                set
                {
                    base.Visible = value;
                    for (int i = 0; i < m_labels.Length; i++)
                    {
                        if (m_labels[i] != null)
                        {
                            m_labels[i].Visible = value;
                        }
                    }
                }
            
            }
            /// <summary>
            /// Label slots for the left, middle and right columns. A slot stays null when its text
            /// is null or empty.
            /// </summary>
            UILabel[] m_labels = new UILabel[3];
            public HowToPlayInfoPage(string imgName, string col1, string col2, string col3)
            {
                SetSprite(imgName);
                ScreenPosition = new Vector2(IMG_MIN_X, IMG_MIN_Y);
                ScreenSize = new Vector2(IMG_WIDTH, IMG_HEIGHT);
                BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;

                // Counts the columns that have text, so a lone column can be centred.
                int numCols = (String.IsNullOrEmpty(col1) ? 0 : 1) + (String.IsNullOrEmpty(col2) ? 0 : 1) + (String.IsNullOrEmpty(col3) ? 0 : 1);

                // One column is centred at 0.5 * 703 = 351.5. With two or three columns the first
                // moves to 0.1 * 703 = 70.3, the second stays at 351.5 and the third sits at 0.9 *
                // 703 = 632.7.
                float offset0 =  (numCols > 1 ? 0.1f : 0.5f) * IMG_WIDTH;
                float offset1 = 0.5f * IMG_WIDTH;
                float offset2 = 0.9f * IMG_WIDTH;

                String font = "";
                font = "ShowcardGothicUIMed";
                // On high-res devices only Spanish, Portuguese and Italian switch to the smaller
                // high-res font. Elsewhere French, Italian, Spanish, German and Portuguese switch
                // to the small font. Every other case keeps the medium font.
                if (skullsoftheshogun.droid.MainActivity.HighRes)
                {
                    if (Properties.AllResources.Culture.TwoLetterISOLanguageName == "es" || Properties.AllResources.Culture.TwoLetterISOLanguageName == "pt" || Properties.AllResources.Culture.TwoLetterISOLanguageName == "it")
                    {
                        font = "ShowcardGothicUISmall_StupidRetina";
                    }
                }
                else if (Properties.AllResources.Culture.TwoLetterISOLanguageName == "fr" || Properties.AllResources.Culture.TwoLetterISOLanguageName == "it" || Properties.AllResources.Culture.TwoLetterISOLanguageName == "es" || Properties.AllResources.Culture.TwoLetterISOLanguageName == "de" || Properties.AllResources.Culture.TwoLetterISOLanguageName == "pt")
                {
                    font = "ShowcardGothicUISmall";
                }

                // Label sizes follow the resolution only on high-res devices and stay fixed
                // otherwise.
                UIWidget.BaseResolutionAdjust ResAdjusts = UIWidget.BaseResolutionAdjust.None;

                if (skullsoftheshogun.droid.MainActivity.HighRes)
                {
                    ResAdjusts = UIWidget.BaseResolutionAdjust.ByXY;
                }

                if (!String.IsNullOrEmpty(col1))
                {
                    m_labels[0] = new UILabel();
                    // INFO_MIN_X equals IMG_MIN_X, so each column offset is measured from the
                    // picture's left edge.
                    m_labels[0].ScreenPosition = new Vector2(INFO_MIN_X + offset0, INFO_MIN_Y);
                    m_labels[0].HorizontalAlignment = TextActor.Alignment.Center;
                    m_labels[0].FontName = font;
                    m_labels[0].Color = Color.Black;
                    m_labels[0].BaseResolutionAdjustSize = ResAdjusts;
                    m_labels[0].AddText(col1);
                    AddChild(m_labels[0]);
                }
                if (!String.IsNullOrEmpty(col2))
                {
                    m_labels[1] = new UILabel();
                    m_labels[1].ScreenPosition = new Vector2(INFO_MIN_X + offset1, INFO_MIN_Y);
                    m_labels[1].HorizontalAlignment = TextActor.Alignment.Center;
                    m_labels[1].FontName = font;
                    m_labels[1].Color = Color.Black;
                    m_labels[1].BaseResolutionAdjustSize = ResAdjusts;
                    m_labels[1].AddText(col2);
                    AddChild(m_labels[1]);
                }
                if (!String.IsNullOrEmpty(col3))
                {
                    m_labels[2] = new UILabel();
                    m_labels[2].ScreenPosition = new Vector2(INFO_MIN_X + offset2, INFO_MIN_Y);
                    m_labels[2].HorizontalAlignment = TextActor.Alignment.Center;
                    m_labels[2].FontName = font;
                    m_labels[2].Color = Color.Black;
                    m_labels[2].BaseResolutionAdjustSize = ResAdjusts;
                    m_labels[2].AddText(col3);
                    AddChild(m_labels[2]);
                }
            }
        }

        /// <summary>
        /// Private so that instances come only from Create. Builds every widget and all twelve
        /// pages once.
        /// </summary>
        private DialogHowToPlay()
        {
            SetBackground("UI\\HowToPlay\\howtoplay_bkgd", 0, 0);

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            m_listBkgd = new UIWidget();
            m_listBkgd.SetSprite("UI\\HowToPlay\\howtoplay_listbkgd");
            // The list backdrop keeps its size regardless of resolution.
            m_listBkgd.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;

            // Back button shows the B button and docks to the bottom-left. Its offset from the
            // dock is set at the end of the constructor.
            m_backLabel = new TBSFEMenuButton(InputManager.GamePadButton.B);
            m_backLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_backLabel.ClientDock = UIWidget.ClientDockType.BottomLeft;
            m_backLabel.Text = Properties.AllResources.FE_BACK;// "Back";

            // The page order must match the order of the list items added below, because
            // OnNewPageSelected indexes m_pages by the list's selected index.
            m_pages[0] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_movement",
                Properties.AllResources.DLG_H2PTEXT_MOVEMENT,
                "", "");
            m_pages[1] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_attacking",
                Properties.AllResources.DLG_H2PTEXT_ATTACK,
                "", "");
            m_pages[2] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_orders",
                Properties.AllResources.DLG_H2PTEXT_ORDERS,
                "", "");
            // The units page is the only one that uses all three columns.
            m_pages[3] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_units",
                Properties.AllResources.DLG_H2PTEXT_UNITS_INF,
                Properties.AllResources.DLG_H2PTEXT_UNITS_CAV,
                Properties.AllResources.DLG_H2PTEXT_UNITS_ARC);
            m_pages[4] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_flags",
                Properties.AllResources.DLG_H2PTEXT_FLAGS,
                "", "");
            m_pages[5] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_haunting",
                Properties.AllResources.DLG_H2PTEXT_HAUNTING,
                "", "");
            m_pages[6] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_skulls",
                Properties.AllResources.DLG_H2PTEXT_SKULLS,
                "", "");
            m_pages[7] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_monks",
                Properties.AllResources.DLG_H2PTEXT_MONKS,
                "", "");
            m_pages[8] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_general",
                Properties.AllResources.DLG_H2PTEXT_GENERAL,
                "", "");
            m_pages[9] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_spiritwalls",
                Properties.AllResources.DLG_H2PTEXT_SPIRITWALLS,
                "", "");
            m_pages[10] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_rangedmelee",
                Properties.AllResources.DLG_H2PTEXT_RANGEDMELEE,
                "", "");
            m_pages[11] = new HowToPlayInfoPage(
                "UI\\HowToPlay\\howtoplay_knockback",
                Properties.AllResources.DLG_H2PTEXT_KNOCKBACK,
                "", "");
            
            m_list = new HowToPlayListBox();
            m_list.Color_Selected = TBSGameManager.DlgText_Selected;
            m_list.Color_Unselected = TBSGameManager.DlgText_Normal;
            m_list.Color_Disabled = TBSGameManager.DlgText_Disabled;
            m_list.DropShadow_Selected = TBSGameManager.DlgDrpShdw_Highlight;
            m_list.DropShadow_Unselected = TBSGameManager.DlgDrpShdw_Normal;
            m_list.FontName = "ShowcardGothic";
            m_list.ScreenPosition = new Vector2(LIST_MIN_X, LIST_MIN_Y);
            m_list.ItemScreenOffset = LIST_ROWHEIGHT;
            m_list.AddItem(Properties.AllResources.DLG_H2P1_MOVE);
            m_list.AddItem(Properties.AllResources.DLG_H2P2_ATTACK);
            m_list.AddItem(Properties.AllResources.DLG_H2P3_ORDERS);
            m_list.AddItem(Properties.AllResources.DLG_H2P4_UNITS);
            m_list.AddItem(Properties.AllResources.DLG_H2P5_FLAGS);
            m_list.AddItem(Properties.AllResources.DLG_H2P6_HAUNTING);
            m_list.AddItem(Properties.AllResources.DLG_H2P7_SKULLS);
            m_list.AddItem(Properties.AllResources.DLG_H2P8_MONKS);
            m_list.AddItem(Properties.AllResources.DLG_H2P9_GENERAL);
            m_list.AddItem(Properties.AllResources.DLG_H2P10_SPIRITWALL);
            m_list.AddItem(Properties.AllResources.DLG_H2P11_RANGEDMELEE);
            ((UILabel)m_list.Items[m_list.Items.Count - 1]).LineSpacing = -5;
            if( skullsoftheshogun.droid.MainActivity.PhoneRes )
            {
                ((UILabel)m_list.Items[m_list.Items.Count - 1]).LineSpacing = -18;
            }
            else if (skullsoftheshogun.droid.MainActivity.HighRes)
            {
                ((UILabel)m_list.Items[m_list.Items.Count - 1]).LineSpacing = -30;
            }
            m_list.AddItem(Properties.AllResources.DLG_H2P12_KNOCKBACK);
            // Subscribed only here, so the shared instance never gets the handler twice.
            m_list.OnSelected += new EventHandler<EventArgs>(OnNewPageSelected);

            // The backdrop starts 10 pixels up and left of the list, at (90, 90), and measures 300
            // by 500.
            m_listBkgd.ScreenPosition = new Vector2(LIST_MIN_X - 10, LIST_MIN_Y - 10);
            m_listBkgd.ScreenSize = new Vector2(LIST_WIDTH, LIST_HEIGHT);
            m_backLabel.ClientPosition = new Vector2(-110, -100);
        }

        /// <summary>
        /// Runs on each selection event but acts only when the index really changes. It removes the
        /// old page from the world, adds the new one to the "UI" layer and plays the highlight
        /// sound. The range checks skip removal when m_curSel is -1, and skip adding for an
        /// out-of-range index.
        /// </summary>
        private void OnNewPageSelected(object sender, EventArgs e)
        {
            if (m_curSel == m_list.SelectedIndex)
            {
                return;
            }
            if (m_curSel >= 0 && m_curSel < m_pages.Length)
            {
                World.Instance.Remove(m_pages[m_curSel]);
            }
            m_curSel = m_list.SelectedIndex;
            if (m_curSel >= 0 && m_curSel < m_pages.Length)
            {
                World.Instance.Add(m_pages[m_curSel], "UI");
            }

            World.Instance.SoundManager.PlayInGameSound("2D_MenuHighlight", this);
        }
        private UIListBox m_list;
        private UIWidget m_listBkgd;
        private UILabel m_backLabel;

        /// <summary>
        /// Calls base.Start first, then gives the list focus and selects the first topic before the
        /// widgets join the world.
        /// </summary>
        public override void Start()
        {
            base.Start();
            m_list.HasFocus = true;
            m_list.SelectedIndex = 0;

            // Saves where the three HUD elements were so Stop can put them back, then hides them
            // while the dialog is open.
            m_oldPlayerScrollLoc = PlayerScroll.Instance.Location;
            m_oldBtnHintsLoc = ButtonHints.Instance.Location;
            m_oldOrdersLoc = OrdersHUD.Instance.Location;
            PlayerScroll.Instance.Location = PlayerScroll.LocationType.None;
            ButtonHints.Instance.Location = PlayerScroll.LocationType.None;
            OrdersHUD.Instance.Location = OrdersHUD.LocationType.None;

            World.Instance.Add(m_listBkgd, "UI");
            World.Instance.Add(m_list, "UI");
            World.Instance.Add(m_backLabel, "UI");

            // Clears the done flag, since the same instance is reopened after earlier closes.
            m_bDone = false;
            // Sizes the background to the current window.
            UpdateBackground();
            // Gamepad A, B and Back all close the dialog. So do the attack, order and cancel keys
            // from the campaign options, and Escape. Stop must remove exactly this set of
            // handlers.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);

            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack, OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order, OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, OnBackKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);
        }

        /// <summary>
        /// Scales the 1280 by 720 screen rectangle by the ratio of window size to base size and
        /// builds a box from its centre and half extents. For example, if the base is 1280 by 720
        /// and the window is 1920 by 1080, the scale is 1.5, the half extents are 960 by 540 and
        /// the centre is (960, 540), giving a box from (0, 0) to (1920, 1080).
        /// </summary>
        private void UpdateBackground()
        {
            float xScale = (float)World.Instance.Camera.WindowWidth / (float)UIWidget.BaseWindowWidth;
            float yScale = (float)World.Instance.Camera.WindowHeight / (float)UIWidget.BaseWindowHeight;
            float w = (float)(SCREEN_MAX_X - SCREEN_MIN_X) * xScale;
            float h = (float)(SCREEN_MAX_Y - SCREEN_MIN_Y) * yScale;
            w = w * 0.5f;
            h = h * 0.5f;
            Vector2 dvMid = new Vector2((SCREEN_MAX_X + SCREEN_MIN_X) * 0.5f * xScale, (SCREEN_MAX_Y + SCREEN_MIN_Y) * 0.5f * yScale);
            UpdateBackground(new BoundingBox2D(new Vector2(dvMid.X - w, dvMid.Y - h),
                                               new Vector2(dvMid.X + w, dvMid.Y + h)));
        }

        /// <summary>
        /// Refits the background to the new window size before the base handler runs.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            UpdateBackground();
            base.OnGraphicsDeviceReset();
        }

        /// <summary>
        /// Removes the page for the current selection and resets m_curSel to -1. This way the next
        /// Start's selection counts as a change and adds a page again. It then removes the other
        /// widgets and handlers and restores the HUD locations, with base.Stop last.
        /// </summary>
        public override void Stop()
        {
            m_list.HasFocus = false;
            World.Instance.Remove(m_pages[m_curSel]);
            m_curSel = -1;

            World.Instance.Remove(this.m_list);
            World.Instance.Remove(m_listBkgd);
            World.Instance.Remove(m_backLabel);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack, OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order, OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, OnBackKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);
            PlayerScroll.Instance.Location = m_oldPlayerScrollLoc;
            ButtonHints.Instance.Location = m_oldBtnHintsLoc;
            OrdersHUD.Instance.Location = m_oldOrdersLoc;
            base.Stop();
        }
        /// <summary>
        /// Only the controller that owns the dialog can close it, and only while the dialog is
        /// enabled. Every bound button closes it.
        /// </summary>
        public void OnBackButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!this.Enabled || (int)PlayerIndex != controllerIndex)
                return;

            m_bDone = true;
            World.Instance.SoundManager.PlayInGameSound("UI_Dialog_Exit", this);
        }
        /// <summary>
        /// Any bound key closes the dialog while it is enabled, whichever player pressed it.
        /// </summary>
        public void OnBackKeyDown(object o, Keys key)
        {
            if (!this.Enabled)
                return;

            m_bDone = true;
            World.Instance.SoundManager.PlayInGameSound("UI_Dialog_Exit", this);
        }

        private PlayerScroll.LocationType m_oldPlayerScrollLoc;
        private PlayerScroll.LocationType m_oldBtnHintsLoc;
        private OrdersHUD.LocationType m_oldOrdersLoc;
        private bool m_bDone;
        /// <summary>
        /// True from a back action until the next Start.
        /// </summary>
        public override bool IsDone()
        {
            return m_bDone;
        }

        /// <summary>
        /// A touch on the back button acts like Escape. Any other touch goes unhandled.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (m_backLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                OnBackKeyDown(this, Keys.Escape);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Dragging over the row that is already selected is consumed with no change. Dragging onto
        /// another row selects it and plays the highlight sound. Touches over no row return false.
        /// </summary>
        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            if (m_list.SelectedIndex >= 0 && m_list.SelectedIndex < m_list.Items.Count)
            {
                BoundingBox2D dbb2D = m_list.Items[m_list.SelectedIndex].ResolutionAdjustedScreenBoundingBox;
                if (dbb2D.Contains(screenCoordinates))
                {
                    return true;
                }
            }
            for (int i = 0; i < m_list.Items.Count; i++)
            {
                if (m_list.Items[i].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) && m_list.SelectedIndex != i)
                {
                    m_list.SelectedIndex = i;
                    World.Instance.SoundManager.PlayInGameSound("2D_MenuHighlight", this);
                    return true;
                }
            }            
            return false;
        }
        /// <summary>
        /// A left click closes the dialog only on the back button. A right click closes it
        /// anywhere. Other buttons go unhandled.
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

            return false;
        }
    }
}
