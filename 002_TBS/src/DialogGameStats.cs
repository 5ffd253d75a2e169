/*
 * Shows the end-of-match results as one reused dialog. It first shows a per-player table of match
 * statistics. When experience is earned, it then runs an animated sequence: experience lines
 * appear one by one, an experience bar fills across any levels gained, emblem stamps drop, one
 * level-up popup shows per level, and control passes to the emblem award popup. Create loads
 * shared state from the players' stat managers, Start resets the widgets and registers input,
 * Update advances a state machine each frame and draws the stats table, and OnAccept moves between
 * states on input. Stop undoes Start and empties the per-game lists, which the next Start
 * rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Console;
using AngelXNA.UI;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using TBS.Properties;
using TBS.ScriptCommands;
using TBS.UI.FrontEnd;
using TBS.UI.Util;

namespace TBS
{
    /// <summary>
    /// A single instance lives in s_instance and is reused for every showing. The constructor
    /// builds the widgets once, Create loads the game's data into them, Start resets and shows
    /// them, and Stop clears the per-game lists.
    /// </summary>
    public class DialogGameStats : AngelXNA.UI.Dialog
    {
        /// <summary>
        /// Continue prompt docked to the bottom centre; its text is rebuilt in each Start from
        /// TBSGameManager.GetContinueInputString.
        /// </summary>
        private AngelXNA.UI.UILabel m_ok;
        private AngelXNA.UI.UILabel m_numRounds;
        private AngelXNA.UI.UILabel m_title;
        /// <summary>
        /// Rematch button bound to the Y gamepad button; Create and GoToMPStats decide when it is
        /// offered, and the Visible setter keeps it hidden while it is disabled.
        /// </summary>
        private TBS.TBSFEMenuButton m_asyncRematchLabel;
        /// <summary>
        /// Set once the dialog should close: Update returns at once, OnAccept ignores input, and
        /// IsDone reports it.
        /// </summary>
        private bool m_bDone;
        /// <summary>
        /// Set when accept is pressed during tallying or filling; later states then advance on
        /// their own instead of waiting for another press.
        /// </summary>
        private bool m_bButtonHitDuringXP;
        /// <summary>
        /// Kept until the end of Stop so the single-player game-over dialog can be created with it.
        /// </summary>
        private UnitOwner m_winningPlayer;
        private UnitOwner m_thisPlayer;
        private static DialogGameStats s_instance;
        /// <summary>
        /// Row labels for the stats table, with an empty first entry so each row lines up with the
        /// value lists, whose first entry is a team colour header.
        /// </summary>
        private List<string> m_statNames;
        /// <summary>
        /// One list of stat strings per player slot, 0 to 7; slots rejected by IsValidArmy are not
        /// refilled and are skipped when drawing.
        /// </summary>
        private List<string>[] m_statValues = new List<string>[8];
        /// <summary>
        /// Parallel lists of names, counts and per-unit values for each experience stat; an index i
        /// refers to the same stat in all three.
        /// </summary>
        protected TBS.UI.Util.ExperienceUtility.ExperienceStats m_experienceStats;
        private AngelXNA.UI.UIWidget m_totalBar;
        /// <summary>
        /// The total row: Item1 is its label, Item2 the running sum text.
        /// </summary>
        private Tuple<AngelXNA.UI.UILabel, AngelXNA.UI.UILabel> m_totalElements;
        /// <summary>
        /// Three parallel lists for shown experience rows: Item1 names, Item2 counts, Item3 gains.
        /// An index here is a display row, not a stat index, because stats that IsStatLineShown
        /// rejects get no labels.
        /// </summary>
        private Tuple<List<AngelXNA.UI.UILabel>, List<AngelXNA.UI.UILabel>, List<AngelXNA.UI.UILabel>> m_expStatElements = new Tuple<List<AngelXNA.UI.UILabel>, List<AngelXNA.UI.UILabel>, List<AngelXNA.UI.UILabel>>(new List<AngelXNA.UI.UILabel>(), new List<AngelXNA.UI.UILabel>(), new List<AngelXNA.UI.UILabel>());
        /// <summary>
        /// Keeps the total row from being coloured, and a stamp being fired for it, more than once
        /// per showing.
        /// </summary>
        protected bool m_coloredTotalText;
        protected AngelXNA.UI.UILabel m_stampBoxText;
        /// <summary>
        /// Emblems earned this game; its count sets how many stamps SetupStamps builds and, in
        /// FinishFillingBar, whether the popup stage is entered.
        /// </summary>
        private List<int> m_emblemsEarned = new List<int>();
        /// <summary>
        /// Parallel lists: the stamp sprite at Item1[i] is animated by the state machine at
        /// Item2[i].
        /// </summary>
        private Tuple<List<AngelXNA.UI.UISpriteWidget>, List<AngelXNA.Actors.AnimStateMachine>> m_stamps;

        private AngelXNA.UI.UILabel m_popupTitle;

        private AngelXNA.UI.UISpriteWidget m_levelupSprite;
        private AngelXNA.Actors.AnimStateMachine m_levelupSM;
        private AngelXNA.UI.UILabel m_levelupPrepend;
        private AngelXNA.UI.UILabel m_levelupName;
        private AngelXNA.UI.UILabel m_levelupNewRank;

        private int m_numPlayers = 0;
        private string m_statFontName;
        private string m_titleFontName;

        /// <summary>
        /// Proxies that place the shared map timer actor and its label in this dialog's UI layer;
        /// created the first time they are needed and reused afterwards.
        /// </summary>
        private AngelXNA.Actors.ActorProxy m_mapTimerProxy;
        private AngelXNA.Actors.ActorProxy m_mapTimerLabelProxy;

        protected AngelXNA.UI.UISpriteWidget m_expBar;
        protected AngelXNA.Actors.AnimStateMachine m_expBarSM;
        protected AngelXNA.UI.UIWidget m_experienceMask;
        protected AngelXNA.UI.UILabel m_nextExpText;
        protected AngelXNA.UI.UILabel m_curExpText;
        protected AngelXNA.UI.UIWidget m_pileOSkulls;
        protected AngelXNA.UI.UISpriteWidget m_skullFalling;
        protected AngelXNA.Actors.AnimStateMachine m_skullFallingSM;

        /// <summary>
        /// Total game time at the last Update; the bar fill measures its progress against it.
        /// </summary>
        private float m_totalSecs;
        /// <summary>
        /// Seconds left before OnAccept takes input again; Update counts it down and each accepted
        /// press restarts it at Screen.INPUT_DELAY.
        /// </summary>
        private float m_inputDelay;
        /// <summary>
        /// Countdown to the next tally row, reset to TALLY_INTERVAL on every step.
        /// </summary>
        private float m_tallyTimer;
        /// <summary>
        /// Countdown to the next stamp in the Stamping state, set to a random 0.25 to 0.5 seconds.
        /// </summary>
        private float m_stampTimer;
        /// <summary>
        /// m_totalSecs when the fill began; m_fillDuration below is the fill's length in seconds.
        /// </summary>
        private float m_fillStartTime;
        /// <summary>
        /// Bar animation time seen on the previous fill update; a time lower than this means the
        /// animation wrapped and a level was crossed.
        /// </summary>
        private float m_expBarLastFrameTime;
        private float m_fillDuration;

        /// <summary>
        /// Experience before this game; UpdateFillingBar moves it forward to the start of each
        /// level it crosses.
        /// </summary>
        private uint m_oldExperience;
        private uint m_oldLevel;
        /// <summary>
        /// Experience total after this game, read from TBSOptionsCampaign in SetupExperienceValues.
        /// </summary>
        private uint m_newExperience;
        /// <summary>
        /// Thresholds of the level currently shown on the bar; a next threshold of 0 is treated as
        /// having no further level.
        /// </summary>
        private uint m_previousLevelExperience;
        private uint m_nextLevelExperience;

        /// <summary>
        /// Next display row StepTallyForward will reveal.
        /// </summary>
        private int m_curExpStatTallyItem;
        /// <summary>
        /// Next stamp StepStampForward will start.
        /// </summary>
        private int m_curStampItem;
        private States m_curState;

        protected AngelXNA.UI.UIWidget m_popupBackground;
        public TBS.UI.FrontEnd.EmblemAwardPopup m_emblemAwardPopup;

        /// <summary>
        /// Levels crossed between the old and new experience, set in SetupExperienceValues and
        /// zeroed in ResetVariables.
        /// </summary>
        protected uint m_levelsGained;
        /// <summary>
        /// Level-up popups shown so far; compared with m_levelsGained to decide whether another
        /// popup follows.
        /// </summary>
        protected uint m_levelupPopupCount;
        /// <summary>
        /// Whether this showing runs the experience sequence at all.
        /// </summary>
        protected bool m_earnExperience;
        /// <summary>
        /// Set when the single-player game-over dialog should follow: Start goes straight to
        /// FinishStats and Stop opens that dialog.
        /// </summary>
        protected bool m_goToSPGameOverAfter;

        /// <summary>
        /// Screen rectangle in base-resolution pixels; UpdateBackground builds the same box, 90 to
        /// 1190 by 70 to 640, from a centre and a size.
        /// </summary>
        private const int SCREEN_MIN_X = 90;
        private const int SCREEN_MAX_X = 1190;
        private const int SCREEN_MIN_Y = 70;
        private const int SCREEN_MAX_Y = 640;

        private const int SCREEN_STATS_Y = 200;
        private const int SCREEN_STATS_NAMES_X = 200;
        private const int SCREEN_STATS_VALUES_X = 540;
        private const int SCREEN_STATS_WIDTH_X = 600;

        private const int SCREEN_NUMROUNDS_Y = 560;
        /// <summary>
        /// Evaluates to -100, an offset up from the bottom-centre dock.
        /// </summary>
        private const int SCREEN_CONTINUE_Y = 540-640;

        private const int EXP_FILL_X = 910;
        /// <summary>
        /// The bar spans from y 200 at the top to y 450 at the bottom in base coordinates.
        /// </summary>
        private const int EXP_FILL_MAX_Y = SCREEN_STATS_Y;
        private const int EXP_FILL_MIN_Y = 450;

        private const int STAT_EXP_STRING_X = 200;
        private const int STAT_EXP_COUNT_X = 450;
        private const int STAT_EXP_GAIN_X = 550;
        private const int STAT_EXP_START_Y = 200;
        private const int STAT_EXP_Y_PAD = 35;

        private const int STAT_SUM_BAR_X = 525;
        private const int STAT_TOTAL_SUM_BAR_SIZE_X = 128;
        private const int STAT_TOTAL_SUM_BAR_SIZE_Y = 4;

        private const float FILL_DURATION = 2.5f;
        private const string EXP_BAR_ANIM_PATH = "Anims\\UI\\skulldrop.ase";
        private const string EXP_BAR_ANIM_NAME = "powerbar";
        private const int EXP_BAR_POS_X = 985;
        private const int EXP_BAR_POS_Y = 425;

        private const int SKULL_PILE_SIZE_X = 256;
        private const int SKULL_PILE_SIZE_Y = 126;
        /// <summary>
        /// Evaluates to 1060, 75 pixels right of the bar.
        /// </summary>
        private const int EXP_TEXT_X = EXP_BAR_POS_X + 75;
        private const int EXP_TEXT_NEXT_Y = 180;
        private const int EXP_TEXT_CUR_Y = 432;

        private const string SKULL_ANIM_PATH = "Anims\\UI\\skulldrop.ase";
        private const string SKULL_FALL_ANIM_LONG_NAME = "skulldrop_long";
        private const string SKULL_FALL_ANIM_MEDIUM_NAME = "skulldrop_medium";
        private const string SKULL_FALL_ANIM_SHORT_NAME = "skulldrop_short";
        private const int SKULL_FALL_POS_X = EXP_BAR_POS_X;
        private const int SKULL_FALL_POS_Y = EXP_FILL_MAX_Y;
        private const int SKULL_FALL_SIZE_X = 16;
        private const int SKULL_FALL_SIZE_Y = 16;

        /// <summary>
        /// Experience gained of 75 or more gets the long fill, 30 to 74 the medium one, and
        /// anything less the short one; see CalculateExpFillSpeed.
        /// </summary>
        private const int LONG_EXP_FILL_MIN = 75;
        private const int MEDIUM_EXP_FILL_MIN = 30;

        private const string EXP_BAR_FILL_SOUND_LONG = "UI_ExpBarFillLong";
        private const string EXP_BAR_FILL_SOUND_MEDIUM = "UI_ExpBarFillMedium";
        private const string EXP_BAR_FILL_SOUND_SHORT = "UI_ExpBarFillShort";

        /// <summary>
        /// Seconds each fill lasts; StartFillingBar time-scales the bar animation so its whole
        /// distance fits in this time.
        /// </summary>
        private const float FILL_DURATION_LONG = 4.1f;
        private const float FILL_DURATION_MEDIUM = 3.0f;
        private const float FILL_DURATION_SHORT = 1.5f;

        private const int TITLE_POS_X = 640;
        private const int TITLE_POS_Y = 125;

        private const int STAMP_BOX_POS_X = 750;
        private const int STAMP_BOX_POS_Y = 300;
        private const int STAMP_BOX_SIZE_X = 110;
        private const int STAMP_BOX_SIZE_Y = 110;
        private const int STAMP_BOX_TEXT_POS_Y = STAMP_BOX_POS_Y - 40;

        private const float STAMP_MIN_ROTATION = 0.0f;
        private const float STAMP_MAX_ROTATION = 45.0f;
        /// <summary>
        /// Stamps land at random inside x 755 to 855 and y 335 to 430, measured from the stamp box.
        /// </summary>
        private const int STAMP_MIN_POS_X = STAMP_BOX_POS_X + 5;
        private const int STAMP_MAX_POS_X = STAMP_BOX_POS_X + STAMP_BOX_SIZE_X - 5;
        private const int STAMP_MIN_POS_Y = STAMP_BOX_POS_Y + 35;
        private const int STAMP_MAX_POS_Y = STAMP_BOX_POS_Y + STAMP_BOX_SIZE_Y + 20;
        private const int STAMP_ICON_SIZE_X = 8;
        private const int STAMP_ICON_SIZE_Y = 8;

        private const string STAMP_ANIM_PATH = "Anims\\UI\\skulldrop.ase";
        private const string STAMP_ANIM_NAME = "stamp";

        /// <summary>
        /// StepStampForward waits a random time in this range between stamps.
        /// </summary>
        private const float STAMP_INTERVAL_MIN = 0.25f;
        private const float STAMP_INTERVAL_MAX = 0.5f;

        private const string POPUP_BACKGROUND_PATH = "UI\\pause_menu";
        private const int POPUP_BACKGROUND_SIZE_X = 600;
        private const int POPUP_BACKGROUND_SIZE_Y = 500;
        private const int POPUP_BACKGROUND_POS_X = 325;
        private const int POPUP_BACKGROUND_POS_Y = 75;

        private const string POPUP_TITLE_FONT = "IGMenuTitle";
        private const int POPUP_TITLE_X = 625;
        private const int POPUP_TITLE_Y = 135;

        private const string LEVELUP_ANIM_PATH = "Anims\\Units\\General.ase";
        private const string LEVELUP_ANIM_NAME = "Cheer_twosword";
        private const int LEVELUP_ANIM_POS_X = 700;
        private const int LEVELUP_ANIM_POS_Y = 480;

        /// <summary>
        /// Popup text lines sit 65 pixels in from the popup's left edge, at y 215, 250 and 290.
        /// </summary>
        private const int LEVELUP_PREPEND_X = POPUP_BACKGROUND_POS_X + 65;
        private const int LEVELUP_PREPEND_Y = POPUP_BACKGROUND_POS_Y + 140;
        private const string LEVELUP_PREPEND_FONT = "CustardParse";

        private const int LEVELUP_RANK_X = POPUP_BACKGROUND_POS_X + 65;
        private const int LEVELUP_RANK_Y = POPUP_BACKGROUND_POS_Y + 175;
        private const string LEVELUP_RANK_FONT = "ShowcardGothic";

        private const int LEVELUP_NAME_X = POPUP_BACKGROUND_POS_X + 65;
        private const int LEVELUP_NAME_Y = POPUP_BACKGROUND_POS_Y + 215;
        private const string LEVELUP_NAME_FONT = "CustardParse";

        private const string EMBLEM_POPUP_MASK_PATH = "UI\\Experience\\EmblemPopupMask";

        private const int EMBLEM_CHOICES_COUNT = 4;
        private const int EMBLEM_CHOICE_POS_X = 700;
        private const int EMBLEM_CHOICE_POS_Y_START = 75;
        private const int EMBLEM_CHOICE_Y_STEP = 100;
        private const int EMBLEM_CHOICE_BAR_POS_X = 675;
        private const int EMBLEM_CHOICE_BAR_POS_TOP_Y = 217;
        private const int EMBLEM_CHOICE_BAR_POS_BOTTOM_Y = 435;
        private const int EMBLEM_CHOICE_POS_Y_END = 475;
        private const string EMBLEM_CHOICE_PATH = "UI\\Experience\\EmblemBack";
        private const int EMBLEM_CHOICE_SIZE = 90;

        private const int EMBLEM_SKELLY_POS_X = 600;
        private const int EMBLEM_SKELLY_POS_Y = 336;
        private const int EMBLEM_SKELLY_SIZE_X = 128;
        private const int EMBLEM_SKELLY_SIZE_Y = 128;

        private const string EMBLEM_SKELLY_PATH = "Anims\\UI\\skulldrop.ase";
        private const string SKELLY_IDLE_PATH = "point_idling";
        private const int SKELLY_POINT_ANIM_COUNT = 5;
        private const string SKELLY_POINT_ANIM_PREPEND = "point_";

        private const float EMBLEM_CHOICE_SCROLL_SPEED = 400;

        private const float EMBLEM_ANIM_POINT_OFFSET_FROM_END = 0.5f;

        private const float EMBLEM_SIZE = 196.0f;
        private const int EMBLEM_POS_X = 738;
        private const int EMBLEM_POS_Y = 326;

        private const int EMBLEM_REWARD_TEXT_POS_X = 400;
        private const int EMBLEM_REWARD_TEXT_POS_Y = 415;
        private const int EMBLEM_REWARD_TEXT_LINE_SPACE = -5;

        /// <summary>
        /// Seconds between revealing tally rows.
        /// </summary>
        private const float TALLY_INTERVAL = 0.5f;
        private const string TALLY_STEP_SOUND = "2D_MenuHighlight";

        private const string POPUP_OPEN_SOUND = "UI_Dialog_Enter";

        private const string PILE_O_SKULLS_PATH = "UI\\Experience\\PileOSkulls";
        private const string TOTAL_SUM_BAR_PATH = "UI\\Experience\\TotalSumBar";
        private const string STAT_FONT = "CustardParse";

        private const string EXP_TEXT_FONT = "CustardParse";
        private const string EXP_TEXT_FONT_RETINA = "CustardTiny";

        private const string STAMP_BOX_TEXT_FONT = "CustardParse";

        public static DialogGameStats Create(UnitOwner player, UnitOwner localPlayer, bool goToSPGameOverAfter = false)
        {
            // Reuses the one instance; the widgets built by the constructor survive between games.
            if (s_instance == null)
                s_instance = new DialogGameStats();

            // Recounted below, since the instance may still hold the previous game's count; Update
            // divides the width of the stats table by it.
            s_instance.m_numPlayers = 0;
            s_instance.PlayerIndex = Screen.GetFirstController();
            s_instance.m_winningPlayer = player;
            s_instance.m_thisPlayer = localPlayer;
            s_instance.m_goToSPGameOverAfter = goToSPGameOverAfter;

            if (player != null)
            {
                // Index 0 of every list drawn in the table is a header: an empty string here, and
                // the team colour name in each value list.
                s_instance.m_statNames = player.StatManager.GetStatNames();
                s_instance.m_statNames.Insert(0, "");

                // Walks all eight player slots; each valid one gets a value column and adds one to
                // m_numPlayers.
                for (int i = 0; i < 8; ++i)
                {
                    if (IsValidArmy(i))
                    {
                        s_instance.m_statValues[i] = UnitOwner.Players[i].StatManager.GetStatValues();
                        s_instance.m_statValues[i].Insert(0, UnitOwner.Players[i].TeamColorString);
                        ++s_instance.m_numPlayers;
                    }
                }

                // Experience data comes only from the local player's stat manager, so without a
                // local player the stats show without the experience sequence.
                if (localPlayer != null)
                {
                    s_instance.m_experienceStats = s_instance.m_thisPlayer.StatManager.GetExperienceStats();
                    s_instance.m_oldExperience = s_instance.m_thisPlayer.StatManager.m_oldExperience;
                    s_instance.m_earnExperience = s_instance.m_thisPlayer.StatManager.m_earnExperience;
                    s_instance.m_emblemsEarned = s_instance.m_thisPlayer.StatManager.m_emblemsEarned;
                }
                else
                {
                    // With no local player, the sequence is switched off, but placeholder stats
                    // from GetDebugStats still fill m_experienceStats so the setup in Start has
                    // lists to read.
                    s_instance.m_earnExperience = false;
                    s_instance.GetDebugStats();
                }
            }
            else
            {
                // With no winning player, the placeholder stats from GetDebugStats are used and
                // experience is switched on, so the sequence can run without a finished game.
                s_instance.GetDebugStats();
                s_instance.m_earnExperience = true;
            }

            // The rematch option is offered at once only in async games that skip the experience
            // sequence; otherwise GoToMPStats offers it once the sequence ends.
            s_instance.m_asyncRematchLabel.Visible = !s_instance.m_earnExperience && ScreenPlayLevel.IsAsyncGame;
            s_instance.m_asyncRematchLabel.Enabled = s_instance.m_asyncRematchLabel.Visible;

            return s_instance;
        }

        /// <summary>
        /// Showing the dialog also shows the continue prompt. The rematch label is shown only when
        /// it is enabled, so a disabled rematch option stays hidden.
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
                m_asyncRematchLabel.Visible = m_asyncRematchLabel.Enabled ? value : false;
                m_ok.Visible = value;
            }
        }

        /// <summary>
        /// Builds every widget once. Start only resets their text and visibility, so nothing here
        /// depends on game data.
        /// </summary>
        private DialogGameStats()
        {
            SoundCue_Start = POPUP_OPEN_SOUND;
            SoundCue_Stop = "UI_Dialog_Exit";

            m_ok = new AngelXNA.UI.UILabel();
            m_ok.FontName = "ShowcardGothicTitle";
            m_ok.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            m_ok.VerticalAlignment = AngelXNA.UI.UILabel.VerticalAlignmentType.Center;
            m_ok.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.BottomCenter;
            m_ok.ClientPosition = new Vector2(0, SCREEN_CONTINUE_Y);
            m_ok.Color = Color.White;
            m_ok.FontName = "ShowcardGothicTitle";

            // MainActivity.HighRes picks the larger font for the stats table drawn by
            // DrawStatStrings.
            if (skullsoftheshogun.droid.MainActivity.HighRes)
                m_statFontName = "CustardParseRetina";
            else
                m_statFontName = "CustardParse";

            m_titleFontName = "TargetLabel";
            m_title = new AngelXNA.UI.UILabel();
            m_title.FontName = m_titleFontName;
            m_title.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_title.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.TopCenter;
            m_title.Color = Color.Black;
            m_title.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            m_title.ScreenPosition = new Vector2(TITLE_POS_X, TITLE_POS_Y);
            // The title text is replaced every frame in Update from GetCurrentTitle, so it follows
            // the current state.
            m_title.AddText(GetCurrentTitle());

            m_numRounds = new AngelXNA.UI.UILabel();
            m_numRounds.FontName = "ShowcardGothicUIBigger";
            m_numRounds.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByX;
            m_numRounds.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            m_numRounds.VerticalAlignment = AngelXNA.UI.UILabel.VerticalAlignmentType.Center;
            m_numRounds.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            m_numRounds.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.TopLeft;
            m_numRounds.ClientPosition = new Vector2(SCREEN_STATS_NAMES_X, SCREEN_NUMROUNDS_Y);
            m_numRounds.Color = Color.Black;

            m_asyncRematchLabel = new TBS.TBSFEMenuButton(InputManager.GamePadButton.Y);
            m_asyncRematchLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Right;
            m_asyncRematchLabel.Text = AllResources.FE_ASYNC_REMATCH;
            m_asyncRematchLabel.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_asyncRematchLabel.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.BottomRight;
            m_asyncRematchLabel.ClientPosition = new Vector2(-200, 540);
            m_asyncRematchLabel.FontName = "ShowcardGothicUIBig";

            SetBackground("UI\\gameover_menu", 0, 0);

            // Creates the experience widgets, the stamp caption and the total row. The stat rows
            // and stamps depend on game data and are built in Start.
            CreateExperienceGraphicElements();
            CreateStampElements();

            CreateExperienceStatElements();

            CreateLevelupPopup();

            m_emblemAwardPopup = new EmblemAwardPopup();
        }

        public override void Start()
        {
            base.Start();

            // Cleared so that a press from an earlier showing does not auto-advance this one.
            m_bButtonHitDuringXP = false;

            // Order matters: the stat rows must exist before CalculateEmblemsEarned colours them
            // by row, and the stamps must exist before SetupRenderQueue adds them to the world.
            SetupExperienceGraphicElements();
            SetupExperienceValues();
            SetupExperienceStatElements();

            CalculateEmblemsEarned();
            SetupStamps();

            SetupLevelupPopup();

            // Removed again in Stop; a disconnect while the dialog is up opens a disconnect
            // dialog.
            TBSPlayerList.Instance.OnLiveDisconnect += OnLiveDisconnect;

            // Hides the in-game HUD pieces while the results show.
            PlayerScroll.Instance.Location = PlayerScroll.LocationType.None;
            ButtonHints.Instance.Location = PlayerScroll.LocationType.None;
            OrdersHUD.Instance.Location = OrdersHUD.LocationType.None;

            m_ok.Clear();
            m_ok.AddText(TBSGameManager.GetContinueInputString());
            // OnAccept ignores input until Update has counted this delay down.
            m_inputDelay = Screen.INPUT_DELAY;
            m_curState = States.Stats;

            m_bDone = false;

            SetupRenderQueue();

            // A, the D-pad and the stick directions registered below all share OnAcceptButtonDown,
            // so nearly any press advances the dialog. Y goes to the rematch handler, which falls
            // back to accept.
            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.A, OnAcceptButtonDown, this);

            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.DPadUp, OnAcceptButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.DPadDown, OnAcceptButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.DPadLeft, OnAcceptButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.DPadRight, OnAcceptButtonDown, this);

            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.LeftStickUp, OnAcceptButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.LeftStickDown, OnAcceptButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.LeftStickLeft, OnAcceptButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.LeftStickRight, OnAcceptButtonDown, this);

            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.RightStickUp, OnAcceptButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.RightStickDown, OnAcceptButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.RightStickLeft, OnAcceptButtonDown, this);

            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.Y, OnRematchButtonDown, this);

            // Space, Enter and Escape all count as accept on a keyboard.
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnAcceptKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnAcceptKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnAcceptKeyDown, this);

            // Scales the background box to the current window size.
            UpdateBackground();

            m_numRounds.Clear();
            m_numRounds.AddText(AllResources.STAT_ROUNDS);

            // The round number is appended only when the current map page is a TerritoryMap.
            TerritoryMap campMap = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;

            if (campMap != null)
            {
                m_numRounds.AddText(campMap.RoundNumber.ToString());
            }

            // In campaign mode the shared map timer is shown through proxies in the UI layer,
            // docked bottom right at the height of the rounds row. Stop restores its docking and
            // removes the proxies.
            if (ScreenPlayLevel.InCampaignMode)
            {
                if (m_mapTimerProxy == null)
                {
                    m_mapTimerProxy = new AngelXNA.Actors.ActorProxy();
                    m_mapTimerProxy.SourceActor = MapPlayTimer.Instance as Actor;
                }
                if (m_mapTimerLabelProxy == null)
                {
                    m_mapTimerLabelProxy = new AngelXNA.Actors.ActorProxy();
                    m_mapTimerLabelProxy.SourceActor = MapPlayTimer.Instance.Label as Actor;
                }
                World.Instance.Add(m_mapTimerProxy, "UI");
                World.Instance.Add(m_mapTimerLabelProxy, "UI");

                MapPlayTimer.Instance.VerticalAlignment = AngelXNA.UI.UILabel.VerticalAlignmentType.Center;
                MapPlayTimer.Instance.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Right;
                MapPlayTimer.Instance.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.BottomRight;
                MapPlayTimer.Instance.ClientPosition = new Vector2(-200, SCREEN_NUMROUNDS_Y);
            }

            // The emblem popup receives the earned list now and is opened later by
            // StartEmblemPopup.
            m_emblemAwardPopup.Start(m_emblemsEarned);

            World.Instance.Add(m_numRounds, "UI");

            // A single-player ending goes straight to FinishStats, which starts the experience
            // sequence if experience is earned and otherwise closes the dialog. An ordinary ending
            // with experience starts tallying at once. Otherwise the stats table stays until the
            // player accepts.
            if (m_goToSPGameOverAfter)
            {
                FinishStats();
            }
            else if (m_earnExperience)
            {
                StartTallyingExperience();
            }
        }

        /// <summary>
        /// Adds every widget that ClearRenderQueue later removes. Hidden ones are added too, and
        /// their Visible flags show them as the states advance. The stamp and stat-row lists must
        /// already be built for this showing.
        /// </summary>
        private void SetupRenderQueue()
        {
            World.Instance.Add(m_title, "UI");
            World.Instance.Add(m_ok, "UI");
            World.Instance.Add(m_asyncRematchLabel, "UI");

            World.Instance.Add(m_expBar, "UI");
            World.Instance.Add(m_nextExpText, "UI");
            World.Instance.Add(m_curExpText, "UI");

            World.Instance.Add(m_skullFalling, "UI");
            World.Instance.Add(m_pileOSkulls, "UI");

            World.Instance.Add(m_stampBoxText, "UI");
            for (int i = 0; i < m_stamps.Item1.Count; ++i)
            {
                World.Instance.Add(m_stamps.Item1[i], "UI");
            }

            for (int i = 0; i < m_expStatElements.Item1.Count; ++i)
            {
                World.Instance.Add(m_expStatElements.Item1[i], "UI");
                World.Instance.Add(m_expStatElements.Item2[i], "UI");
                World.Instance.Add(m_expStatElements.Item3[i], "UI");
            }

            World.Instance.Add(m_totalBar, "UI");
            World.Instance.Add(m_totalElements.Item1, "UI");
            World.Instance.Add(m_totalElements.Item2, "UI");

            World.Instance.Add(m_popupBackground, "UI");
            World.Instance.Add(m_popupTitle, "UI");
            World.Instance.Add(m_levelupSprite, "UI");
            World.Instance.Add(m_levelupPrepend, "UI");
            World.Instance.Add(m_levelupName, "UI");
            World.Instance.Add(m_levelupNewRank, "UI");
            m_emblemAwardPopup.SetupRenderQueue();
        }

        /// <summary>
        /// Builds the experience bar, whose fill is one animation positioned by time. Also builds
        /// the skull pile beneath it, the two experience labels, and the falling-skull sprite with
        /// one animation state per fill length.
        /// </summary>
        private void CreateExperienceGraphicElements()
        {
            m_expBar = new AngelXNA.UI.UISpriteWidget();
            m_expBar.LoadASEFile(EXP_BAR_ANIM_PATH, true);
            m_expBar.ScreenPosition = new Vector2(EXP_BAR_POS_X, EXP_BAR_POS_Y);
            m_expBar.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_expBar.BaseResolutionAdjustSize = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByX;

            m_expBarSM = new AnimStateMachine();
            m_expBarSM.Owner = m_expBar;
            m_expBarSM.Sprite = m_expBar.SpriteObject;

            {
                // The bar has a single state; its progress is set by moving the animation time,
                // not by switching states.
                AnimState_PlayCustom expBarFillState = new AnimState_PlayCustom(EXP_BAR_ANIM_NAME);
                expBarFillState.BlendEnable = false;
                m_expBarSM.AddState(EXP_BAR_ANIM_NAME, expBarFillState);
            }

            m_pileOSkulls = new AngelXNA.UI.UIWidget();
            m_pileOSkulls.SetSprite(PILE_O_SKULLS_PATH);
            m_pileOSkulls.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.None;
            m_pileOSkulls.BaseResolutionAdjustSize = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByX;

            m_nextExpText = new AngelXNA.UI.UILabel();
            m_nextExpText.ScreenPosition = new Vector2(EXP_TEXT_X, EXP_TEXT_NEXT_Y);
            m_nextExpText.LineSpacing = -7;
            m_nextExpText.FontName = EXP_TEXT_FONT;
            // High-resolution screens switch both experience labels to the retina font.
            if (skullsoftheshogun.droid.MainActivity.HighRes)
                m_nextExpText.FontName = EXP_TEXT_FONT_RETINA;
            m_nextExpText.BaseResolutionAdjustSize = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_nextExpText.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            m_nextExpText.Color = Color.Black;

            m_curExpText = new AngelXNA.UI.UILabel();
            m_curExpText.ScreenPosition = new Vector2(EXP_TEXT_X, EXP_TEXT_CUR_Y);
            m_curExpText.LineSpacing = -5;
            m_curExpText.FontName = EXP_TEXT_FONT;
            if (skullsoftheshogun.droid.MainActivity.HighRes)
                m_curExpText.FontName = EXP_TEXT_FONT_RETINA;
            m_curExpText.BaseResolutionAdjustSize = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_curExpText.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            m_curExpText.Color = Color.Black;

            m_skullFalling = new AngelXNA.UI.UISpriteWidget();
            m_skullFalling.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_skullFalling.BaseResolutionAdjustSize = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByX;
            m_skullFalling.ScreenPosition = new Vector2(SKULL_FALL_POS_X, SKULL_FALL_POS_Y);

            m_skullFalling.LoadASEFile(SKULL_ANIM_PATH, true);
            m_skullFalling.ScreenSize = new Vector2(SKULL_FALL_SIZE_X, SKULL_FALL_SIZE_Y);

            m_skullFallingSM = new AnimStateMachine();
            m_skullFallingSM.Owner = m_skullFalling;
            m_skullFallingSM.Sprite = m_skullFalling.SpriteObject;

            {
                // The three states match the long, medium and short fills that
                // CalculateExpFillSpeed chooses between.
                AnimState_PlayCustom skullLongState = new AnimState_PlayCustom(SKULL_FALL_ANIM_LONG_NAME);
                skullLongState.BlendEnable = false;
                m_skullFallingSM.AddState(SKULL_FALL_ANIM_LONG_NAME, skullLongState);

                AnimState_PlayCustom skullMediumState = new AnimState_PlayCustom(SKULL_FALL_ANIM_MEDIUM_NAME);
                skullMediumState.BlendEnable = false;
                m_skullFallingSM.AddState(SKULL_FALL_ANIM_MEDIUM_NAME, skullMediumState);

                AnimState_PlayCustom skullShortState = new AnimState_PlayCustom(SKULL_FALL_ANIM_SHORT_NAME);
                skullShortState.BlendEnable = false;
                m_skullFallingSM.AddState(SKULL_FALL_ANIM_SHORT_NAME, skullShortState);
            }
        }

        private void SetupExperienceGraphicElements()
        {
            // Everything starts hidden; ShowExperienceFrame and StartFillingBar reveal it.
            m_expBar.Enabled = false;
            m_expBar.Visible = false;

            float expBarScreenSize = 257.0f;
            // Width 18 and height 257 / 11, about 23.4, before resolution adjustment.
            m_expBar.ScreenSize = new Vector2(18.0f, expBarScreenSize / 11.0f);
            m_expBar.SpriteObject.PlayAnim(EXP_BAR_ANIM_NAME, true);

            m_pileOSkulls.ScreenSize = new Vector2(SKULL_PILE_SIZE_X, SKULL_PILE_SIZE_Y);
            // Ratios of the window size to the base resolution; a window equal to the base gives 1
            // on both axes.
            float screenPosMultX = (float)AngelXNA.Infrastructure.World.Instance.Camera.WindowWidth / (float)AngelXNA.UI.UIWidget.BaseWindowWidth;
            float screenPosMultY = (float)AngelXNA.Infrastructure.World.Instance.Camera.WindowHeight / (float)AngelXNA.UI.UIWidget.BaseWindowHeight;
            // Centres the pile under the bar. At a ratio of 1 with an adjusted width of 256, x =
            // 985 - 128 = 857 and y = 435.
            m_pileOSkulls.ScreenPosition = new Vector2(EXP_BAR_POS_X * screenPosMultX - m_pileOSkulls.ResolutionAdjustedScreenSize.X * 0.5f, 435.0f * screenPosMultY);
            m_pileOSkulls.Enabled = false;
            m_pileOSkulls.Visible = false;

            m_nextExpText.Clear();
            m_nextExpText.Enabled = false;
            m_nextExpText.Visible = false;

            m_curExpText.Clear();
            m_curExpText.Enabled = false;
            m_curExpText.Visible = false;
        }

        /// <summary>
        /// Builds only the total row here. Its position is set in SetupExperienceStatElements, once
        /// the number of rows is known.
        /// </summary>
        private void CreateExperienceStatElements()
        {
            const AngelXNA.UI.UIWidget.ClientDockType dockType = AngelXNA.UI.UIWidget.ClientDockType.TopCenter;

            m_totalBar = new AngelXNA.UI.UIWidget();
            m_totalBar.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_totalBar.ClientDock = dockType;
            m_totalBar.ScreenSize = new Vector2(STAT_TOTAL_SUM_BAR_SIZE_X, STAT_TOTAL_SUM_BAR_SIZE_Y);
            m_totalBar.SetSprite(TOTAL_SUM_BAR_PATH);

            AngelXNA.UI.UILabel totalStatLabel = new AngelXNA.UI.UILabel();
            totalStatLabel.FontName = "CustardParse";
            totalStatLabel.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            totalStatLabel.ClientDock = dockType;
            totalStatLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            totalStatLabel.Color = Color.Black;
            totalStatLabel.AddText(AllResources.STAT_TOTAL);
            totalStatLabel.Enabled = false;
            totalStatLabel.Visible = false;

            AngelXNA.UI.UILabel totalExperienceLabel = new AngelXNA.UI.UILabel();
            totalExperienceLabel.FontName = "CustardParse";
            totalExperienceLabel.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            totalExperienceLabel.ClientDock = dockType;
            totalExperienceLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            totalExperienceLabel.Color = Color.Black;
            totalExperienceLabel.AddText("+ 0" + AllResources.STAT_XP_ACRONYM );
            totalExperienceLabel.Enabled = false;
            totalExperienceLabel.Visible = false;

            m_totalElements = new Tuple<AngelXNA.UI.UILabel, AngelXNA.UI.UILabel>(totalStatLabel, totalExperienceLabel);
        }

        private void SetupExperienceStatElements()
        {
            const AngelXNA.UI.UIWidget.ClientDockType dockType = AngelXNA.UI.UIWidget.ClientDockType.TopCenter;

            // curI counts shown rows, so hidden stats leave no gap: row n sits at y = 200 + 35 n.
            int curI = 0;
            for (int i = 0; i < m_experienceStats.m_names.Count; ++i)
            {
                //While tallying, if the color of the text we're tallying is DarkRed, we begin the emblem stamp animation on the stat line
                if ((m_experienceStats.m_names[i] != AllResources.STAT_FINISH_SEASON
                    && m_experienceStats.m_names[i] != AllResources.STAT_KILL_YUKI
                    && m_experienceStats.m_names[i] != AllResources.STAT_KILL_SHOGUN
                    && m_experienceStats.m_names[i] != AllResources.STAT_FIRST_WIN_TODAY
                    && m_experienceStats.m_names[i] != AllResources.STAT_GOLD_SKULLS)
                    || m_experienceStats.m_counts[i] >= 1)
                {
                    //name
                    AngelXNA.UI.UILabel statLabel = new AngelXNA.UI.UILabel();
                    // The filter above is the same test as IsStatLineShown: the five special stats
                    // appear only with a count of at least 1, and every other stat appears
                    // regardless. The two must stay alike, or CalculateEmblemsEarned colours the
                    // wrong row.
                    statLabel.FontName = STAT_FONT;
                    statLabel.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
                    statLabel.ClientDock = dockType;
                    statLabel.ScreenPosition = new Vector2(STAT_EXP_STRING_X, STAT_EXP_START_Y + STAT_EXP_Y_PAD * curI);
                    statLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
                    statLabel.Color = Color.Black;
                    statLabel.AddText(m_experienceStats.m_names[i]);
                    statLabel.Enabled = false;
                    statLabel.Visible = false;
                    // The three lists are appended to, so they must have been emptied by
                    // ClearElements in the previous Stop.
                    m_expStatElements.Item1.Add(statLabel);

                    //count
                    AngelXNA.UI.UILabel countLabel = new AngelXNA.UI.UILabel();
                    countLabel.FontName = STAT_FONT;
                    countLabel.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
                    countLabel.ClientDock = dockType;
                    countLabel.ScreenPosition = new Vector2(STAT_EXP_COUNT_X, STAT_EXP_START_Y + STAT_EXP_Y_PAD * curI);
                    countLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
                    countLabel.Color = Color.Black;

                    // Special stats show no count, the win line shows x2, and the rest show their
                    // count.
                    if (m_experienceStats.m_names[i] == AllResources.STAT_FINISH_SEASON || m_experienceStats.m_names[i] == AllResources.STAT_KILL_SHOGUN || m_experienceStats.m_names[i] == AllResources.STAT_KILL_YUKI || m_experienceStats.m_names[i] == AllResources.STAT_FIRST_WIN_TODAY)
                        countLabel.AddText("");
                    else if(m_experienceStats.m_names[i] == AllResources.STAT_WON)
                        countLabel.AddText("x2");
                    else
                        countLabel.AddText(m_experienceStats.m_counts[i].ToString());

                    countLabel.Enabled = false;
                    countLabel.Visible = false;
                    m_expStatElements.Item2.Add(countLabel);

                    // Moved on every shown row, so after the loop the total row sits one row below
                    // the last one: with four rows, at y = 200 + 35 × 4 = 340.
                    m_totalBar.ScreenPosition = new Vector2(STAT_SUM_BAR_X, STAT_EXP_START_Y + STAT_EXP_Y_PAD * m_expStatElements.Item1.Count);
                    m_totalElements.Item1.ScreenPosition = new Vector2(STAT_EXP_STRING_X, STAT_EXP_START_Y + STAT_EXP_Y_PAD * m_expStatElements.Item1.Count);
                    m_totalElements.Item2.ScreenPosition = new Vector2(STAT_EXP_GAIN_X, STAT_EXP_START_Y + STAT_EXP_Y_PAD * m_expStatElements.Item1.Count);

                    //xp gain
                    AngelXNA.UI.UILabel gainLabel = new AngelXNA.UI.UILabel();
                    gainLabel.FontName = STAT_FONT;
                    gainLabel.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
                    gainLabel.ClientDock = dockType;
                    gainLabel.ScreenPosition = new Vector2(STAT_EXP_GAIN_X, STAT_EXP_START_Y + STAT_EXP_Y_PAD * curI);
                    gainLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
                    gainLabel.Color = Color.Black;

                    // Gain is the per-unit value times the count; for example, 3 general kills at
                    // 42 each read + 126. The win line uses CalculateWinExperience when won and 0
                    // otherwise, as CalculateTotalExperience does.
                    int totalXPGained = m_experienceStats.m_values[i] * m_experienceStats.m_counts[i];
                    if (m_experienceStats.m_names[i] == AllResources.STAT_WON)
                    {
                        if (m_experienceStats.m_counts[i] > 0)
                            totalXPGained = m_experienceStats.CalculateWinExperience();
                        else
                            totalXPGained = 0;
                    }

                    gainLabel.AddText("+ " + totalXPGained.ToString() + AllResources.STAT_XP_ACRONYM);
                    gainLabel.Enabled = false;
                    gainLabel.Visible = false;
                    m_expStatElements.Item3.Add(gainLabel);

                    ++curI;
                }
            }

            // The total row starts hidden and at + 0. StepTallyForward updates it as rows appear,
            // and StartTallyingExperience shows it.
            m_totalBar.Enabled = false;
            m_totalBar.Visible = false;

            m_totalElements.Item2.ReplaceFirstText(("+ 0" + AllResources.STAT_XP_ACRONYM));
            m_totalElements.Item1.Enabled = false;
            m_totalElements.Item1.Visible = false;
            m_totalElements.Item2.Enabled = false;
            m_totalElements.Item2.Visible = false;
        }

        /// <summary>
        /// Builds only the caption above the stamp box here; the stamps depend on the emblems
        /// earned and are built in SetupStamps.
        /// </summary>
        private void CreateStampElements()
        {
            m_stampBoxText = new AngelXNA.UI.UILabel();
            m_stampBoxText.FontName = STAMP_BOX_TEXT_FONT;
            m_stampBoxText.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_stampBoxText.ScreenPosition = new Vector2(STAMP_BOX_POS_X + STAMP_BOX_SIZE_X * 0.5f, STAMP_BOX_TEXT_POS_Y);
            m_stampBoxText.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            m_stampBoxText.Color = Color.DarkRed;
            m_stampBoxText.DropShadowColor = Color.Black;
            m_stampBoxText.LineSpacing = -5;
            m_stampBoxText.AddText(AllResources.DLG_EMBLEMS_EARNED);
        }

        private void SetupStamps()
        {
            m_stampBoxText.Visible = false;

            List<AngelXNA.UI.UISpriteWidget> spriteList = new List<AngelXNA.UI.UISpriteWidget>();
            List<AngelXNA.Actors.AnimStateMachine> smList = new List<AngelXNA.Actors.AnimStateMachine>();

            // Builds one stamp per earned emblem, each placed, mirrored and rotated at random
            // within the stamp box limits.
            for (int i = 0; i < m_emblemsEarned.Count; ++i)
            {
                AngelXNA.UI.UISpriteWidget stamp = new AngelXNA.UI.UISpriteWidget();
                stamp.LoadASEFile(STAMP_ANIM_PATH, true);
                stamp.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
                stamp.ScreenPosition = new Vector2(MathUtil.RandomInt(STAMP_MIN_POS_X, STAMP_MAX_POS_X), MathUtil.RandomInt(STAMP_MIN_POS_Y, STAMP_MAX_POS_Y));
                // A negative width mirrors the stamp, with roughly even odds.
                stamp.ScreenSize = new Vector2((MathUtil.RandomFloat(1.0f) > .5f ? 1 : -1) * STAMP_ICON_SIZE_X, STAMP_ICON_SIZE_Y);
                stamp.Rotation = MathUtil.RandomFloatInRange(STAMP_MIN_ROTATION, STAMP_MAX_ROTATION);
                stamp.Enabled = false;
                stamp.Visible = false;
                spriteList.Add(stamp);

                AngelXNA.Actors.AnimStateMachine sm = new AngelXNA.Actors.AnimStateMachine();
                sm.Owner = stamp;
                sm.Sprite = stamp.SpriteObject;
                // Each stamp has its own state machine, so stamps can start at different times.
                AngelXNA.Actors.AnimState stampState = new AngelXNA.Actors.AnimState_PlayCustomHold(STAMP_ANIM_NAME);
                sm.AddState(STAMP_ANIM_NAME, stampState);
                smList.Add(sm);
            }

            // Replaced on every Start; ClearElements empties the old lists in Stop.
            m_stamps = new Tuple<List<AngelXNA.UI.UISpriteWidget>, List<AngelXNA.Actors.AnimStateMachine>>(spriteList, smList);
        }

        /// <summary>
        /// Builds the level-up popup: a background, a title, the cheering general animation and
        /// three text lines. The rank line is filled per popup in StartLevelupPopup.
        /// </summary>
        private void CreateLevelupPopup()
        {
            m_popupBackground = new AngelXNA.UI.UIWidget();
            m_popupBackground.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.TopCenter;
            m_popupBackground.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_popupBackground.ScreenPosition = new Vector2(POPUP_BACKGROUND_POS_X, POPUP_BACKGROUND_POS_Y);
            m_popupBackground.SetSprite(POPUP_BACKGROUND_PATH);
            m_popupBackground.ScreenSize = new Vector2(POPUP_BACKGROUND_SIZE_X, POPUP_BACKGROUND_SIZE_Y);
            m_popupBackground.BaseResolutionAdjustSize = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;

            m_popupTitle = new AngelXNA.UI.UILabel();
            m_popupTitle.FontName = POPUP_TITLE_FONT;
            m_popupTitle.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_popupTitle.ScreenPosition = new Vector2(POPUP_TITLE_X, POPUP_TITLE_Y);
            m_popupTitle.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            m_popupTitle.Color = Color.Black;
            m_popupTitle.AddText(AllResources.DLG_LEVEL_UP);

            m_levelupSprite = new AngelXNA.UI.UISpriteWidget();
            m_levelupSprite.LoadASEFile(LEVELUP_ANIM_PATH, true);
            m_levelupSprite.ScreenPosition = new Vector2(LEVELUP_ANIM_POS_X, LEVELUP_ANIM_POS_Y);
            m_levelupSprite.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_levelupSprite.BaseResolutionAdjustSize = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;

            m_levelupSM = new AngelXNA.Actors.AnimStateMachine();
            m_levelupSM.Owner = m_levelupSprite;
            m_levelupSM.Sprite = m_levelupSprite.SpriteObject;

            AngelXNA.Actors.AnimState_PlayCustomHold levelupState = new AngelXNA.Actors.AnimState_PlayCustomHold(LEVELUP_ANIM_NAME);
            // Registered under the key levelup, which StartLevelupPopup uses to play it.
            m_levelupSM.AddState("levelup", levelupState);

            m_levelupPrepend = new AngelXNA.UI.UILabel();
            m_levelupPrepend.FontName = LEVELUP_PREPEND_FONT;
            m_levelupPrepend.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_levelupPrepend.ScreenPosition = new Vector2(LEVELUP_PREPEND_X, LEVELUP_PREPEND_Y);
            m_levelupPrepend.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            m_levelupPrepend.Color = Color.Black;
            m_levelupPrepend.AddText(AllResources.DLG_LEVEL_UP_PREPEND);

            m_levelupNewRank = new AngelXNA.UI.UILabel();
            m_levelupNewRank.FontName = LEVELUP_RANK_FONT;
            m_levelupNewRank.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_levelupNewRank.ScreenPosition = new Vector2(LEVELUP_RANK_X, LEVELUP_RANK_Y);
            m_levelupNewRank.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            m_levelupNewRank.Color = Color.Crimson;
            m_levelupNewRank.DropShadowColor = Color.Black;

            m_levelupName = new AngelXNA.UI.UILabel();
            m_levelupName.FontName = LEVELUP_NAME_FONT;
            m_levelupName.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            m_levelupName.ScreenPosition = new Vector2(LEVELUP_NAME_X, LEVELUP_NAME_Y);
            m_levelupName.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            m_levelupName.Color = Color.Black;
        }

        private void SetupLevelupPopup()
        {
            m_popupBackground.Enabled = false;
            m_popupBackground.Visible = false;

            m_popupTitle.Enabled = false;
            m_popupTitle.Visible = false;

            // Tints the general sprite red for each showing.
            UnitArchetypes.P1General.TintUnit(m_levelupSprite.SpriteObject, UnitArchetype.TeamColor.Red);
            m_levelupSprite.Enabled = false;
            m_levelupSprite.Visible = false;

            m_levelupPrepend.Enabled = false;
            m_levelupPrepend.Visible = false;

            // The rank text is cleared here and replaced for each popup.
            m_levelupNewRank.Clear();
            m_levelupNewRank.Enabled = false;
            m_levelupNewRank.Visible = false;

            // The name label is set from the campaign prestige count and the profile player name
            // on each showing.
            TBS.UI.Util.ExperienceUtility.SetNameLabelPrestige(m_levelupName, TBS.TBSOptionsCampaign.Instance.m_prestigeCount, ScreenProfileOverview.GetPlayerName());
            m_levelupName.Enabled = false;
            m_levelupName.Visible = false;
        }

        /// <summary>
        /// Sums experience over the stats, taking the win line from CalculateWinExperience when
        /// won. With onlyCountVisible, a stat index i counts when the label at the same index i in
        /// the row list is visible, and any index past the end of that list is counted. The int sum
        /// is cast to uint on return.
        /// </summary>
        private uint CalculateTotalExperience(bool onlyCountVisible = false)
        {
            int totalExp = 0;
            for (int i = 0; i < m_experienceStats.m_names.Count; ++i)
            {
                if (onlyCountVisible == false || i >= m_expStatElements.Item1.Count || m_expStatElements.Item1[i].Visible)
                {
                    if (m_experienceStats.m_names[i] == AllResources.STAT_WON)
                    {
                        if (m_experienceStats.m_counts[i] > 0)
                        {
                            totalExp += m_experienceStats.CalculateWinExperience();
                        }
                    }
                    else
                    {
                        // Worked through with the placeholder stats from GetDebugStats and no
                        // filter: 10 + 5 + 2 + 126 + 0 (win count 0) + 10 + 10 + 0 = 163.
                        totalExp += m_experienceStats.m_values[i] * m_experienceStats.m_counts[i];
                    }
                }
            }

            return (uint)totalExp;
        }

        /// <summary>
        /// Colours the display rows that earn an emblem; the colour later triggers their stamps
        /// during tallying. It walks stat indices but keeps row as the matching display row,
        /// counting only stats that IsStatLineShown accepts.
        /// </summary>
        private void CalculateEmblemsEarned()
        {
            int row = 0;
            for (int i = 0; i < m_experienceStats.m_names.Count; ++i)
            {
                // A win earns a stamp only when its per-unit value exceeds
                // ExperienceUtility.MIN_WIN_BONUS_FOR_STAMP. A first win today earns one whenever
                // its count is positive.
                if(m_experienceStats.m_names[i] == AllResources.STAT_WON && m_experienceStats.m_counts[i] > 0 && m_experienceStats.m_values[i] > TBS.UI.Util.ExperienceUtility.MIN_WIN_BONUS_FOR_STAMP)
                {
                    ColorStatLineForEmblem(row, true);
                }
                else if(m_experienceStats.m_names[i] == AllResources.STAT_FIRST_WIN_TODAY && m_experienceStats.m_counts[i] > 0)
                {
                    ColorStatLineForEmblem(row, true);
                }

                // row is advanced after the check, so it still names the current stat's row when
                // colouring.
                if (IsStatLineShown(i))
                {
                    ++row;
                }
            }
        }

        /// <summary>
        /// Returns whether a stat gets a display row: the five special stats need a count of at
        /// least 1, and all others always do. With the placeholder stats all eight rows show, since
        /// each special one there has a count of 10.
        /// </summary>
        private bool IsStatLineShown(int statIndex)
        {
            string name = m_experienceStats.m_names[statIndex];
            return (name != AllResources.STAT_FINISH_SEASON
                && name != AllResources.STAT_KILL_YUKI
                && name != AllResources.STAT_KILL_SHOGUN
                && name != AllResources.STAT_FIRST_WIN_TODAY
                && name != AllResources.STAT_GOLD_SKULLS)
                || m_experienceStats.m_counts[statIndex] >= 1;
        }

        /// <summary>
        /// index is a display row. DarkRed with a black shadow marks an emblem row, and
        /// StepTallyForward reads that colour to fire a stamp. Passing false restores black with a
        /// transparent shadow.
        /// </summary>
        private void ColorStatLineForEmblem(int index, bool state)
        {
            if (state == true)
            {
                m_expStatElements.Item1[index].Color = Color.DarkRed;
                m_expStatElements.Item1[index].DropShadowColor = Color.Black;
                m_expStatElements.Item2[index].Color = Color.DarkRed;
                m_expStatElements.Item2[index].DropShadowColor = Color.Black;
                m_expStatElements.Item3[index].Color = Color.DarkRed;
                m_expStatElements.Item3[index].DropShadowColor = Color.Black;
            }
            else
            {
                m_expStatElements.Item1[index].Color = Color.Black;
                m_expStatElements.Item1[index].DropShadowColor = Color.Transparent;
                m_expStatElements.Item2[index].Color = Color.Black;
                m_expStatElements.Item2[index].DropShadowColor = Color.Transparent;
                m_expStatElements.Item3[index].Color = Color.Black;
                m_expStatElements.Item3[index].DropShadowColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Applies the same two colour schemes to the total row; ResetVariables sets it back to
        /// black in Stop.
        /// </summary>
        private void ColorTotalText(bool state)
        {
            if (state == true)
            {
                m_totalElements.Item1.Color = Color.DarkRed;
                m_totalElements.Item1.DropShadowColor = Color.Black;
                m_totalElements.Item2.Color = Color.DarkRed;
                m_totalElements.Item2.DropShadowColor = Color.Black;
            }
            else
            {
                m_totalElements.Item1.Color = Color.Black;
                m_totalElements.Item1.DropShadowColor = Color.Transparent;
                m_totalElements.Item2.Color = Color.Black;
                m_totalElements.Item2.DropShadowColor = Color.Transparent;
            }
        }

        private void SetupExperienceValues()
        {
            m_newExperience = TBSOptionsCampaign.Instance.m_experience;

            // The level and thresholds are derived from the experience before this game.
            m_oldLevel = TBS.UI.Util.ExperienceUtility.GetLevelFromExperience(m_oldExperience);
            m_nextLevelExperience = TBS.UI.Util.ExperienceUtility.GetExperienceForLevel(m_oldLevel + 1);

            // A next threshold of 0 stops the count: previous is set to the old experience, no
            // levels are gained, and GetExpBarTimeAtExperience then returns a full bar.
            if (m_nextLevelExperience == 0)
            {
                m_previousLevelExperience = m_oldExperience;
                m_levelsGained = 0;
                return;
            }

            m_previousLevelExperience = TBS.UI.Util.ExperienceUtility.GetExperienceForLevel(m_oldLevel);

            // Counts thresholds strictly exceeded, up to LEVEL_MAX. Example: at level 2, with
            // thresholds 100, 200 and 300 for levels 3, 4 and 5 and a new total of 250, 250 > 100
            // gives 1, 250 > 200 gives 2, and 250 > 300 fails, so 2 levels. Reaching a threshold
            // exactly does not count. m_levelsGained is not zeroed here but by ResetVariables in
            // Stop.
            for (uint nextExperienceThreshold = m_nextLevelExperience; m_newExperience > nextExperienceThreshold && (m_oldLevel + m_levelsGained + 1) < TBS.UI.Util.ExperienceUtility.LEVEL_MAX; nextExperienceThreshold = TBS.UI.Util.ExperienceUtility.GetExperienceForLevel(m_oldLevel + m_levelsGained + 1))
            {
                ++m_levelsGained;
            }
        }

        /// <summary>
        /// Subscribed in Start and unsubscribed in Stop.
        /// </summary>
        private void OnLiveDisconnect(object sender, PlayerEventArgs e)
        {
            // If we have already created a disconnect dialog, then don't create another one.
            if (World.Instance.GameManager.HasDialog(typeof(DialogXBLDisconnect)))
            {
                return;
            }

            DialogXBLDisconnect dialog = new DialogXBLDisconnect(false);
            World.Instance.GameManager.AddDialog(dialog);
        }

        /// <summary>
        /// Fits the background to a 1100 by 570 box centred at (640, 355), scaled per axis by the
        /// window-to-base ratios. At a ratio of 1 the box runs from (90, 70) to (1190, 640). At
        /// twice the base width, only the x extent doubles, to 180 through 2380.
        /// </summary>
        private void UpdateBackground()
        {
            float screenPosMultX = (float)AngelXNA.Infrastructure.World.Instance.Camera.WindowWidth / (float)AngelXNA.UI.UIWidget.BaseWindowWidth;
            float screenPosMultY = (float)AngelXNA.Infrastructure.World.Instance.Camera.WindowHeight / (float)AngelXNA.UI.UIWidget.BaseWindowHeight;

            float halfSizeX = 1100.0f * screenPosMultX * 0.5f;
            float halfSizeY = 570.0f * screenPosMultY * 0.5f;
            Vector2 center = new Vector2(640.0f * screenPosMultX, 355.0f * screenPosMultY);

            UpdateBackground(new BoundingBox2D(new Vector2(center.X - halfSizeX, center.Y - halfSizeY), new Vector2(center.X + halfSizeX, center.Y + halfSizeY)));
        }

        /// <summary>
        /// Recomputes the background box, because the window size can differ after a device reset.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            UpdateBackground();
            base.OnGraphicsDeviceReset();
        }

        /// <summary>
        /// Slot 4 and empty slots are never shown. In campaign mode, only slots whose index equals
        /// the team colour of the player at map position 0 or 1 are shown; otherwise every filled
        /// slot is.
        /// </summary>
        private static bool IsValidArmy(int armyIndex)
        {
            if (UnitOwner.Players[armyIndex] == null || armyIndex == 4)
            {
                return false;
            }

            if (ScreenPlayLevel.InCampaignMode)
            {
                UnitOwner player1 = TBS.ScriptCommands.Util.GetPlayerByMapPos(0);
                UnitOwner player2 = TBS.ScriptCommands.Util.GetPlayerByMapPos(1);
                return ((player1 != null && (int)player1.TeamColor == armyIndex) || (player2 != null && (int)player2.TeamColor == armyIndex));
            }

            return true;
        }

        public void DrawStatStrings(List<string> statStrs, Color c, int x, int y, bool bCenter, bool bDropShadow)
        {
            const int SHADOW_OFFSET = 1;
            // Line height is 80% of the height of a sample string in the stat font, so all lines
            // share one spacing.
            float height = AngelXNA.Infrastructure.FontCache.Instance.GetTextExtents("SampleText", m_statFontName).Y * 0.80f;
            float curY = y;
            bool bFirst = true;

            for (int i = 0; i < statStrs.Count; ++i)
            {
                string statStr = statStrs[i];
                int startX = x;

                // Centred text starts half its own width to the left of x.
                if (bCenter)
                    startX -= (int)(AngelXNA.Infrastructure.FontCache.Instance.GetTextExtents(statStr, m_statFontName).X * 0.5f);

                // The shadow is drawn first, one pixel right and down, so the main text is drawn
                // over it.
                if (bDropShadow)
                {
                    AngelXNA.Util.Overlay.Instance.DrawText2D(
                        AngelXNA.Infrastructure.World.Instance.Camera.ScreenToWorld(startX + SHADOW_OFFSET, curY + SHADOW_OFFSET),
                        statStr,
                        Color.Black,
                        m_statFontName
                        );
                }

                AngelXNA.Util.Overlay.Instance.DrawText2D(
                    AngelXNA.Infrastructure.World.Instance.Camera.ScreenToWorld(startX, curY),
                    statStr,
                    c,
                    m_statFontName
                    );

                curY += height;
                // Adds an extra half line after the first, header row. With a height of 20, rows
                // sit at y, y + 30, y + 50 and y + 70.
                if (bFirst)
                {
                    curY += height * 0.5f;
                    bFirst = false;
                }
            }
        }

        /// <summary>
        /// Runs each frame until m_bDone is set. It advances the state machine and the
        /// falling-skull animation, refreshes the title, and, in the Stats state, draws the table
        /// through the overlay on every frame.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            if (m_bDone)
            {
                return;
            }

            float elapsed;
            float totalSecs;

            System.TimeSpan appTime = aTime.ElapsedGameTime;
            elapsed = (float)appTime.TotalSeconds;
            totalSecs = (float)aTime.TotalGameTime.TotalSeconds;

            // Stored for StartFillingBar and UpdateFillingBar, which time the fill with it.
            m_totalSecs = totalSecs;
            m_inputDelay -= elapsed;

            UpdateCurrentState(aTime);

            UpdateAnimStateMachines(elapsed);

            m_title.ReplaceFirstText(GetCurrentTitle());

            float screenPosMultX = (float)AngelXNA.Infrastructure.World.Instance.Camera.WindowWidth / (float)AngelXNA.UI.UIWidget.BaseWindowWidth;
            float screenPosMultY = (float)AngelXNA.Infrastructure.World.Instance.Camera.WindowHeight / (float)AngelXNA.UI.UIWidget.BaseWindowHeight;

            int startY = (int)(SCREEN_STATS_Y * screenPosMultY);
            int startX = (int)(SCREEN_STATS_NAMES_X * screenPosMultX);
            int startValX = (int)(SCREEN_STATS_VALUES_X * screenPosMultX);
            // Value columns share 600 base pixels equally. With two players at a ratio of 1, the
            // columns are centred at x 540 and 840.
            int valWidth = (int)(SCREEN_STATS_WIDTH_X * screenPosMultX / m_numPlayers);

            if (m_statNames != null)
            {
                if (m_curState == States.Stats)
                {
                    DrawStatStrings(m_statNames, Color.Black, startX, startY, false, false);
                }
            }

            if (m_curState == States.Stats)
            {
                // Slots are walked in the same order as in Create, so each column matches its
                // player's colour.
                for (int i = 0; i < 8; ++i)
                {
                    if (IsValidArmy(i) && m_statValues[i] != null)
                    {
                        DrawStatStrings(m_statValues[i], UnitOwner.Players[i].UIColor, startValX, startY, true, true);
                        startValX += valWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Only the falling-skull machine is advanced here.
        /// </summary>
        private void UpdateAnimStateMachines(float dt)
        {
            m_skullFallingSM.Update(dt);
        }

        private void UpdateCurrentState(GameTime aTime)
        {
            float elapsed;
            System.TimeSpan appTime = aTime.ElapsedGameTime;
            elapsed = (float)appTime.TotalSeconds;

            switch (m_curState)
            {
                case States.Stats:
                    break;
                // A new row appears every TALLY_INTERVAL seconds; once all rows are shown, the
                // next step starts the bar fill.
                case States.TallyingExp:
                    m_tallyTimer -= (float)aTime.ElapsedGameTime.TotalSeconds;
                    if (m_tallyTimer < 0)
                    {
                        StepTallyForward();
                    }
                    break;
                case States.FillingBar:
                    UpdateFillingBar();
                    break;
                // A stamp fires when its timer runs out, or at once after an accept press during
                // the sequence.
                case States.Stamping:
                    m_stampTimer -= elapsed;
                    if (m_stampTimer < 0 || m_bButtonHitDuringXP)
                    {
                        StepStampForward();
                    }
                    break;
                case States.WaitingForLevelupPopup:
                    // After an accept press earlier in the sequence, the popup opens without
                    // another press.
                    if (m_bButtonHitDuringXP)
                    {
                        StartLevelupPopup();
                    }
                    break;
                case States.LevelupPopup:
                    break;
                case States.LevelupPopupEndWaiting:
                    break;
                case States.EmblemPopup:
                    // The emblem popup returns the state to move to, so it decides when this
                    // dialog leaves EmblemPopup.
                    UpdateEmblemPopup(elapsed);
                    break;
                default:
                    break;
            }
        }

        public void OnAcceptButtonDown(object o, AngelXNA.Input.InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled)
            {
                return;
            }

            OnAccept(o);
        }

        /// <summary>
        /// Y rematches when the rematch option is shown and enabled; otherwise it acts as accept.
        /// </summary>
        public void OnRematchButtonDown(object o, AngelXNA.Input.InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled)
            {
                return;
            }

            if (m_asyncRematchLabel.Enabled && m_asyncRematchLabel.Visible)
            {
                Rematch();
                return;
            }

            OnAcceptButtonDown(o, button, controllerIndex);
        }

        /// <summary>
        /// Asks AsyncGameList to rematch the current async session and starts the transition named
        /// AsyncGameList. m_bDone stays false, so IsDone does not report the dialog finished here.
        /// </summary>
        private void Rematch()
        {
            AsyncGameList.Instance.Rematch(AsyncTurnLog.Instance.Session);
            m_bDone = false;
            DialogTransition.Transition("AsyncGameList");
        }

        public void OnAcceptKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
        {
            if (!Enabled)
            {
                return;
            }

            OnAccept(o);
        }
        /// <summary>
        /// Advances the sequence one step on input. Input is dropped while done or while the delay
        /// runs, and each accepted press restarts the delay.
        /// </summary>
        public void OnAccept(object o)
        {
            if (m_bDone || m_inputDelay > 0)
            {
                return;
            }

            m_inputDelay = AngelXNA.UI.Screen.INPUT_DELAY;

            switch (m_curState)
            {
                case States.Stats:
                    FinishStats();
                    break;
                // Reveals every remaining row, which ends by starting the fill. It then marks the
                // press, so the fill and the popup wait continue on their own.
                case States.TallyingExp:
                    FinishTallyingExp();
                    m_bButtonHitDuringXP = true;
                    break;
                // Jumps the bar to its final value and marks the press.
                case States.FillingBar:
                    FinishFillingBar();
                    m_bButtonHitDuringXP = true;
                    break;
                // Opens the first level-up popup, or goes on to the emblem popup when no level was
                // gained.
                case States.Stamping:
                    StartLevelupPopup();
                    break;
                case States.WaitingForLevelupPopup:
                    StartLevelupPopup();
                    break;
                // Shows the next level-up popup, or closes the popups after the last one and opens
                // the emblem popup.
                case States.LevelupPopup:
                    FinishLevelupPopup();
                    break;
                case States.LevelupPopupEndWaiting:
                    StartEmblemPopup();
                    break;
                // Forwards the press to the emblem popup. Only once it reports all emblems awarded
                // does the dialog close in campaign mode, or return to the stats table otherwise.
                case States.EmblemPopup:
                    m_emblemAwardPopup.OnAccept();
                    if (m_emblemAwardPopup.IsFinishedAwarding())
                    {
                        if (ScreenPlayLevel.InCampaignMode)
                        {
                            m_bDone = true;
                            TransitionOut();
                        }
                        else
                        {
                            GoToMPStats();
                        }
                    }
                    break;
                // Reached from FinishFillingBar in campaign mode when nothing was gained; the next
                // press closes the dialog.
                case States.FinalWait:
                    m_bDone = true;
                    TransitionOut();
                    break;
                default:
                    break;
            }
        }

        public enum FillDuration
        {
            Long,
            Medium,
            Short
        }

        /// <summary>
        /// Stats shows the per-player table. TallyingExp, FillingBar, WaitingForLevelupPopup,
        /// LevelupPopup and EmblemPopup follow as the sequence advances, and FinalWait waits for a
        /// last press. The emblem popup's UpdatePopup return value also sets the state.
        /// </summary>
        public enum States
        {
            Stats,
            TallyingExp,
            FillingBar,
            Stamping,
            WaitingForLevelupPopup,
            LevelupPopup,
            LevelupPopupEndWaiting,
            EmblemPopup,
            AwardingEmblem,
            AwardingEmblemWaiting,
            FinalWait
        }

        /// <summary>
        /// Ends the experience sequence outside campaign mode. It removes the experience widgets
        /// from the world and returns to Stats, where Update draws the table again and the title
        /// reverts to the game-over text. The rematch option is offered for async games.
        /// </summary>
        private void GoToMPStats()
        {
            ClearExperienceRenderQueue();
            m_asyncRematchLabel.Visible = ScreenPlayLevel.IsAsyncGame;
            m_asyncRematchLabel.Enabled = s_instance.m_asyncRematchLabel.Visible;
            m_curState = States.Stats;
        }

        /// <summary>
        /// Outside campaign mode, starts the transition to the async game list or to the local
        /// create-game screen, with m_bDone left false. In campaign mode it does nothing, and the
        /// m_bDone set by the caller ends the dialog.
        /// </summary>
        private void TransitionOut()
        {
            if (!ScreenPlayLevel.InCampaignMode)
            {
                if (ScreenPlayLevel.IsAsyncGame)
                {
                    m_bDone = false;
                    DialogTransition.Transition("AsyncGameList");
                }
                else
                {
                    m_bDone = false;
                    DialogTransition.Transition("LocalCreateGame");
                }
            }
        }

        /// <summary>
        /// When experience is earned and a single-player ending applies, the sequence starts;
        /// otherwise the dialog is marked done and TransitionOut runs.
        /// </summary>
        private void FinishStats()
        {
            if (m_earnExperience && m_goToSPGameOverAfter)
            {
                StartTallyingExperience();
            }
            else
            {
                m_bDone = true;
                TransitionOut();
            }
        }

        private void StartTallyingExperience()
        {
            m_curState = States.TallyingExp;
            m_tallyTimer = TALLY_INTERVAL;
            m_curExpStatTallyItem = 0;

            // Places the bar at the old experience before any fill. For example, 150 between
            // thresholds 100 and 200 on a 2 second animation gives a time of 1 second.
            m_expBar.SpriteObject.GetCurrentAnim().SetTime(GetExpBarTimeAtExperience(m_oldExperience, m_previousLevelExperience, m_nextLevelExperience));

            m_nextExpText.Clear();
            // No next line is shown when there is no next level.
            if (m_nextLevelExperience > 0)
            {
                m_nextExpText.AddText(AllResources.STAT_NEXT_XP + "\n" + m_nextLevelExperience.ToString() + AllResources.STAT_XP_ACRONYM);
            }

            m_curExpText.ReplaceFirstText(AllResources.STAT_CUR_XP + "\n" + m_oldExperience.ToString() + AllResources.STAT_XP_ACRONYM);

            // HideStatValues also hides the stamp caption, so the caption is shown again further
            // down, after this call.
            HideStatValues();
            ShowExperienceFrame();

            m_totalBar.Enabled = true;
            m_totalBar.Visible = true;
            
            m_totalElements.Item1.Enabled = true;
            m_totalElements.Item1.Visible = true;
            m_totalElements.Item2.Enabled = true;
            m_totalElements.Item2.Visible = true;

            m_stampBoxText.Visible = true;

            // Resets the stamp index so this tally starts from the first stamp.
            StartStamping();
        }
        
        /// <summary>
        /// Reveals one display row per call and returns true. Once no rows remain, it starts the
        /// bar fill and returns false; FinishTallyingExp relies on that return value to stop.
        /// </summary>
        private bool StepTallyForward()
        {
            m_tallyTimer = TALLY_INTERVAL;
            if (m_curExpStatTallyItem < m_expStatElements.Item1.Count)
            {
                m_expStatElements.Item1[m_curExpStatTallyItem].Enabled = true;
                m_expStatElements.Item1[m_curExpStatTallyItem].Visible = true;

                m_expStatElements.Item2[m_curExpStatTallyItem].Enabled = true;
                m_expStatElements.Item2[m_curExpStatTallyItem].Visible = true;

                m_expStatElements.Item3[m_curExpStatTallyItem].Enabled = true;
                m_expStatElements.Item3[m_curExpStatTallyItem].Visible = true;

                // The total sums only revealed rows, so it rises as rows appear.
                uint newTotal = CalculateTotalExperience(true);
                m_totalElements.Item2.ReplaceFirstText(("+ " + newTotal.ToString() + AllResources.STAT_XP_ACRONYM));

                // The first time the running total passes TOTAL_EXP_BEFORE_STAMP, the total row
                // turns DarkRed and one stamp fires; m_coloredTotalText keeps this from happening
                // twice.
                if (newTotal > TBS.UI.Util.ExperienceUtility.TOTAL_EXP_BEFORE_STAMP && m_coloredTotalText == false)
                {
                    m_coloredTotalText = true;
                    ColorTotalText(true);
                    StepStampForward();
                }

                // A DarkRed row, coloured by CalculateEmblemsEarned, fires one stamp as it
                // appears.
                if (m_expStatElements.Item1[m_curExpStatTallyItem].Color == Color.DarkRed)
                {
                    StepStampForward();
                }

                if (TALLY_STEP_SOUND.Length > 0)
                {
                    World.Instance.SoundManager.PlayInGameSound(TALLY_STEP_SOUND, null);
                }

                ++m_curExpStatTallyItem;
                return true;
            }
            else
            {
                StartFillingBar();
                return false;
            }
        }

        /// <summary>
        /// Runs all remaining tally steps at once; the final step starts the fill. Every stamp not
        /// yet started is then started, and all stamps are shown.
        /// </summary>
        private void FinishTallyingExp()
        {
            bool advanced;
            do
            {
                advanced = StepTallyForward();
            }
            while (advanced);
            FinishStamping();
        }

        /// <summary>
        /// Maps experience to a time in the bar animation: its fraction of the way from min to max,
        /// times the animation duration. For example, 150 between 100 and 200 on a 2 second
        /// animation gives 0.5 × 2 = 1 second. Both differences are taken in uint before the
        /// conversion to float.
        /// </summary>
        private float GetExpBarTimeAtExperience(uint curExperience, uint minExperience, uint maxExperience)
        {
            AngelXNA.Actors.SpriteAnim spriteAnim = m_expBar.SpriteObject.GetCurrentAnim();
            float animDuration = spriteAnim.GetDuration();

            float percentage = (float)(curExperience - minExperience) / (float)(maxExperience - minExperience);
            // If we are at max level and animation loops back to start.
            if (m_nextLevelExperience == 0)
            {
                percentage = 1.0f;
            }

            return percentage * animDuration;
        }

        /// <summary>
        /// Works out how much animation time the fill must cover, then scales the animation speed
        /// so that time passes within the chosen fill duration.
        /// </summary>
        private void StartFillingBar()
        {
            m_curState = States.FillingBar;
            m_fillStartTime = m_totalSecs;

            float animDuration = m_expBar.SpriteObject.GetCurrentAnim().GetDuration();

            // The start is the position of the old experience; the end is the position of the new
            // experience within its final level.
            float preTimeStart = GetExpBarTimeAtExperience(m_oldExperience, m_previousLevelExperience, m_nextLevelExperience);
            float postTimeEnd = GetExpBarTimeAtExperience(m_newExperience, TBS.UI.Util.ExperienceUtility.GetExperienceForLevel(m_oldLevel + m_levelsGained), TBS.UI.Util.ExperienceUtility.GetExperienceForLevel(m_oldLevel + m_levelsGained + 1));

            float timeRequired = 0.0f;
            // Each level between the first and the last adds one whole loop of the animation.
            if (m_levelsGained > 1)
            {
                timeRequired += (m_levelsGained - 1) * animDuration;
            }

            // Example with a duration of 2, a start of 0.5, an end of 1.2 and two levels gained: 2
            // + 1.2 + (2 - 0.5) = 4.7 seconds. With no level gained, the time is just end minus
            // start, 0.7.
            if (m_levelsGained > 0)
            {
                timeRequired += (postTimeEnd % animDuration) + (animDuration - preTimeStart);
            }
            else
            {
                timeRequired += postTimeEnd - preTimeStart;
            }

            m_skullFalling.Enabled = true;
            m_skullFalling.Visible = true;
            m_fillDuration = CalculateExpFillSpeed();

            m_expBar.Enabled = true;
            // For example, 4.7 seconds of animation in a 3.0 second medium fill plays at about
            // 1.57 times normal speed.
            float speed = timeRequired / m_fillDuration;
            m_expBar.SpriteObject.AnimTimeScale = speed;
        }

        /// <summary>
        /// Picks the fill length from the experience gained, starts the matching skull animation
        /// and sound, and returns the fill time in seconds. A gain of 80 gives 4.1, 40 gives 3.0,
        /// and 10 gives 1.5.
        /// </summary>
        private float CalculateExpFillSpeed()
        {
            // The unsigned difference is cast unchecked, so a total that dropped by less than 2^31
            // comes out negative and takes the short case.
            int expFilled = unchecked((int)(m_newExperience - m_oldExperience));
            if (expFilled >= LONG_EXP_FILL_MIN)
            {
                m_skullFallingSM.GoToState(SKULL_FALL_ANIM_LONG_NAME, true);
                World.Instance.SoundManager.PlayInGameSound(EXP_BAR_FILL_SOUND_LONG, null);
                return FILL_DURATION_LONG;
            }
            else if (expFilled >= MEDIUM_EXP_FILL_MIN)
            {
                m_skullFallingSM.GoToState(SKULL_FALL_ANIM_MEDIUM_NAME, true);
                World.Instance.SoundManager.PlayInGameSound(EXP_BAR_FILL_SOUND_MEDIUM, null);
                return FILL_DURATION_MEDIUM;
            }
            else
            {
                m_skullFallingSM.GoToState(SKULL_FALL_ANIM_SHORT_NAME, true);
                World.Instance.SoundManager.PlayInGameSound(EXP_BAR_FILL_SOUND_SHORT, null);
                return FILL_DURATION_SHORT;
            }
        }

        /// <summary>
        /// Runs each frame of the fill. It updates the current experience text and watches for the
        /// bar animation wrapping, which marks a level crossed; the animation itself moves at the
        /// speed StartFillingBar set.
        /// </summary>
        private void UpdateFillingBar()
        {
            // Fraction of the fill elapsed; it passes 1 on the frame the fill should end.
            float t = (m_totalSecs - m_fillStartTime) / m_fillDuration;

            // Text value interpolated between the old and new totals: halfway through a fill from
            // 100 to 200, it reads 150.
            uint newExperience = (uint)MathHelper.Lerp(m_oldExperience, m_newExperience, t);

            AngelXNA.Actors.SpriteAnim spriteAnim = m_expBar.SpriteObject.GetCurrentAnim();
            float curTime = spriteAnim.GetTime();

            // A time lower than last frame's means the animation looped. The thresholds move up
            // one level, and the start of the interpolation moves to the new level's start.
            if(curTime - m_expBarLastFrameTime < 0)
            {
                m_previousLevelExperience = m_nextLevelExperience;
                m_nextLevelExperience = TBS.UI.Util.ExperienceUtility.GetExperienceForLevel(TBS.UI.Util.ExperienceUtility.GetLevelFromExperience(m_nextLevelExperience) + 2);
            
                m_nextExpText.Clear();
                if (m_nextLevelExperience > 0)
                {
                    m_nextExpText.AddText(AllResources.STAT_NEXT_XP + "\n" + m_nextLevelExperience.ToString() + AllResources.STAT_XP_ACRONYM);
                }

                m_oldExperience = m_previousLevelExperience;
            }
            m_expBarLastFrameTime = curTime;

            m_curExpText.Clear();
            m_curExpText.ReplaceFirstText(AllResources.STAT_CUR_XP + "\n" + newExperience.ToString() + AllResources.STAT_XP_ACRONYM);

            // Past the end, the bar is snapped to its final state. If accept was pressed earlier
            // and the dialog did not return to Stats, the next step is taken at once through
            // OnAccept, which still applies its input delay.
            if (t > 1.0f)
            {
                FinishFillingBar();
                if (m_bButtonHitDuringXP && m_curState != States.Stats)
                {
                    OnAccept(this);
                }
            }
        }

        /// <summary>
        /// Snaps the bar, labels and thresholds to the final experience, then picks what follows:
        /// the popup wait when a level or an emblem was gained, the stats table outside campaign
        /// mode, or FinalWait in campaign mode.
        /// </summary>
        private void FinishFillingBar()
        {
            m_skullFalling.Enabled = false;
            m_skullFalling.Visible = false;

            // Thresholds for the final level are computed afresh rather than taken from the wraps
            // seen during the fill, so skipping ahead gives the same result as watching.
            m_previousLevelExperience = TBS.UI.Util.ExperienceUtility.GetExperienceForLevel(m_oldLevel + m_levelsGained);
            m_nextLevelExperience = TBS.UI.Util.ExperienceUtility.GetExperienceForLevel(m_oldLevel + m_levelsGained + 1);

            AngelXNA.Actors.SpriteAnim spriteAnim = m_expBar.SpriteObject.GetCurrentAnim();
            float newTime = GetExpBarTimeAtExperience(m_newExperience, TBS.UI.Util.ExperienceUtility.GetExperienceForLevel(m_oldLevel + m_levelsGained), TBS.UI.Util.ExperienceUtility.GetExperienceForLevel(m_oldLevel + m_levelsGained + 1));
            spriteAnim.SetTime(newTime);

            // The bar stays visible but is disabled.
            m_expBar.Enabled = false;

            m_curExpText.Clear();
            m_curExpText.ReplaceFirstText(AllResources.STAT_CUR_XP + "\n" + m_newExperience.ToString() + AllResources.STAT_XP_ACRONYM);

            m_nextExpText.Clear();
            if (m_nextLevelExperience > 0)
            {
                m_nextExpText.AddText(AllResources.STAT_NEXT_XP + "\n" + m_nextLevelExperience.ToString() + AllResources.STAT_XP_ACRONYM);
            }

            if (m_levelsGained > 0 || m_emblemsEarned.Count > 0)
            {
                m_curState = States.WaitingForLevelupPopup;
            }
            else if(!ScreenPlayLevel.InCampaignMode)
            {
                GoToMPStats();
            }
            else
            {
                m_curState = States.FinalWait;
            }
        }

        /// <summary>
        /// Stamps restart from the first one on each tally.
        /// </summary>
        private void StartStamping()
        {
            m_curStampItem = 0;
        }

        /// <summary>
        /// Starts the next stamp, if any remain, and sets a random wait of 0.25 to 0.5 seconds
        /// before the next one. With no stamps left, it only resets the timer.
        /// </summary>
        private void StepStampForward()
        {
            m_stampTimer = MathUtil.RandomFloatInRange(STAMP_INTERVAL_MIN, STAMP_INTERVAL_MAX);
            if (m_curStampItem < m_stamps.Item1.Count)
            {
                StartStampAnim(m_curStampItem);
                ++m_curStampItem;
            }
        }

        /// <summary>
        /// Shows stamp stampIndex and plays its animation through the state machine at the same
        /// index.
        /// </summary>
        private void StartStampAnim(int stampIndex)
        {
            m_stamps.Item1[stampIndex].Enabled = true;
            m_stamps.Item1[stampIndex].Visible = true;
            m_stamps.Item2[stampIndex].GoToState(STAMP_ANIM_NAME, true);
        }

        /// <summary>
        /// Starts any stamp not yet started, then makes every stamp visible.
        /// </summary>
        private void FinishStamping()
        {
            for (int i = m_curStampItem; i < m_stamps.Item1.Count; ++i)
            {
                StartStampAnim(i);
            }

            for (int i = 0; i < m_stamps.Item1.Count; ++i)
            {
                m_stamps.Item1[i].Enabled = true;
                m_stamps.Item1[i].Visible = true;
            }
        }

        /// <summary>
        /// Shows one popup per level gained. Once m_levelupPopupCount reaches m_levelsGained, it
        /// closes the popups through FinishLevelupPopup, which opens the emblem popup.
        /// </summary>
        private void StartLevelupPopup(bool playSound = true)
        {
            if (m_levelupPopupCount < m_levelsGained)
            {
                m_curState = States.LevelupPopup;

                // Counted before the rank text is set, so from old level 4 with two levels gained
                // the popups show the ranks for levels 5 and then 6.
                ++m_levelupPopupCount;

                m_popupBackground.Enabled = true;
                m_popupBackground.Visible = true;

                m_popupTitle.Enabled = true;
                m_popupTitle.Visible = true;

                m_levelupPrepend.Enabled = true;
                m_levelupPrepend.Visible = true;

                m_levelupName.Enabled = true;
                m_levelupName.Visible = true;

                m_levelupNewRank.Enabled = true;
                m_levelupNewRank.Visible = true;

                m_levelupNewRank.ReplaceFirstText(TBS.UI.Util.ExperienceUtility.GetRankText(m_oldLevel + m_levelupPopupCount));

                m_levelupSprite.Enabled = true;
                m_levelupSprite.Visible = true;

                m_popupTitle.ReplaceFirstText(AllResources.DLG_LEVEL_UP);

                // Restarts the general's cheer animation for each popup.
                m_levelupSM.GoToState("levelup", true);

                if (POPUP_OPEN_SOUND.Length > 0)
                {
                    World.Instance.SoundManager.PlayInGameSound(POPUP_OPEN_SOUND, null);
                }

                World.Instance.SoundManager.PlayInGameSound("2D_Demon_PossessPowerUp", null);
            }
            else
            {
                FinishLevelupPopup();
            }
        }

        private void UpdateLevelupPopup()
        {

        }

        /// <summary>
        /// Called on accept: another popup follows while any remain; otherwise the popup widgets
        /// are hidden and the emblem popup starts.
        /// </summary>
        private void FinishLevelupPopup()
        {
            if (m_levelupPopupCount < m_levelsGained)
            {
                StartLevelupPopup(false);
            }
            else
            {
                m_popupBackground.Enabled = false;
                m_popupBackground.Visible = false;

                m_popupTitle.Enabled = false;
                m_popupTitle.Visible = false;

                m_levelupPrepend.Enabled = false;
                m_levelupPrepend.Visible = false;

                m_levelupName.Enabled = false;
                m_levelupName.Visible = false;

                m_levelupNewRank.Enabled = false;
                m_levelupNewRank.Visible = false;

                m_levelupSprite.Enabled = false;
                m_levelupSprite.Visible = false;

                StartEmblemPopup();
            }
        }

        /// <summary>
        /// Hands control to the emblem popup; from here UpdateEmblemPopup sets the state from its
        /// result.
        /// </summary>
        private void StartEmblemPopup()
        {
            m_curState = States.EmblemPopup;
            m_emblemAwardPopup.StartPopup(true);
        }

        private void UpdateEmblemPopup(float dt)
        {
            m_curState = m_emblemAwardPopup.UpdatePopup(dt);
        }

        /// <summary>
        /// Game-over title in the Stats state, experience title in every other state.
        /// </summary>
        private string GetCurrentTitle()
        {
            switch (m_curState)
            {
                case States.Stats:
                    return AllResources.DLG_GAMEOVER_TITLE;
                default:
                    return AllResources.DLG_EXPERIENCE_GAIN_TITLE;
            }
        }

        /// <summary>
        /// Hides the rounds line and the map timer proxies once the sequence starts; the proxies
        /// exist only after a campaign-mode Start.
        /// </summary>
        private void HideStatValues()
        {
            m_numRounds.Enabled = false;
            m_numRounds.Visible = false;
            if (m_mapTimerLabelProxy != null)
            {
                m_mapTimerLabelProxy.Enabled = false;
                m_mapTimerLabelProxy.Visible = false;
            }
            if (m_mapTimerProxy != null)
            {
                m_mapTimerProxy.Enabled = false;
                m_mapTimerProxy.Visible = false;
            }

            m_stampBoxText.Visible = false;
        }

        /// <summary>
        /// Shows the bar, its labels and the skull pile. The bar is enabled only later, in
        /// StartFillingBar, and the falling skull shows only during the fill.
        /// </summary>
        private void ShowExperienceFrame()
        {
            m_expBar.Visible = true;
            m_nextExpText.Enabled = true;
            m_nextExpText.Visible = true;
            m_curExpText.Enabled = true;
            m_curExpText.Visible = true;
            m_pileOSkulls.Enabled = true;
            m_pileOSkulls.Visible = true;
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        /// <summary>
        /// A left click on the shown rematch label rematches; any other click, with any button,
        /// counts as accept. While the dialog is enabled, both cases report the event as handled.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled)
            {
                return false;
            }

            if (button == InputManager.MouseButton.Left)
            {
                if (m_asyncRematchLabel.Visible && m_asyncRematchLabel.Enabled)
                {
                    if (m_asyncRematchLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                    {
                        Rematch();
                        return true;
                    }
                }
            }

            OnAccept(this);
            return true;
        }

        /// <summary>
        /// A touch going down is consumed without action; the touch is acted on when it lifts.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return true;
        }

        /// <summary>
        /// A lifted touch is handled as a left click at that point, so tapping the rematch label
        /// rematches and tapping elsewhere accepts.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
            {
                return false;
            }
            return MouseDownEvent(screenCoordinates, InputManager.MouseButton.Left);
        }

        /// <summary>
        /// Undoes Start. It drops the event and input handlers, removes the widgets, restores the
        /// map timer's docking in campaign mode, and empties the per-game lists so the next Start
        /// rebuilds them.
        /// </summary>
        public override void Stop()
        {
            TBSPlayerList.Instance.OnLiveDisconnect -= OnLiveDisconnect;

            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.A, OnAcceptButtonDown, this);
            
            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.DPadUp, OnAcceptButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.DPadDown, OnAcceptButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.DPadLeft, OnAcceptButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.DPadRight, OnAcceptButtonDown, this);

            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.LeftStickUp, OnAcceptButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.LeftStickDown, OnAcceptButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.LeftStickLeft, OnAcceptButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.LeftStickRight, OnAcceptButtonDown, this);

            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.RightStickUp, OnAcceptButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.RightStickDown, OnAcceptButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.RightStickLeft, OnAcceptButtonDown, this);

            InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.Y, OnRematchButtonDown, this);

            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnAcceptKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnAcceptKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnAcceptKeyDown, this);

            ClearRenderQueue();

            if (ScreenPlayLevel.InCampaignMode)
            {
                MapPlayTimer.Instance.VerticalAlignment = AngelXNA.UI.UILabel.VerticalAlignmentType.Top;
                MapPlayTimer.Instance.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
                MapPlayTimer.Instance.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.TopLeft;
                World.Instance.Remove(m_mapTimerProxy);
                World.Instance.Remove(m_mapTimerLabelProxy);
            }

            ClearElements();
            ResetVariables();
            base.Stop();
            // After the base Stop, a single-player ending opens the game-over dialog for the
            // winning player unless the game is exiting; the winner is cleared only afterwards.
            if (m_goToSPGameOverAfter && !((AngelXNA.AngelGame)World.Instance.Game).IsExiting)
            {
                World.Instance.GameManager.AddDialog(DialogSPGameOver.Create(m_winningPlayer, true));
            }
            m_winningPlayer = null;
        }

        /// <summary>
        /// Removes the widgets added in SetupRenderQueue plus the rounds label added in Start.
        /// </summary>
        private void ClearRenderQueue()
        {
            World.Instance.Remove(m_title);
            World.Instance.Remove(m_ok);
            World.Instance.Remove(m_numRounds);
            World.Instance.Remove(m_asyncRematchLabel);

            ClearExperienceRenderQueue();
        }

        /// <summary>
        /// Removes only the widgets of the experience sequence, leaving the title, prompt and
        /// rematch label; GoToMPStats uses this to return to the stats table.
        /// </summary>
        private void ClearExperienceRenderQueue()
        {
            World.Instance.Remove(m_expBar);
            World.Instance.Remove(m_nextExpText);
            World.Instance.Remove(m_curExpText);

            World.Instance.Remove(m_pileOSkulls);
            World.Instance.Remove(m_skullFalling);

            World.Instance.Remove(m_stampBoxText);
            for (int i = 0; i < m_stamps.Item1.Count; ++i )
            {
                World.Instance.Remove(m_stamps.Item1[i]);
            }


            for (int i = 0; i < m_expStatElements.Item1.Count; ++i)
            {
                World.Instance.Remove(m_expStatElements.Item1[i]);
                World.Instance.Remove(m_expStatElements.Item2[i]);
                World.Instance.Remove(m_expStatElements.Item3[i]);
            }

            World.Instance.Remove(m_totalBar);
            World.Instance.Remove(m_totalElements.Item1);
            World.Instance.Remove(m_totalElements.Item2);

            World.Instance.Remove(m_popupBackground);
            World.Instance.Remove(m_popupTitle);
            World.Instance.Remove(m_levelupSprite);
            World.Instance.Remove(m_levelupPrepend);
            World.Instance.Remove(m_levelupName);
            World.Instance.Remove(m_levelupNewRank);

            m_emblemAwardPopup.ClearFromRenderQueue();
        }

        //Remove UI elements so they can be destroyed
        private void ClearElements()
        {
            // Emptied so that SetupExperienceStatElements, which appends rows, starts from an
            // empty set next time.
            m_expStatElements.Item1.Clear();
            m_expStatElements.Item2.Clear();
            m_expStatElements.Item3.Clear();

            // Sameway clear experience stats
            m_experienceStats.m_names.Clear();
            m_experienceStats.m_values.Clear();
            m_experienceStats.m_counts.Clear();

            m_stamps.Item1.Clear();
            m_stamps.Item2.Clear();

            m_emblemsEarned.Clear();
        }

        /// <summary>
        /// Returns the counters and flags used by SetupExperienceValues, StartLevelupPopup and
        /// StepTallyForward to their starting values, and hides the falling skull.
        /// </summary>
        private void ResetVariables()
        {
            m_earnExperience = false;
            m_levelsGained = 0;
            m_levelupPopupCount = 0;

            m_coloredTotalText = false;
            ColorTotalText(false);

            m_skullFalling.Enabled = false;
            m_skullFalling.Visible = false;
        }

        /// <summary>
        /// Console command, marked for final builds, that opens this dialog for the blue player as
        /// both the winner and the local player.
        /// </summary>
        [ConsoleMethod(InFinalBuild=true)]
        public static void ShowStats()
        {
            ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            
            UnitOwner player = screen.GetPlayer(UnitArchetype.TeamColor.Blue);
            TBSGameManager gm = (TBSGameManager)AngelXNA.Infrastructure.World.Instance.GameManager;
            gm.AddDialog(Create(player, player, false));
        }

        /// <summary>
        /// Builds placeholder experience stats: eight lines that total 163 experience. The win
        /// count is 0, so that line gains nothing, and first win today is counted, so its row is
        /// coloured for a stamp.
        /// </summary>
        private void GetDebugStats()
        {
            List<string> names = new List<string>();
            List<int> counts = new List<int>();
            List<int> values = new List<int>();

            names.Add(AllResources.STAT_KILLS);
            counts.Add(1);
            values.Add(10);

            names.Add(AllResources.STAT_DEMONS);
            counts.Add(1);
            values.Add(5);

            names.Add(AllResources.STAT_SUMMON_STEALS);
            counts.Add(1);
            values.Add(2);

            names.Add(AllResources.STAT_GENERAL_KILLS);
            counts.Add(3);
            values.Add(42);

            names.Add(AllResources.STAT_WON);
            counts.Add(0);
            values.Add(1);

            names.Add(AllResources.STAT_FIRST_WIN_TODAY);
            counts.Add(10);
            values.Add(1);

            names.Add(AllResources.STAT_GOLD_SKULLS);
            counts.Add(10);
            values.Add(1);

            names.Add(AllResources.STAT_KILL_YUKI);
            counts.Add(10);
            values.Add(0);

            // Writes to s_instance directly; every call shown here is made on that instance.
            s_instance.m_experienceStats = new TBS.UI.Util.ExperienceUtility.ExperienceStats(names, counts, values);
        }
    }
}
