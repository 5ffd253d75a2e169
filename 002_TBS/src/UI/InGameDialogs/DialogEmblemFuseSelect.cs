/*
 * Runs a fuse screen for one emblem, reusing the rarity-select dialog's layout. Each rank row can
 * be spent to add that rank's bonus to a shared fuse percentage. Choosing a row opens a confirm
 * dialog; its confirm message, received through the Switchboard subscription made in Start,
 * removes one emblem of that rank and sets the state to WaitingToStartFilling. Update then
 * animates the main bar to the new value, awards one emblem per full bar, shows those awards in a
 * popup and returns to Menu. m_curState controls which input handlers act in each phase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Intervals;
using AngelXNA.Input;
using AngelXNA.Messaging;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TBS.Properties;
using TBS.UI.FrontEnd;
using TBS.UI.Util;

namespace TBS.UI.InGameDialogs {
    /// <summary>
    /// Rows are addressed by menu index i, which maps to rank type 3 - i in every rank lookup, so
    /// row 0 is rank type 3. The last menu item is handled apart from the rank rows.
    /// </summary>
    class DialogEmblemFuseSelect : DialogEmblemRaritySelect, IMessageListener {

        //NEW CONSTANTS
        private const int BACKGROUND_SIZE_X_NEW = 800;
        private const int BACKGROUND_SIZE_Y_NEW = 750;
        private const int BACKGROUND_POS_X_NEW = 240;
        private const int BACKGROUND_POS_Y_NEW = -5;
        
        private const int TITLE_POS_Y_NEW = 75;

        /// <summary>
        /// Tint for a row's combine text while that rank has at least one emblem; rows with none
        /// are greyed in RefreshEnabledStatus.
        /// </summary>
        private static readonly Color COMBINE_TEXT_COLOR = new Color(229, 32, 32, 255);
        private const int RANK_TEXT_POS_X_NEW = 460;

        private const int RANK_POS_X_NEW = 500;
        private const int RANK_POS_Y_NEW = 190;
        private const int RANK_SIZE_X_NEW = 80;
        private const int RANK_SIZE_Y_NEW = 80;
        private const int RANK_PAD_X = 100;
        private const int RANK_PAD_Y_NEW = 80;

        /// <summary>
        /// Size of the small per-row bar that previews how much that rank's fuse bonus would add.
        /// </summary>
        private const float RANK_FUSE_SIZE_X = 13.0f;
        private const float RANK_FUSE_SIZE_Y = 20.0f;
        private const float RANK_FUSE_OFFSET_Y = 0.0f;
        /// <summary>
        /// Right edge, in base-resolution pixels, of each row's hit box; MenuBoundingBoxContains
        /// scales it by the window height ratio.
        /// </summary>
        private const float RANK_FUSE_BOUNDING_MAX_X = 870f;

        private const int SELECTOR_SIZE_X_NEW = 458;
        private const int SELECTOR_SIZE_Y_NEW = 83;
        private const string SELECTOR_PATH_NEW = "UI\\Emblems\\highlight_block_wider";

        private const float FUSE_BAR_SIZE_X = 30f;
        private const float FUSE_BAR_SIZE_Y = 30f;
        private const float FUSE_BAR_POS_X = 540f;
        private const float FUSE_BAR_POS_Y = 510f;
        private const string FUSE_BAR_PATH = "Anims\\UI\\skulldrop.ase";
        private const string FUSE_BAR_ANIM_NAME = "powerbar_small";
        private const string FUSE_BAR2_ANIM_NAME = "powerbar_small2";

        private const string COMBINE_ICON_PATH_NAME = "UI\\Emblems\\arrow_number";
        private const int HELP_TEXT_POS_X_NEW = 420;
        private const float HELP_TEXT_POS_Y_NEW = 543f;

        /// <summary>
        /// A fuse bonus at or above this fraction uses the long fill sound and the 1 s fill;
        /// smaller bonuses use the short sound and 0.5 s.
        /// </summary>
        private const float LONG_FILL_MIN = 0.66f;
        private const string FUSE_EMBLEM_SOUND = "UI_RankingSetEmblem";
        private const string FUSE_BAR_SOUND_LONG = "UI_FusionBarLong";
        private const string FUSE_BAR_SOUND_SHORT = "UI_FusionBarShort";
        private const float FUSE_BAR_DURATION_LONG = 1f;
        private const float FUSE_BAR_DURATION_SHORT = 0.5f;
        /// <summary>
        /// Seconds per half of the orange pulse; UpdateFuseColor swaps the endpoints each time an
        /// interval ends, so a full cycle takes 0.5 s.
        /// </summary>
        private const float COLOR_CYCLE = 0.25f;
        private static readonly Color COLOR_START = Color.OrangeRed;
        private static readonly Color COLOR_END = Color.Orange;
        /// <summary>
        /// If the new fractional percent is within this margin of 1, it is rounded up to a whole
        /// extra fill, e.g. 0.98 becomes one more emblem and 0.
        /// </summary>
        private const float FUSE_PERCENT_ROUND = 0.03f;

        /// <summary>
        /// Hides the base class field of the same name, so this class's color methods use this
        /// interval and not the base one.
        /// </summary>
        new private ColorInterval m_colorInterval = new ColorInterval(COLOR_START,
            COLOR_END,
            COLOR_CYCLE,
            true);
        /// <summary>
        /// The endpoints start swapped so that the first swap in UpdateFuseColor starts the pulse
        /// going from COLOR_START to COLOR_END.
        /// </summary>
        private Color m_destinationColor = COLOR_START;
        private Color m_startColor = COLOR_END;
        private Color m_colorIntervalCurrent;

        protected const int TEXT_CHARACTER_LENGTH_NEW = 33;

        protected UISpriteWidget m_fuseBar;
        protected UISpriteWidget m_fuseBar2;

        protected List<UILabel> m_combineSprites = new List<UILabel>();
        protected List<UILabel> m_combineTexts = new List<UILabel>();
        protected List<UISpriteWidget> m_rankFuseBars = new List<UISpriteWidget>();
        /// <summary>
        /// Counts down in Update and is reset by OnAccept, so popup input is ignored until it drops
        /// to zero or below.
        /// </summary>
        private float m_onAcceptInputDelay = Screen.INITIAL_INPUT_DELAY;

        private float m_fillDuration = 0.0f;
        private bool m_fillingBar = false;
        private float m_totalSecs = 0f;
        private float m_fillStartTime = 0f;
        /// <summary>
        /// Number of full bars gained by the last fuse, set in StartFillingBar.
        /// </summary>
        private int m_ranksWaitingToAward = 0;
        /// <summary>
        /// Icon numbers for the emblems awarded by the last fuse; StartEmblemPopup hands them to
        /// the popup, and an empty list skips the popup.
        /// </summary>
        private List<int> m_emblemsEarned = new List<int>();
        /// <summary>
        /// Row remembered when the confirm dialog opens; -1 means no fuse is pending, and
        /// StartFillingBar resets it after use.
        /// </summary>
        private int m_fuseSelected = -1;
        private EmblemAwardPopup m_emblemAwardPopup;
        private FuseState m_curState;

        public const string CONFIRM_FUSE_STRING = "ConfirmFuse";
        
        /// <summary>
        /// Builds one combine icon, one combine text and one preview bar for each RankType value.
        /// Index i in these lists lines up with rank row i, stepping down by RANK_PAD_Y_NEW per
        /// row.
        /// </summary>
        public DialogEmblemFuseSelect(int emblemIndex)
            : base(emblemIndex) {
            for (int i = 0; i < Enum.GetValues(typeof(EmblemUtility.RankType)).Length; ++i) {
                UILabel newCombineSprite = new UILabel();
                newCombineSprite.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
                newCombineSprite.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                newCombineSprite.HorizontalAlignment = TextActor.Alignment.Center;
                newCombineSprite.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                newCombineSprite.ScreenPosition = new Vector2(RANK_POS_X_NEW + RANK_PAD_X,
                    RANK_POS_Y_NEW + RANK_PAD_Y_NEW * i);
                newCombineSprite.AddImage(COMBINE_ICON_PATH_NAME, new Vector2(RANK_SIZE_X_NEW, RANK_SIZE_Y_NEW));
                m_combineSprites.Add(newCombineSprite);

                UILabel newCombineText = new UILabel();
                newCombineText.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
                newCombineText.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
                newCombineText.ScreenPosition = new Vector2(RANK_POS_X_NEW + RANK_PAD_X,
                    RANK_POS_Y_NEW + RANK_PAD_Y_NEW * i);
                newCombineText.FontName = RANK_FONT;
                newCombineText.Color = COMBINE_TEXT_COLOR;
                newCombineText.DropShadowColor = Color.Black;
                newCombineText.HorizontalAlignment = TextActor.Alignment.Center;
                newCombineText.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                // Placeholder text; the label is created here with "-1" as its content.
                newCombineText.AddText("-1");
                m_combineTexts.Add(newCombineText);

                UISpriteWidget newFuseBar = new UISpriteWidget();
                newFuseBar.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
                newFuseBar.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
                newFuseBar.ScreenPosition = new Vector2(RANK_POS_X_NEW + RANK_PAD_X * 2,
                    RANK_POS_Y_NEW + RANK_PAD_Y_NEW * i + RANK_FUSE_OFFSET_Y);
                newFuseBar.LoadASEFile(FUSE_BAR_PATH, true);
                newFuseBar.ScreenSize = new Vector2(RANK_FUSE_SIZE_X, RANK_FUSE_SIZE_Y);
                m_rankFuseBars.Add(newFuseBar);
            }

            m_fuseBar = new UISpriteWidget();
            m_fuseBar.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
            m_fuseBar.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_fuseBar.ScreenPosition = new Vector2(FUSE_BAR_POS_X, FUSE_BAR_POS_Y);
            m_fuseBar.LoadASEFile(FUSE_BAR_PATH, true);
            m_fuseBar.ScreenSize = new Vector2(FUSE_BAR_SIZE_X, FUSE_BAR_SIZE_Y);

            m_fuseBar2 = new UISpriteWidget();
            m_fuseBar2.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
            m_fuseBar2.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_fuseBar2.ScreenPosition = new Vector2(FUSE_BAR_POS_X, FUSE_BAR_POS_Y);
            m_fuseBar2.LoadASEFile(FUSE_BAR_PATH, true);
            m_fuseBar2.ScreenSize = new Vector2(FUSE_BAR_SIZE_X, FUSE_BAR_SIZE_Y);

            m_emblemAwardPopup = new EmblemAwardPopupRare();
        }

        /// <summary>
        /// ModifyBaseElements needs the base widgets that base.Start sets up, so the order of these
        /// calls matters.
        /// </summary>
        public override void Start() {
            base.Start();
            ModifyBaseElements();
            SetupFuseBars();
            Switchboard.Instance.Subscribe(CONFIRM_FUSE_STRING, this);
        }

        /// <summary>
        /// Moves and resizes the inherited background, title, selector, rank rows and help text for
        /// the wider fuse layout.
        /// </summary>
        private void ModifyBaseElements() {
            m_background.ScreenSize = new Vector2(BACKGROUND_SIZE_X_NEW, BACKGROUND_SIZE_Y_NEW);
            m_background.ScreenPosition = new Vector2(BACKGROUND_POS_X_NEW, BACKGROUND_POS_Y_NEW);

            m_title.ScreenPosition = new Vector2(640f, TITLE_POS_Y_NEW);

            m_title.ReplaceFirstText(AllResources.DLG_FUSE_EMBLEMS);

            m_selector.Clear();
            m_selector.AddImage(SELECTOR_PATH_NEW, Color.Black, new Vector2(SELECTOR_SIZE_X_NEW, SELECTOR_SIZE_Y_NEW));

            for (int i = 0; i < m_rankTexts.Count; ++i) {
                m_rankTexts[i].ScreenPosition = new Vector2(RANK_TEXT_POS_X_NEW,
                    RANK_POS_Y_NEW + RANK_PAD_Y_NEW * i);
                m_rankIcons[i].SetScreenSize(new Vector2(RANK_SIZE_X_NEW, RANK_SIZE_Y_NEW));
                m_rankIcons[i].SetScreenPosition(new Vector2(RANK_POS_X_NEW, RANK_POS_Y_NEW + RANK_PAD_Y_NEW * i));
            }

            m_helpText.ScreenPosition = new Vector2(HELP_TEXT_POS_X_NEW, HELP_TEXT_POS_Y_NEW);

            // Places the last menu item at base-resolution y = 615 as an offset from the screen
            // center, scaled by the current window height ratio. For example, if the window is 1.5
            // times the base height, the offset is 1.5 × (615 − BaseWindowHeight/2).
            float screenHeight = World.Instance.Camera.WindowHeight;
            float ratio = (float)screenHeight / (float)BaseWindowHeight;
            m_menuItems[m_menuItems.Count - 1].ClientPosition = new Vector2(0f,
                ratio * (615 - BaseWindowHeight / 2));
        }

        /// <summary>
        /// Adds the extra widgets to the "UI" layer. It loops over m_rankTexts.Count, so the three
        /// per-row lists must be at least that long.
        /// </summary>
        protected override void SetupRenderQueue() {
            base.SetupRenderQueue();
            for (int i = 0; i < m_rankTexts.Count; ++i) {
                World.Instance.Add(m_combineSprites[i], "UI");
                World.Instance.Add(m_combineTexts[i], "UI");
                World.Instance.Add(m_rankFuseBars[i], "UI");
            }
            World.Instance.Add(m_fuseBar2, "UI");
            World.Instance.Add(m_fuseBar, "UI");

            m_emblemAwardPopup.SetupRenderQueue();
        }

        /// <summary>
        /// Sets the main bar to the saved fuse percent. It also sets the orange preview bar and
        /// each row's bar to that row's bonus, e.g. row 1 shows the bonus of rank type 2.
        /// </summary>
        private void SetupFuseBars() {
            m_fuseBar.PlayAnim(FUSE_BAR_ANIM_NAME, true);
            SetFuseBarPercent(m_fuseBar, TBSOptionsCampaign.Instance.m_fusePercent);
            
            m_fuseBar2.PlayAnim(FUSE_BAR_ANIM_NAME, true);
            m_fuseBar2.Enabled = false;
            m_fuseBar2.SpriteObject.GetCurrentAnim().SetPartsTintColor(Color.Orange);

            for (int i = 0; i < m_rankFuseBars.Count; ++i) {
                m_rankFuseBars[i].PlayAnim(FUSE_BAR_ANIM_NAME, true);
                SetFuseBarPercent(m_rankFuseBars[i],
                    EmblemUtility.GetFuseBonus((EmblemUtility.RankType)(3 - i)));
            }
        }

        /// <summary>
        /// Greys out the text, icon and preview bar of every row whose rank count for this emblem
        /// is zero. UpdateFuseColor later sets each preview bar's tint again every frame.
        /// </summary>
        protected override void RefreshEnabledStatus() {
            base.RefreshEnabledStatus();

            if (m_menuItems == null || m_rankIcons == null || m_menuItems.Count <= 0) {
                return;
            }

            for (int i = 0; i < m_rankIcons.Count; ++i) {
                bool hasEmblem = TBSOptionsCampaign.Instance.Emblems.EmblemCounts[m_emblemIndex].RankCount[3 - i] > 0;
                m_combineTexts[i].Color = hasEmblem ? COMBINE_TEXT_COLOR : Color.DarkGray;
                m_combineSprites[i].SetImagesPartsColor(hasEmblem ? Color.White : Color.DarkGray);
                m_rankFuseBars[i].SpriteObject.GetCurrentAnim().SetPartsTintColor(hasEmblem ? Color.Orange : Color.DarkGray);
            }
        }

        /// <summary>
        /// Shows a fraction as a frame by setting the animation clock to percent × duration, e.g.
        /// 0.25 of a 2 s animation is 0.5 s. It then disables the widget; StartFillingBar enables
        /// m_fuseBar again while a fill plays.
        /// </summary>
        private void SetFuseBarPercent(UISpriteWidget fuseBar, float percent) {
            SpriteAnim anim = fuseBar.SpriteObject.GetCurrentAnim();
            float duration = anim.GetDuration();
            anim.SetTime(percent * duration);
            fuseBar.Enabled = false;
        }

        /// <summary>
        /// Converts a fraction into a time on the main bar's current animation, using the same
        /// formula as SetFuseBarPercent.
        /// </summary>
        private float GetFuseBarTime(float percent) {
            SpriteAnim anim = m_fuseBar.SpriteObject.GetCurrentAnim();
            float duration = anim.GetDuration();
            return percent * duration;
        }

        /// <summary>
        /// A row counts as usable whenever at least one emblem of that rank is owned.
        /// </summary>
        protected override bool HasEmblemsPastEquipped(EmblemUtility.EmblemItem emblem, int rank) {
            return emblem.RankCount[rank] > 0;
        }

        /// <summary>
        /// m_totalSecs is the game clock that StartFillingBar and UpdateFillingBar use to time the
        /// fill. The fill states return right after their one step.
        /// </summary>
        public override void Update(GameTime aTime) {
            base.Update(aTime);
            float dt = (float)aTime.ElapsedGameTime.TotalSeconds;
            m_onAcceptInputDelay -= dt;
            m_totalSecs = (float)aTime.TotalGameTime.TotalSeconds;

            UpdateFuseColor(dt);

            if (m_curState == FuseState.EmblemPopup) {
                DialogGameStats.States s = m_emblemAwardPopup.UpdatePopup(dt);
                // The popup reports FinalWait when it is finished, which hands control back to the
                // rank menu.
                if (s == DialogGameStats.States.FinalWait) {
                    m_curState = FuseState.Menu;
                }
            }
            else if (m_curState == FuseState.WaitingToStartFilling) {
                StartFillingBar(m_totalSecs);
                return;
            }
            else if (m_curState == FuseState.FillingBar) {
                UpdateFillingBar();
                return;
            }
        }

        /// <summary>
        /// Pulses the preview bar between orange-red and orange. Each row bar is white when its
        /// menu item is enabled, dark grey when not, and follows the pulse when it is the
        /// highlighted row. This indexes m_menuItems by rank row, so the menu must have at least as
        /// many items as there are rank bars.
        /// </summary>
        private void UpdateFuseColor(float dt) {
            if (!m_colorInterval.ShouldStep) {
                Color tempColor = m_destinationColor;
                m_destinationColor = m_startColor;
                m_startColor = tempColor;
                m_colorInterval.Start(m_startColor, m_destinationColor, COLOR_CYCLE, true);
            }
            m_colorIntervalCurrent = m_colorInterval.Step(dt);
            m_fuseBar2.SpriteObject.GetCurrentAnim().SetPartsTintColor(m_colorIntervalCurrent);

            for (int i = 0; i < m_rankFuseBars.Count; ++i) {
                Color rankItemColor = m_menuItems[i].Enabled ? Color.White : Color.DarkGray;
                rankItemColor = m_curMenuIndex == i ? m_colorIntervalCurrent : rankItemColor;
                m_rankFuseBars[i].SpriteObject.GetCurrentAnim().SetPartsTintColor(rankItemColor);
            }
        }

        /// <summary>
        /// Only changes the highlight in Menu state, so it stays fixed during a fill or popup. For
        /// a rank row, it moves the selector to that row and shows the bonus as a whole percent in
        /// color-tagged help text, e.g. a bonus of 0.25 shows as 25.
        /// </summary>
        protected override void Highlight(int index, bool bPlaySound) {
            if (m_curState == FuseState.Menu) {
                base.Highlight(index, bPlaySound);
                if (m_curMenuIndex >= 0 && m_curMenuIndex < m_rankIcons.Count) {
                    m_selector.ScreenPosition = new Vector2(640f, m_combineSprites[m_curMenuIndex].ScreenPosition.Y);
                    m_selector.Visible = true;
                    string helpStr = AllResources.DLG_FUSE_SELECT_HELP2;
                    helpStr += " " + "<orange_red>+</orange_red>" + "<orange>";
                    var nfi = new CultureInfo("en-US", false).NumberFormat;
                    nfi.PercentDecimalDigits = 0;
                    helpStr += (100.0f * EmblemUtility.GetFuseBonus((EmblemUtility.RankType)
                        (3 - m_curMenuIndex))).ToString("F0");
                    helpStr += "</orange><orange_red>%!</orange_red>";
                    m_helpText.Clear();
                    m_helpText.AddText(helpStr);

                    // The orange preview bar shows where the main bar would end if this row were
                    // fused: the current percent plus the row's bonus.
                    SetFuseBarPercent(m_fuseBar2,
                        TBSOptionsCampaign.Instance.m_fusePercent + EmblemUtility.GetFuseBonus((EmblemUtility.RankType)
                        (3 - m_curMenuIndex)));
                    return;
                }
                else {
                    m_selector.Visible = false;
                    m_helpText.Clear();
                }
            }
        }

        /// <summary>
        /// The last menu item sets m_bDone and returns at once. Any other row opens the confirm
        /// dialog only in Menu state, and the row is remembered for StartFillingBar.
        /// </summary>
        protected override void OnSelected(int menuIndex) {
            if (menuIndex == m_menuItems.Count - 1) {
                m_bDone = true;
                return;
            }
            m_bDone = false;
            if (m_curState == FuseState.Menu) {
                World.Instance.GameManager.AddDialog(DialogFuseConfirm.Create());
                m_fuseSelected = m_curMenuIndex;
            }
        }

        /// <summary>
        /// Runs when the confirm dialog posts CONFIRM_FUSE_STRING. The index check excludes the
        /// last menu item. It spends one emblem of the highlighted rank, refreshes this dialog and
        /// the DialogEmblemFuse counts, then queues the fill for the next Update.
        /// </summary>
        public void ReceiveMessage(Message message) {
            if (message.Name == CONFIRM_FUSE_STRING && m_curMenuIndex >= 0 && m_curMenuIndex < m_menuItems.Count - 1) {
                --TBSOptionsCampaign.Instance.Emblems.EmblemCounts[m_emblemIndex].RankCount[3 -
                    m_curMenuIndex];
                m_bDone = false;
                RefreshElements();
                Highlight(m_curMenuIndex, false);
                (World.Instance.GameManager.GetDialog(typeof(DialogEmblemFuse)) as DialogEmblemFuse).RefreshRankCounts(m_emblemIndex);
                m_curState = FuseState.WaitingToStartFilling;
            }
        }

        /// <summary>
        /// Rank rows get a hit box wider than their visible parts. It runs from the rank text's
        /// top-left to the scaled RANK_FUSE_BOUNDING_MAX_X at the combine icon's bottom, and is
        /// merged with the combine icon and emblem icon boxes. The last menu item uses the base
        /// test.
        /// </summary>
        protected override bool MenuBoundingBoxContains(int menuIndex, Vector2 screenCoordinates, float radius) {
            if (menuIndex == m_menuItems.Count - 1) {
                return base.MenuBoundingBoxContains(menuIndex, screenCoordinates, radius);
            }
            Vector2 myComboMax = new Vector2(RANK_FUSE_BOUNDING_MAX_X * 
                World.Instance.Camera.WindowHeight / BaseWindowHeight, 
                m_combineSprites[menuIndex].ResolutionAdjustedScreenBoundingBox.Max.Y);
            BoundingBox2D myBB = new BoundingBox2D(m_rankTexts[menuIndex].ResolutionAdjustedScreenBoundingBox.Min, myComboMax);
            myBB = BoundingBox2D.CreateMerged(myBB, m_combineSprites[menuIndex].ResolutionAdjustedScreenBoundingBox);
            myBB = BoundingBox2D.CreateMerged(myBB, m_rankIcons[menuIndex].m_emblemIcon.ResolutionAdjustedScreenBoundingBox);
            return myBB.Contains(screenCoordinates, radius);
        }

        /// <summary>
        /// In all four key and button handlers, while the popup is showing, select and cancel both
        /// advance it. During the fill states the input is dropped; otherwise the base dialog
        /// handles it.
        /// </summary>
        public override void OnSelectButtonDown(object o, InputManager.GamePadButton button, int controllerIndex) {
            if (this.Enabled && m_curState == FuseState.EmblemPopup) {
                OnAccept();
                return;
            }
            if (m_curState != FuseState.WaitingToStartFilling && m_curState != FuseState.FillingBar) {
                base.OnSelectButtonDown(o, button, controllerIndex);
            }
        }

        public override void OnCancelButtonDown(object o, InputManager.GamePadButton button, int controllerIndex) {
            if (this.Enabled && m_curState == FuseState.EmblemPopup) {
                OnAccept();
                return;
            }
            if (m_curState != FuseState.WaitingToStartFilling && m_curState != FuseState.FillingBar) {
                base.OnCancelButtonDown(o, button, controllerIndex);
            }
        }

        public override void OnSelectKeyDown(object o, Keys key) {
            if (this.Enabled && m_curState == FuseState.EmblemPopup) {
                OnAccept();
                return;
            }
            if (m_curState != FuseState.WaitingToStartFilling && m_curState != FuseState.FillingBar) {
                base.OnSelectKeyDown(o, key);
            }
        }

        public override void OnCancelKeyDown(object o, Keys key) {
            if (this.Enabled && m_curState == FuseState.EmblemPopup) {
                OnAccept();
                return;
            }
            if (m_curState != FuseState.WaitingToStartFilling && m_curState != FuseState.FillingBar) {
                base.OnCancelKeyDown(o, key);
            }
        }

        /// <summary>
        /// While the popup is showing, a left or right click advances it. During a fill only the
        /// right click is swallowed; a left click still goes to the base handler.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button) {
            if (this.Enabled && m_curState == FuseState.EmblemPopup) {
                if (button == InputManager.MouseButton.Left ||
                    button == InputManager.MouseButton.Right) {
                        OnAccept();
                        return true;
                }
            }
            if (button == InputManager.MouseButton.Right) {
                if (m_curState == FuseState.WaitingToStartFilling || m_curState == FuseState.FillingBar) {
                    return true;
                }
            }
            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Any touch advances the popup. While the bar is filling, touches are consumed so they
        /// cannot reach the menu.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates) {
            if (this.Enabled && m_curState == FuseState.EmblemPopup) {
                OnAccept();
                return true;
            }
            if (m_curState == FuseState.WaitingToStartFilling || m_curState == FuseState.FillingBar) {
                return true;
            }
            return base.TouchDownEvent(id, screenCoordinates);
        }

        /// <summary>
        /// Acts only in EmblemPopup state. It ignores input while m_bDone is set or the input delay
        /// has not run out; otherwise it restarts the delay so one press cannot skip several popup
        /// steps.
        /// </summary>
        protected void OnAccept() {
            if (m_curState == FuseState.EmblemPopup) {
                if (m_bDone || m_onAcceptInputDelay > 0) {
                    return;
                }
                else {
                    m_onAcceptInputDelay = Screen.INPUT_DELAY;
                    m_emblemAwardPopup.OnAccept();
                    return;
                }
            }
        }

        /// <summary>
        /// Picks the fill's real-time length from the bonus being fused and plays the matching
        /// sound as a side effect. For example, a bonus of 0.7 is at least 0.66, so it gives 1 s
        /// and the long sound.
        /// </summary>
        private float CalculateFillDuration(float fuseBonus) {
            if (fuseBonus >= LONG_FILL_MIN) {
                World.Instance.SoundManager.PlayInGameSound(FUSE_BAR_SOUND_LONG, null);
                return FUSE_BAR_DURATION_LONG;
            }
            else {
                World.Instance.SoundManager.PlayInGameSound(FUSE_BAR_SOUND_SHORT, null);
                return FUSE_BAR_DURATION_SHORT;
            }
        }

        /// <summary>
        /// Applies a pending fuse: it adds the bonus, splits the total into whole fills and a
        /// remainder, awards one emblem per whole fill, saves the remainder and starts the bar
        /// animation.
        /// </summary>
        private void StartFillingBar(float startTime) {
            if (m_fuseSelected >= 0 && m_fuseSelected < m_menuItems.Count) {
                m_fillStartTime = startTime;
                float fillToPercent = TBSOptionsCampaign.Instance.m_fusePercent +
                    EmblemUtility.GetFuseBonus((EmblemUtility.RankType)(3 - m_fuseSelected));

                // Example: a saved percent of 0.8 plus a bonus of 0.5 gives 1.3, so one full fill
                // plus a remainder of about 0.3.
                int numBarFills = (int)fillToPercent;
                float animDuration = m_fuseBar.SpriteObject.GetCurrentAnim().GetDuration();
                float oldBarTime = GetFuseBarTime(TBSOptionsCampaign.Instance.m_fusePercent);
                float newBarPercent = fillToPercent % 1f;
                if ((1 - newBarPercent) < FUSE_PERCENT_ROUND) {
                    ++numBarFills;
                    newBarPercent = 0f;
                }
                float newBarTime = GetFuseBarTime(newBarPercent);
                TBSOptionsCampaign.Instance.m_fusePercent = newBarPercent;

                // The awards are generated and added to the saved emblem data here, before the
                // animation runs, so they are already granted when the popup shows them.
                m_emblemsEarned.Clear();
                for (int i = 0; i < numBarFills; ++i) {
                    m_emblemsEarned.Add(EmblemUtility.GenerateRareIconNumber());
                }
                if (numBarFills > 0) {
                    TBSOptionsCampaign.Instance.Emblems =
                        EmblemUtility.EmblemData.AddRankOneEmblems(TBSOptionsCampaign.Instance.Emblems,
                            m_emblemsEarned);
                }

                (World.Instance.GameManager.GetDialog(typeof(DialogEmblemFuse)) as DialogEmblemFuse).
                    RefreshFuseBar();

                // Computes how much animation time the fill covers. With a duration D, going from
                // 0.8 to 1.3 covers (D − 0.8D) to reach the end plus 0.3D into the next bar, which
                // is 0.5D. Each extra whole fill adds another D, and with no wrap it is just
                // newBarTime − oldBarTime.
                float totalDuration = 0f;
                if (numBarFills > 1) {
                    totalDuration += (numBarFills - 1) * animDuration;
                }
                if (numBarFills > 0) {
                    totalDuration += ((newBarTime % animDuration) + (animDuration - oldBarTime));
                }
                else {
                    totalDuration += (newBarTime - oldBarTime);
                }

                World.Instance.SoundManager.PlayInGameSound(FUSE_EMBLEM_SOUND, null);
                m_fuseBar.Enabled = true;
                m_fillDuration = CalculateFillDuration(EmblemUtility.GetFuseBonus((EmblemUtility.RankType)(3 - m_fuseSelected)));
                // The ratio of animation time to real fill time. For example, 1 s of animation
                // shown over a 0.5 s fill gives 2.
                float timeScale = totalDuration / m_fillDuration;
                m_fuseBar.SpriteObject.AnimTimeScale = timeScale;
                m_fillingBar = true;
                // The preview bar is hidden during the fill; FinishFillingBar makes it visible
                // again.
                m_fuseBar2.Visible = false;
                m_ranksWaitingToAward = numBarFills;
                m_curState = FuseState.FillingBar;
                m_fuseSelected = -1;
            }
        }

        /// <summary>
        /// The fill ends on the first frame where the elapsed game time goes past m_fillDuration,
        /// measured from m_fillStartTime.
        /// </summary>
        private void UpdateFillingBar() {
            if (m_fillingBar) {
                float fillDuration = (m_totalSecs - m_fillStartTime) / m_fillDuration;
                if (fillDuration > 1f) {
                    FinishFillingBar();
                }
            }
        }

        /// <summary>
        /// Snaps the main bar to the saved remainder, because the animation may have passed that
        /// point. It then restores the highlight and preview bar and moves on to the popup or the
        /// menu.
        /// </summary>
        private void FinishFillingBar() {
            SetFuseBarPercent(m_fuseBar, TBSOptionsCampaign.Instance.m_fusePercent);
            m_fuseBar.Enabled = false;
            m_fillingBar = false;
            Highlight(m_curMenuIndex, false);
            m_fuseBar2.Visible = true;
            StartEmblemPopup(false);
        }

        /// <summary>
        /// Shows the popup only when at least one emblem was earned; otherwise the dialog returns
        /// straight to Menu. The parameter is not read.
        /// </summary>
        private void StartEmblemPopup(bool resetEmblemAwardedCounter = false) {
            if (m_emblemsEarned.Count > 0) {
                m_curState = FuseState.EmblemPopup;
                m_emblemAwardPopup.Start(m_emblemsEarned);
                m_emblemAwardPopup.StartPopup(true);
            }
            else {
                m_curState = FuseState.Menu;
            }
        }

        /// <summary>
        /// Undoes SetupRenderQueue and Start: it removes the extra widgets and clears the popup
        /// from the render queue. It refreshes the DialogEmblemFuse icon for this emblem and
        /// unsubscribes, so later confirm messages no longer reach this dialog.
        /// </summary>
        public override void Stop() {
            base.Stop();
            for (int i = 0; i < m_rankTexts.Count; ++i) {
                World.Instance.Remove(m_combineSprites[i]);
                World.Instance.Remove(m_combineTexts[i]);
                World.Instance.Remove(m_rankFuseBars[i]);
            }
            World.Instance.Remove(m_fuseBar);
            World.Instance.Remove(m_fuseBar2);
            
            m_emblemAwardPopup.ClearFromRenderQueue();
            (World.Instance.GameManager.GetDialog(typeof(DialogEmblemFuse)) as DialogEmblemFuse).
                RefreshEmblemIcon(m_emblemIndex);
            Switchboard.Instance.Unsubscribe(CONFIRM_FUSE_STRING, this);
        }

        /// <summary>
        /// Menu accepts normal navigation. WaitingToStartFilling lasts one Update. FillingBar
        /// blocks input until the animation time has passed, and EmblemPopup sends input to the
        /// award popup.
        /// </summary>
        public enum FuseState {
            Menu,
            EmblemPopup,
            WaitingToStartFilling,
            FillingBar,
        }
    }
}
