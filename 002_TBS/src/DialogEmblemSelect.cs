/*
 * Shows a scrollable grid of emblems, five per row and three rows at a time, and lets one player
 * highlight and pick one with gamepad, keyboard, mouse, wheel or touch, handing the pick to the
 * ProfileOverview screen. One shared instance is reused: Create sets the player and start
 * position, Start adds the widgets, lays out the grid, scrolls to the start row and hooks input,
 * and Stop removes widgets and input again. A scroll slides every icon one row, shows the entering
 * row at once and hides the leaving row when the move ends. A highlight asked for during a move is
 * kept in m_waitingToHighlight and applied by EndScrollEmblems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Util;

using TBS.UI.Util;

using skullsoftheshogun.droid;

namespace TBS
{
	/// <summary>
	/// Positions in m_emblems are offset by one from emblem numbers: position 0 holds the entry
	/// that clears the equipped emblem, and position k+1 is built for emblem k. Code that reads
	/// emblem counts goes through GetEmblemNum, never the list position.
	/// </summary>
	internal class DialogEmblemSelect : Dialog
    {
        /// <summary>
        /// List position to open on; InitializeSelector scrolls until its row is the top visible
        /// row, then highlights it.
        /// </summary>
        protected int m_passedInIndex;

        /// <summary>
        /// Five columns by three rows means fifteen icons are in view at once; the scroll and
        /// visibility arithmetic below assumes rows of exactly five.
        /// </summary>
        protected const int ICON_COLUMNS_ONSCREEN = 5;
        protected const int ICON_ROWS_ONSCREEN = 3;

        protected const int SCREEN_MIN_X = 80;
        protected const int SCREEN_MIN_Y = -20;
        protected const int SCREEN_MAX_X = 1200; // bottom right of the screen
        protected const int SCREEN_MAX_Y = 760;

        protected const int BACKGROUND_SIZE_X = 1150;
        protected const int BACKGROUND_SIZE_Y = 620;

        /// <summary>
        /// Top-left cell of the grid. Cells are ICON_WIDTH apart across and ICON_HEIGHT apart down,
        /// so list position 7 starts at (230 + 174*2, 190 + 105*1) = (578, 295).
        /// </summary>
        protected const int ICON_MIN_X = 230;
        protected const int ICON_MIN_Y = 190;
        protected const int ICON_MAX_X = 1010;
        protected const int ICON_MAX_Y = 415;

        /// <summary>
        /// ICON_HEIGHT is also the distance every icon moves for a one-row scroll; ICON_SIZE is the
        /// drawn square size, re-applied after each icon refresh.
        /// </summary>
        protected const int ICON_WIDTH = 174;
        protected const int ICON_HEIGHT = 105;
        protected const int ICON_SIZE = 92;

        // title information
        protected const int TITLE_X = 640;
        protected const int TITLE_Y = 70;

        // text information
        protected const int TEXT_X = 220;
        protected const int TEXT_Y = 510;

        protected const int SELECTOR_OFFSET = 5;

        // arrow position and sprite information
        protected AngelXNA.UI.UIWidget m_upArrow = null;
        protected AngelXNA.UI.UIWidget m_downArrow = null;
        /// <summary>
        /// The arrows sit at the right edge of the top and bottom visible rows and are 90 units
        /// square.
        /// </summary>
        protected const int ARROW_X = 1005;
        protected const int ARROW_UP_Y = 165;
        protected const int ARROW_DOWN_Y = 340;
        protected const int ARROW_SIZE = 90;
        protected const int ARROW_SELECTED_SCALE = 160;
        protected const int BUTTON_LABEL_POS_X = -155;
        protected const int BUTTON_LABEL_POS_Y = -130;
        protected const int BUTTON_LABEL_PAD_Y = -75;
        protected const string SELECT_SOUND = "2D_MenuHighlight";

        protected const string ARROW_ACTIVE_SPRITE = "UI\\Emblems\\ArrowActive";
        protected const string ARROW_INACTIVE_SPRITE = "UI\\Emblems\\ArrowInactive";
        protected const string ARROW_HIGHLIGHTED_SPRITE = "UI\\Emblems\\ArrowHighlighted";
        protected const string ARROW_DEPRESSED_SPRITE = "UI\\Emblems\\ArrowDepressed";

        // scrolling timing
        protected const float EMBLEM_SCROLL_DURATION = 0.1f;
        protected const float EMBLEM_SCROLL_INPUT_DELAY = 0.01f;

        // rank icons and counts for selections
        protected const int RANK_POS_X = 870;
        protected const int RANK_PAD_X = 55;
        protected const int RANK_SIZE_X = 56;
        protected const int RANK_SIZE_Y = 56;
        protected const int RANK_POS_Y = 460;
        protected const int RANK_TEXT_OFFSET_Y = 15;
        protected const int RANK_TEXT_OFFSET_X = 35;

        /// <summary>
        /// The coin sprite for rank i is this path with the number i appended.
        /// </summary>
        protected const string RANK_ICON_PATH_PREPEND = "UI\\Emblems\\coin";

        protected const string RANK_FONT = "ShowcardGothic";
        protected const int RANK_LABEL_POS_X = 850;
        protected const int RANK_LABEL_POS_Y = 480;

        protected const string HELP_TEXT_FONT = "CustardParse";
        protected const int HELP_TEXT_POS_X = 220;
        protected const int HELP_TEXT_POS_Y = 560;
        protected const int HELP_TEXT_LENGTH = 67;

        /// <summary>
        /// Create hands this back on every call, so fields such as m_curSel keep their values from
        /// one opening to the next.
        /// </summary>
        private static DialogEmblemSelect s_instance = null;

        protected SignedInGamer m_gamer;
        protected UIWidget m_bkgd = null;
        protected UIWidget m_emblemMask = null;
        protected UILabel m_title = null;
        protected UILabel m_text = null;
        protected TBSFEMenuButton m_confirmLabel = null;
        protected TBSFEMenuButton m_backLabel = null;
        protected UILabel m_rankLabel;
        /// <summary>
        /// Parallel lists with one entry per RankType value, in enum order; RefreshRankCounts
        /// writes entry i from rank count i of the highlighted emblem.
        /// </summary>
        protected List<UILabel> m_rankCounts = new List<UILabel>();
        protected List<UIWidget> m_rankIcons = new List<UIWidget>();

        /// <summary>
        /// Square drawn behind the highlighted icon; HighlightEmblem moves it onto that icon and
        /// hides it when the selection is cleared.
        /// </summary>
        protected UILabel m_selector = null;
        protected UILabel m_helpText = null;

        /// <summary>
        /// Returns the shared dialog, creating it on first use. Each call replaces the gamer,
        /// player index and start position, so Create must come before Start.
        /// </summary>
        public static DialogEmblemSelect Create( SignedInGamer gamer, int emblemIndex )
        {
            if ( s_instance == null )
            {
                s_instance = new DialogEmblemSelect();
            }

            s_instance.m_gamer = gamer;
            // With no gamer the dialog listens to controller 0; the gamepad handlers ignore
            // presses from any other controller.
            s_instance.PlayerIndex = gamer != null ? gamer.PlayerIndex : 0;
            s_instance.m_passedInIndex = emblemIndex;

            return s_instance;
        }

        /// <summary>
        /// Propagates enable state to the arrows and button labels and redraws the highlight when
        /// the dialog comes back from being disabled.
        /// </summary>
        public override bool Enabled 
		{
			get { return base.Enabled ; }
			set 
			{
                bool reappear = false;
                // reappear is set only on a false-to-true change, so re-setting true on an enabled
                // dialog does not redraw anything.
                if( !Enabled )
                {
                    if( value )
                    {
                        reappear = true;
                    }
                }

                // The base value changes first, because HighlightEmblem below does nothing while
                // Enabled is false.
                base.Enabled = value;

                if ( m_upArrow != null ) { m_upArrow.Enabled = value;}
                if ( m_downArrow != null ) { m_downArrow.Enabled = value;}
                if ( m_confirmLabel != null ) { m_confirmLabel.Enabled = value; }
                if ( m_backLabel != null ) { m_backLabel.Enabled = value; }

                // Re-highlighting the current index refreshes the rank counts, moves the selector
                // onto it and marks it selected again. This covers the return from the disabled
                // state that SelectEmblem enters when it opens the rarity dialog.
                if (reappear)
                {
                    HighlightEmblem( m_curSel, false, false );
                }
			}
		}

        /// <summary>
        /// Holds the clearing entry at position 0 plus one icon per emblem, so its count is
        /// EMBLEM_COUNT + 1.
        /// </summary>
        protected List< EmblemIcon > m_emblems = new List< EmblemIcon >( EmblemUtility.EMBLEM_COUNT );

        /// <summary>
        /// List position of the highlighted icon, or -1 when nothing is highlighted.
        /// </summary>
        protected int m_curSel = -1;
        /// <summary>
        /// Game time in seconds when the running animated scroll is due to end; -1 lets the first
        /// scroll start at once.
        /// </summary>
        protected float m_scrollTimeEnd = -1;
        
        /// <summary>
        /// Position to highlight once the current scroll ends, or -1; it is needed because
        /// HighlightEmblem refuses to act while icons are moving.
        /// </summary>
        protected int m_waitingToHighlight = -1;
        /// <summary>
        /// Seconds left before the next directional press is read; each move resets it to
        /// Screen.INPUT_DELAY.
        /// </summary>
        protected float m_inputDelay;
        
        /// <summary>
        /// Inclusive range of list positions in view. It starts as 0..14 and moves five at a time;
        /// the high end is clipped to the last position.
        /// </summary>
        protected int m_lowestIndexOnScreen = 0;
        protected int m_highestIndexOnScreen = 0;
        /// <summary>
        /// Inclusive range of the row that is leaving view. EndScrollEmblems hides it only after
        /// the move ends, so the row stays visible while it slides out.
        /// </summary>
        protected int m_noLongerVisibleLowest = 0;
        protected int m_noLongerVisibleHighest = 0;
        
        /// <summary>
        /// Set by back, by a finished pick and by clearing the emblem; IsDone reports it so the
        /// owner can close the dialog.
        /// </summary>
        protected bool m_bDone = false;

        /// <summary>
        /// True while an animated scroll runs. Update ends it when the first icon stops moving.
        /// </summary>
        protected bool m_scrollingEmblems = false;
        
        /// <summary>
        /// Scroll requests made while a scroll is running, positive for down and negative for up. A
        /// change of direction resets it, and it is capped at two rows either way.
        /// </summary>
        protected int m_emblemScrollsWaiting = 0;

        /// <summary>
        /// Total game time copied in each Update; the scroll timing compares against it.
        /// </summary>
        protected float m_totalGameTime = 0;

        /// <summary>
        /// Last cursor position; DebugDraw boxes it.
        /// </summary>
        protected Vector2 m_lastMouseScreenCoordinates = new Vector2( 0, 0 );

        /// <summary>
        /// Id of the one touch being followed, or -1 when none is; later touches are ignored until
        /// it lifts or TouchReset runs.
        /// </summary>
        protected int m_touchId = -1;

        /// <summary>
        /// Vertical drag distance added up since the last drag-triggered scroll or the end of the
        /// drag.
        /// </summary>
        protected float m_dragDelta = 0;

        /// <summary>
        /// Builds every widget once for the shared instance. None is added to the world here;
        /// AddElements does that on each Start.
        /// </summary>
        protected DialogEmblemSelect() 
		{
            m_bkgd = new UIWidget();
            m_bkgd.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            // The offset is minus half the 1120 by 780 size, which centres the background on the
            // middle of the screen.
            m_bkgd.ClientPosition = new Vector2( -560.0f, -390.0f );
            m_bkgd.ScreenSize = new Vector2( 1120, 780 );
            m_bkgd.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_bkgd.SetSprite("UI/gameover_menu");

            // The mask has the same placement as the background. AddElements adds it after the
            // emblem icons, between them and the title.
            m_emblemMask = new UIWidget();
            m_emblemMask.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_emblemMask.ClientPosition = new Vector2( -560.0f, -390.0f );
            m_emblemMask.ScreenSize = new Vector2( 1120, 780 );
            m_emblemMask.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_emblemMask.SetSprite("UI/EmblemMask");

            m_backLabel = new TBSFEMenuButton( InputManager.GamePadButton.Back );
            m_backLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_backLabel.ClientDock = UIWidget.ClientDockType.BottomLeft;
            m_backLabel.Text = Properties.AllResources.FE_BACK;
            // Worked values: without flags the back label goes at (-155, -105) with a -65 step.
            // With HighRes it goes at ((int)-232.5, (int)-157.5) = (-232, -157) with a -130 step.
            // PhoneRes then adds 25 to both y and step.
            int pos_x = BUTTON_LABEL_POS_X;
            int pos_y = BUTTON_LABEL_POS_Y;
            int pad_y = BUTTON_LABEL_PAD_Y;
            pos_y += 25;
            pad_y += 10;
            if ( MainActivity.HighRes )
            {
                pos_x = ( int )( 1.5f * pos_x );
                pos_y = ( int )( 1.5f * pos_y );
                pad_y *= 2;
            }
            if ( MainActivity.PhoneRes )
            {
                pos_y += 25;
                pad_y += 25;
            }
            m_backLabel.ClientPosition = new Vector2( pos_x, pos_y );
            m_confirmLabel = new TBSFEMenuButton( InputManager.GamePadButton.A );
            m_confirmLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_confirmLabel.ClientDock = UIWidget.ClientDockType.BottomLeft;
            m_confirmLabel.Text = Properties.AllResources.FE_MATCH_SELECT;
            // The confirm label is one step from the back label, for example at (-155, -170) when
            // neither resolution flag is set.
            m_confirmLabel.ClientPosition = new Vector2( pos_x, pos_y + pad_y );

            m_title = new UILabel();
            m_title.FontName = "IGMenuTitle";
            m_title.ScreenPosition = new Vector2( TITLE_X, TITLE_Y );
            m_title.Color = Color.Black;
            m_title.HorizontalAlignment = TextActor.Alignment.Center;
            m_title.AddText( Properties.AllResources.DLG_PICK_EMBLEM );            

            // The font for the rank count labels depends on resolution. PhoneRes is checked last,
            // so it wins when both flags are set.
            String level_font;
			level_font = RANK_FONT;
            
            m_text = new UILabel();
            m_text.ScreenPosition = new Vector2( TEXT_X, TEXT_Y );
			// This label shows the highlighted emblem's text, which HighlightEmblem replaces
			// whenever the highlight moves to a different icon.
			m_text.FontName = "CustordLarge";
            if( MainActivity.HighRes )
            {
                level_font = "CustardTiny";
            }
            if( MainActivity.PhoneRes )
            {
                level_font = "CustardPlayerName";
            }
            m_text.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_text.HorizontalAlignment = TextActor.Alignment.Left;
            m_text.Color = Color.Black;
            m_text.AddText( "Uninitialized m_Text" );

            // The icon list is built once per instance from the emblem counts at that moment.
            // Start refreshes every icon from current data through RefreshEmblemIcon.
            CreateEmblems();

            m_selector = new UILabel();
            // The 97-unit block is a few units larger than the 92-unit icons. Centre alignment
            // lets HighlightEmblem place it by copying the icon's position.
            m_selector.AddImage( "UI\\Emblems\\highlight_block", Color.Black, new Vector2( 97, 97 ) );
            m_selector.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_selector.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_selector.HorizontalAlignment = TextActor.Alignment.Center;
            m_selector.VerticalAlignment = UILabel.VerticalAlignmentType.Center;

            m_upArrow = new UIWidget();
            m_upArrow.SetSprite( ARROW_ACTIVE_SPRITE );
            m_upArrow.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_upArrow.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;                
            m_upArrow.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_upArrow.ScreenPosition = new Vector2( ARROW_X, ARROW_UP_Y );
            m_upArrow.ScreenSize = new Vector2( ARROW_SIZE, ARROW_SIZE );

            m_downArrow = new UIWidget();
            m_downArrow.SetSprite( ARROW_ACTIVE_SPRITE );
            m_downArrow.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_downArrow.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;                
            m_downArrow.ScreenPosition = new Vector2( ARROW_X, ARROW_DOWN_Y );
            // The down arrow uses the same sprite as the up arrow, and its height is negative,
            // unlike the up arrow's.
            m_downArrow.ScreenSize = new Vector2( ARROW_SIZE, -ARROW_SIZE );

            // text for rank numbers
            int temp_RANK_TEXT_OFFSET_X = RANK_TEXT_OFFSET_X;
            if ( MainActivity.PhoneRes )
            {
                temp_RANK_TEXT_OFFSET_X -= 10;
            }
            // One count label and one coin are made per RankType value, so adding a rank adds a
            // coin, and needs a matching coin sprite.
            for ( int i = 0; i < Enum.GetValues( typeof( EmblemUtility.RankType ) ).Length; ++i )
            {
                UILabel rank = new UILabel();
                rank.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                rank.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                rank.ScreenPosition = new Vector2( RANK_POS_X + i * RANK_PAD_X + temp_RANK_TEXT_OFFSET_X, 475 );
                
                rank.FontName = level_font;
                rank.HorizontalAlignment = TextActor.Alignment.Center;
                rank.DropShadowColor = Color.Black;
                m_rankCounts.Add( rank );

                UIWidget icon = new UIWidget();
                icon.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                icon.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
                icon.ScreenPosition = new Vector2( RANK_POS_X + i * RANK_PAD_X, RANK_POS_Y );
                icon.ScreenSize = new Vector2( RANK_SIZE_X, RANK_SIZE_Y );
                icon.SetSprite( RANK_ICON_PATH_PREPEND + i );
                m_rankIcons.Add( icon );
            }

            m_rankLabel = new UILabel();
            m_rankLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_rankLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_rankLabel.HorizontalAlignment = TextActor.Alignment.Right;
            m_rankLabel.ScreenPosition = new Vector2( RANK_LABEL_POS_X, RANK_LABEL_POS_Y );
            String help_font = HELP_TEXT_FONT;
            if ( MainActivity.HighRes )
            {
                help_font = "CustardParseRetina";
            }
            // This later position, (850, 470), is the one that holds. With right alignment, the
            // label ends where the row of coins begins at x 870.
            m_rankLabel.ScreenPosition = new Vector2( RANK_LABEL_POS_X, RANK_LABEL_POS_Y - 10 );
            m_rankLabel.FontName = help_font;
            // The grey tags around the text are handed to the label as part of the string.
            m_rankLabel.AddText( "<grey>" + Properties.AllResources.DLG_RANKS_OWNED + "</grey>" );

            // rarity and acquisition help text
            m_helpText = new UILabel();
            m_helpText.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_helpText.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_helpText.ScreenPosition = new Vector2( HELP_TEXT_POS_X, HELP_TEXT_POS_Y );
            m_helpText.FontName = help_font;
            m_helpText.HorizontalAlignment = TextActor.Alignment.Left;
            m_helpText.Color = Color.Black;
            m_helpText.AddText( Properties.AllResources.DLG_EMBLEM_RARITY_HELP );
        }

        /// <summary>
        /// Fills m_emblems once. The clearing entry goes first, then one icon per emblem number, in
        /// order.
        /// </summary>
        public virtual void CreateEmblems()
        {
            // Emblem number 0 with the last flag set, which GetUnset later reports. SelectEmblem
            // and RefreshRankCounts treat this entry specially.
            EmblemIcon addIcon = new EmblemIcon( (uint)0, EmblemUtility.RankType.Normal, false, true );
            addIcon.SetScreenSize( new Vector2( ICON_SIZE, ICON_SIZE ) );
            m_emblems.Add( addIcon );

            for ( uint i = 0; i < EmblemUtility.EMBLEM_COUNT; ++i )
            {
                // Each icon is built from that emblem's owned rank counts as held in the campaign
                // options at construction time.
                addIcon = new EmblemIcon( i, TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[i] );
                addIcon.SetScreenSize( new Vector2( ICON_SIZE, ICON_SIZE ) );
                m_emblems.Add( addIcon );
            }
        }

        /// <summary>
        /// Prepares the shared dialog for another showing. The order matters: widgets are added
        /// first, then InitializeEmblems puts the icons back at their unscrolled positions, and
        /// only then does InitializeSelector scroll from that base.
        /// </summary>
        public override void Start()
        {
            base.Start();

			// Clears any touch left from the previous showing, so the first new touch is accepted.
			m_touchId = -1;
            AddElements();
            InitializeEmblems();
            InitializeSelector();
            // Starting with a full input delay keeps a direction still held from the previous
            // screen from moving the highlight straight away.
            m_inputDelay = Screen.INPUT_DELAY;

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            SetupInput();

            // Brings every icon in line with current emblem counts and the equipped emblems, then
            // restores its size.
            for ( int i = 0; i < m_emblems.Count; ++i )
            {
                RefreshEmblemIcon( i );
            }

            m_bDone = false;
        }

        /// <summary>
        /// Adds every widget to the UI layer in a fixed order: background, icons, mask, text,
        /// selector, arrows, buttons, coins, count labels, then help text.
        /// </summary>
        protected virtual void AddElements()
        {
            World.Instance.Add( m_bkgd, "UI" );

            for ( int i = 0; i < m_emblems.Count; ++i )
            {
                m_emblems[i].Start( "UI" );
            }

            World.Instance.Add( m_emblemMask, "UI" );
            World.Instance.Add( m_title, "UI" );
            World.Instance.Add( m_text, "UI" );
            World.Instance.Add( m_selector, "UI" );
            World.Instance.Add( m_upArrow, "UI" );
            World.Instance.Add( m_downArrow, "UI" );
            World.Instance.Add( m_confirmLabel, "UI" );
            World.Instance.Add( m_backLabel, "UI" );

            for ( int i = 0; i < m_rankIcons.Count; ++i )
            {
                World.Instance.Add( m_rankIcons[i], "UI" );
                World.Instance.Add( m_rankCounts[i], "UI" );
            }
            World.Instance.Add( m_rankLabel, "UI" );

            World.Instance.Add( m_helpText, "UI" );
        }

        /// <summary>
        /// Puts every icon back in its unscrolled cell and shows only the first three rows. Because
        /// the instance is reused, this also removes scroll offsets left from an earlier showing.
        /// </summary>
        private void InitializeEmblems()
        {
            // The value is 15, the number of icons in three rows of five; positions 0 to 14 are
            // visible and the rest hidden.
            int locked_start = RANK_TEXT_OFFSET_Y;
            for ( int i = 0; i < m_emblems.Count; ++i )
            {
                // Column is i % 5 and row is i / 5; for example position 12 goes to column 2, row
                // 2.
                m_emblems[ i ].SetScreenPosition( new Vector2( ICON_MIN_X + ICON_WIDTH * ( i % ICON_COLUMNS_ONSCREEN ), ICON_MIN_Y + ICON_HEIGHT * ( i / ICON_COLUMNS_ONSCREEN ) ) );
                m_emblems[ i ].SetVisible( i < locked_start );
            }
        }

        /// <summary>
        /// Resets the view to the top with the up arrow off, then scrolls instantly down to the
        /// start row and highlights the start position.
        /// </summary>
        private void InitializeSelector()
        {
            m_lowestIndexOnScreen = 0;
            // Three rows of five gives 0..14 as the first visible range.
            m_highestIndexOnScreen = 3 * ICON_COLUMNS_ONSCREEN - 1;

            m_upArrow.Enabled = false;
            m_upArrow.Color = Color.Gray;
            m_downArrow.Enabled = true;
            m_downArrow.Color = Color.White;           

            // Giving m_curSel a valid index first means HighlightEmblem sees a change and clears
            // icon 0's selected mark. It also rewrites the description text for the start
            // position.
            if ( m_passedInIndex != 0 ) 
            {
                m_curSel = 0;
            }

            // One instant scroll per row above the start position. For example, start position 17
            // is in row 3, so three scrolls run and the view becomes 15..29. Only the last scroll
            // carries 17 as the pending highlight.
            for ( int i = m_passedInIndex / ICON_COLUMNS_ONSCREEN, j = 0; j < i; ++j )
            {
                ScrollEmblems( 1, j == i - 1 ? m_passedInIndex : -1, true );
            }

            HighlightEmblem( m_passedInIndex, false, false );
        }

        /// <summary>
        /// A and X pick, Back and Start close, and the cancel key, Escape, Space and Enter do the
        /// same from a keyboard. StopInput must remove exactly these bindings.
        /// </summary>
        private void SetupInput()
        {
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Back, OnBackButtonDown, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.A, OnSelectButtonDown, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Start, OnBackButtonDown, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.X, OnSelectButtonDown, this );

            InputManager.Instance.AssignOnKeyDownDelegate( TBSOptionsCampaign.Instance.Key_Cancel, OnBackKeyDown, this );

            // Debug Keys
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Escape, OnBackKeyDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Space, OnSelectKeyDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Enter, OnSelectKeyDown, this );
        }

        /// <summary>
        /// Picks the highlighted icon, but only for presses from this dialog's player and only when
        /// something is highlighted.
        /// </summary>
        private void OnSelectButtonDown( Object o, InputManager.GamePadButton b, int controllerIndex )
        {
            if ( Enabled )
            {
                if ( controllerIndex != ( int )PlayerIndex )
                {
                    return;
                }
                if ( m_curSel >= 0 && m_curSel < m_emblems.Count )
                {
                    SelectEmblem( m_curSel );
                }
            }
        }

        /// <summary>
        /// Keyboard picks skip the controller check that the gamepad handler makes.
        /// </summary>
        private void OnSelectKeyDown( Object o, Keys k )
        {
            if ( Enabled && m_curSel >= 0 && m_curSel < m_emblems.Count )
            {
                SelectEmblem( m_curSel );
            }
        }

        /// <summary>
        /// Closes without a pick. The owner sees this through IsDone on its next check.
        /// </summary>
        private void OnBackButtonDown( Object o, InputManager.GamePadButton b, int controllerIndex )
        {
            if ( Enabled )
            {
                if ( controllerIndex != ( int )PlayerIndex )
                {
                    return;
                }
                m_bDone = true;
            }
        }

        private void OnBackKeyDown( Object o, Keys k )
        {
            if ( Enabled )
            {
                m_bDone = true;
            }
        }
   
        /// <summary>
        /// Left clicks are tested in order: back label, confirm label, the highlighted icon, up
        /// arrow, then down arrow. The first match wins, so a hit on a label overlapping an icon
        /// counts as the label. Any right click closes the dialog.
        /// </summary>
        public override bool MouseDownEvent( Vector2 screenCoordinates, InputManager.MouseButton button )
        {
            if ( Enabled )
            {
                if ( button == InputManager.MouseButton.Left )
                {
                    BoundingBox2D bboxBack = m_backLabel.ResolutionAdjustedScreenBoundingBox;
                    if ( bboxBack.Contains( screenCoordinates ) )
                    {
                        OnBackKeyDown( this, Keys.Escape );
                        return true;
                    }

                    BoundingBox2D bboxConfirm = m_confirmLabel.ResolutionAdjustedScreenBoundingBox;
                    if ( bboxConfirm.Contains( screenCoordinates ) && m_curSel >= 0 && m_curSel < m_emblems.Count )
                    {
                        SelectEmblem( m_curSel );
                        return true;
                    }

                    // A click picks an icon only if it is already highlighted. MouseMotionEvent
                    // highlights the icon under the cursor first, so pointing and clicking selects
                    // the icon that was pointed at.
                    if ( m_curSel >= 0 && m_curSel < m_emblems.Count )
                    {
                        BoundingBox2D bboxEmblem = m_emblems[ m_curSel ].m_emblemIcon.ResolutionAdjustedScreenBoundingBox;
                        if ( bboxEmblem.Contains( screenCoordinates ) )
                        {
                            SelectEmblem( m_curSel );
                            return true;
                        }
                    }

                    if ( m_upArrow.Enabled )
                    {
                        BoundingBox2D bboxUp = m_upArrow.ResolutionAdjustedScreenBoundingBox;
                        if ( bboxUp.Contains( screenCoordinates ) )
                        {
                            SelectArrow( true );
                            return true;
                        }
                    }

                    if ( m_downArrow.Enabled )
                    {
                        BoundingBox2D bboxDown = m_downArrow.ResolutionAdjustedScreenBoundingBox;
                        if ( bboxDown.Contains( screenCoordinates ) )
                        {
                            SelectArrow( false );
                            return true;
                        }
                    }
                }
                else if ( button == InputManager.MouseButton.Right )
                {
                    OnBackKeyDown( this, Keys.Escape );
                    return true;
                }

                // Clicks on nothing in particular go to the base dialog.
                return base.MouseDownEvent( screenCoordinates, button );
            }

            return false;
        }

        /// <summary>
        /// Highlights the first icon under the cursor. HighlightEmblem ignores hidden icons and
        /// icons in the middle of a scroll. Hovering over an enabled arrow is reported as handled
        /// without any other effect.
        /// </summary>
        public override bool MouseMotionEvent( Vector2 screenCoordinates )
        {
            if ( Enabled )
            {
                m_lastMouseScreenCoordinates = screenCoordinates;

                for ( int i = 0; i < m_emblems.Count; ++i )
                {
                    BoundingBox2D bboxEmblem = m_emblems[ i ].m_emblemIcon.ResolutionAdjustedScreenBoundingBox;
                    if ( bboxEmblem.Contains( screenCoordinates ) )
                    {
                        HighlightEmblem( i, true, false );
                        return true;
                    }
                }
                if ( m_upArrow.Enabled )
                {
                    BoundingBox2D bboxUp = m_upArrow.ResolutionAdjustedScreenBoundingBox;
                    if ( bboxUp.Contains( screenCoordinates ) )
                    {
                        return true;
                    }
                }
                if ( m_downArrow.Enabled )
                {
                    BoundingBox2D bboxDown = m_downArrow.ResolutionAdjustedScreenBoundingBox;
                    if ( bboxDown.Contains( screenCoordinates ) )
                    {
                        return true;
                    }
                }

                return base.MouseMotionEvent( screenCoordinates );
            }

            return false;
        }

        /// <summary>
        /// Wheel up scrolls one row up and wheel down one row down. A delta of zero does nothing
        /// here.
        /// </summary>
        public override bool MouseWheelEvent( int scrollValue, int delta )
        {
            if ( Enabled )
            {
                if ( delta > 0 )
                {
                    ScrollEmblems( -1 );
                }
                else if ( delta < 0 )
                {
                    ScrollEmblems( 1 );
                }
            }

	        // The event is passed to the base dialog whether or not a scroll happened.
	        return base.MouseWheelEvent( scrollValue, delta );
        }

        /// <summary>
        /// Follows only the first touch. Touching down counts as hovering, so it highlights the
        /// icon under the finger.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
			if (m_touchId != -1)
			{
				return false; // Don't wait on multiple things, just the first thing we clicked on
			}

            if (Enabled) 
			{   
				m_touchId = id;
                return MouseMotionEvent(screenCoordinates);
            }

            return false;
        }
		
		public override void TouchReset()
		{
			base.TouchReset();
			
			m_touchId = -1;
		}
		
		/// <summary>
		/// Moves the highlight only for the touch being followed.
		/// </summary>
		public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
		{
            return (Enabled) && (m_touchId == id) &&
                MouseMotionEvent(screenCoordinates);
        }

		/// <summary>
		/// On lifting the followed touch, tests the back label, confirm label and arrows. Lifting
		/// on an icon does nothing more than the highlight already given by touch down and motion,
		/// so a pick by touch needs the confirm label.
		/// </summary>
		public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
		{
			if (m_touchId == id)
			{
				m_touchId = -1;

                if (Enabled) 
				{   
				    BoundingBox2D bboxBack = m_backLabel.ResolutionAdjustedScreenBoundingBox;
                    if ( bboxBack.Contains( screenCoordinates ) )
                    {
                        OnBackKeyDown( this, Keys.Escape );
                        return true;
                    }

                    BoundingBox2D bboxConfirm = m_confirmLabel.ResolutionAdjustedScreenBoundingBox;
                    if ( bboxConfirm.Contains( screenCoordinates ) && m_curSel >= 0 && m_curSel < m_emblems.Count )
                    {
                        SelectEmblem( m_curSel );
                        return true;
                    }

                    if ( m_upArrow.Enabled )
                    {
                        BoundingBox2D bboxUp = m_upArrow.ResolutionAdjustedScreenBoundingBox;
                        if ( bboxUp.Contains( screenCoordinates ) )
                        {
                            SelectArrow( true );
                            return true;
                        }
                    }

                    if ( m_downArrow.Enabled )
                    {
                        BoundingBox2D bboxDown = m_downArrow.ResolutionAdjustedScreenBoundingBox;
                        if ( bboxDown.Contains( screenCoordinates ) )
                        {
                            SelectArrow( false );
                            return true;
                        }
                    }
                }
			}
			
			return false;
		}

		/// <summary>
		/// Only the first touch of a gesture counts. A drag adds up vertical movement, and DragDone
		/// clears it so the next drag starts from zero.
		/// </summary>
		public override bool TouchGestureEvent(GestureManager.Touch[] touches)
		{
			if (touches.Length > 0)
			{
				if (touches[0].type == GestureManager.Touch.Type.Drag)
				{
					m_dragDelta += touches[0].curPos.Y - touches[0].lastPos.Y;
					// The threshold is twice GestureManager.DragLength. If DragLength is 20,
					// dragging up 41 units gives -41 and scrolls down one row, so the list follows
					// the finger. Dragging down 41 scrolls up.
					if (m_dragDelta < -GestureManager.DragLength * 2.0f)
					{
						m_dragDelta = 0.0f;
						ScrollEmblems(1);
					}
					else if (m_dragDelta > GestureManager.DragLength * 2.0f)
					{
						m_dragDelta = 0.0f;
						ScrollEmblems(-1);
					}
					
					return true;
				}
				else if (touches[0].type == GestureManager.Touch.Type.DragDone)
				{
					m_dragDelta = 0.0f;
					return true;
				}
			}
			
			return false;
		}

        /// <summary>
        /// Moves the highlight by one cell for left and right and by one row for up and down, with
        /// at most one direction read per delay period.
        /// </summary>
        private void ProcessDirectionalInput( GameTime aTime )
        {
            if ( Enabled )
            {
                float delta_time = ( float )aTime.ElapsedGameTime.TotalSeconds;

                // The delay counts down on every update while it is non-negative, so after each
                // move the next press is read only once it has expired.
                if ( m_inputDelay >= 0.0f )
                {
                    m_inputDelay -= delta_time;
                    return;
                }

                // Reads whichever controller Screen reports first, not the player index that the
                // button handlers check.
                PlayerIndex controllerIndex = Screen.GetFirstController();
                if ( Screen.IsPressingUp( controllerIndex ) )
                {
                    if ( m_curSel - ICON_COLUMNS_ONSCREEN >= 0 )
                    {
                        MoveSelection( -ICON_COLUMNS_ONSCREEN );
                    }
                }
                else if ( Screen.IsPressingDown( controllerIndex ) )
                {
                    // Down is allowed unless the last row is in view and the highlight is already
                    // on that partial row. With 33 entries the last row starts at 33 - 3 = 30, so
                    // 27 moves on to 32 while 31 stays put. A move past the end is clamped by
                    // MoveSelection.
                    if ( m_highestIndexOnScreen != m_emblems.Count - 1 || m_curSel < m_emblems.Count - m_emblems.Count % ICON_COLUMNS_ONSCREEN )
                    {
                        MoveSelection( ICON_COLUMNS_ONSCREEN );
                    }
                }
                else if ( Screen.IsPressingLeft( controllerIndex ) )
                {
                    MoveSelection( -1 );
                }
                else if ( Screen.IsPressingRight( controllerIndex ) )
                {
                    MoveSelection( 1 );
                }
            }
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        /// <summary>
        /// Does nothing while disabled, so scroll animations and directional input pause while
        /// another dialog has disabled this one.
        /// </summary>
        public override void Update( GameTime aTime )
        {
            if ( Enabled )
            {
                base.Update( aTime );
                m_totalGameTime = ( float )aTime.TotalGameTime.TotalSeconds;

                ProcessDirectionalInput( aTime );

                // The first icon stands in for all of them, since every icon receives the same
                // move with the same duration.
                if ( m_scrollingEmblems && m_emblems.Count > 0 && !m_emblems[ 0 ].InMoveTo() )
                {
                    EndScrollEmblems();
                }

                // The debug boxes are drawn on every enabled update.
                DebugDraw();
            }
        }

        /// <summary>
        /// Clamps the target to 0..Count-1; for example -1 from position 0 stays 0. A target
        /// outside the visible range starts a one-row scroll that carries it as the pending
        /// highlight; otherwise it is highlighted at once with a sound.
        /// </summary>
        private void MoveSelection( int selectionChange )
        {
            m_inputDelay = Screen.INPUT_DELAY;
            int newSelection = m_curSel + selectionChange;
            if ( newSelection < 0 )
            {
                newSelection = 0;
            }
            else if ( newSelection > m_emblems.Count - 1 )
            {
                newSelection = m_emblems.Count - 1;
            }

            if ( newSelection > m_highestIndexOnScreen )
            {
                ScrollEmblems( 1, newSelection );
            }
            else if ( newSelection < m_lowestIndexOnScreen )
            {
                ScrollEmblems( -1, newSelection );
            }
            else
            {
                HighlightEmblem( newSelection, true, false );
            }
        }

        /// <summary>
        /// Each arrow press scrolls one row without changing the highlight directly; ScrollEmblems
        /// works out which icon to highlight afterwards.
        /// </summary>
        private void SelectArrow( bool upArrow )
        {
            if ( upArrow )
            {
                ScrollEmblems( -1 );
            }
            else
            {
                ScrollEmblems( 1 );
            }
        }

        /// <summary>
        /// Moves the highlight to emblemIndex or clears it when unselect is true. Requests for an
        /// out-of-range or hidden icon, or any request made during an animated scroll, are dropped,
        /// which is why scrolls pass their target through m_waitingToHighlight.
        /// </summary>
        private void HighlightEmblem( int emblemIndex, bool bPlaySound, bool unselect )
        {
            if ( Enabled )
            {
                if ( emblemIndex < 0 || emblemIndex >= m_emblems.Count || !m_emblems[ emblemIndex ].GetVisible() || m_scrollingEmblems )
                {
                    return;
                }

                if ( unselect )
                {
                    m_selector.Visible = false;
                    if ( m_curSel > -1 )
                    {
                        m_emblems[ m_curSel ].SetSelected( false );
                    }
                    m_curSel = -1;
                }
                else
                {
                    // Rank counts and selector position are updated even when the index does not
                    // change, which is what the Enabled setter relies on.
                    RefreshRankCounts( emblemIndex );

                    m_selector.Visible = true;
                    m_selector.ScreenPosition = m_emblems[ emblemIndex ].GetScreenPosition();

                    // Re-highlighting the same icon stops here, so no sound plays and the
                    // description text is not rewritten.
                    if ( emblemIndex == m_curSel )
                    {
                        m_emblems[ m_curSel ].SetSelected( true );
                        return;
                    }

                    bPlaySound = bPlaySound && !( m_curSel == emblemIndex );
                    if ( bPlaySound )
                    {
                        World.Instance.SoundManager.PlayInGameSound( SELECT_SOUND, null );
                    }

                    // The old icon loses its selected mark before the new one gets it, so only one
                    // icon is marked at a time.
                    if ( m_curSel > -1 )
                    {
                        m_emblems[ m_curSel ].SetSelected( false );
                    }
                    m_curSel = emblemIndex;
                    m_emblems[ m_curSel ].SetSelected( true );

                    // The label is cleared first so the new text replaces the old instead of being
                    // added after it.
                    m_text.Clear();
                    m_text.AddText( m_emblems[ m_curSel ].GetEmblemText( false ) );
                }
            }
        }

        /// <summary>
        /// Handles a pick by list position. The clearing entry unequips and closes, and a locked
        /// icon is ignored. An emblem owning more than one rank opens the rarity dialog and
        /// disables this one; otherwise the highest owned rank is equipped directly.
        /// </summary>
        protected virtual void SelectEmblem( int emblemIndex )
        {
            if ( Enabled )
            {
                if ( m_emblems[ emblemIndex ].GetUnset() )
                {
                    m_bDone = true;
                    ( World.Instance.GameManager.GetScreen( "ProfileOverview" ) as ScreenProfileOverview ).UnequipEmblemSelection();
                    return;
                }
                if ( m_emblems[ emblemIndex ].GetLocked() )
                {
                    return;
                }

                // validate special emblem ranks
                if ( m_emblems[ emblemIndex ].GetEmblemNum() == EmblemIcon.SPECIAL_ICON_NUM )
                {
                    EmblemUtility.EmblemData.VerifySpecialEmblemRankCounts( TBSOptionsCampaign.Instance.Emblems );
                }

                // multi rank select
                if ( EmblemUtility.EmblemItem.HasMoreThanOneRank( TBSOptionsCampaign.Instance.Emblems.EmblemCounts[ m_emblems[ emblemIndex ].GetEmblemNum() ] ) )
                {
                    // Disabling through the Enabled setter also disables the arrows and buttons.
                    // Setting it back to true later redraws the highlight.
                    World.Instance.GameManager.AddDialog( new DialogEmblemRaritySelect( ( int )m_emblems[ emblemIndex ].GetEmblemNum() ) );
                    Enabled = false;
                    return;
                }
                // The first argument is the emblem number from GetEmblemNum, not the list
                // position.
                ReceiveEmblemRaritySelect( ( int )m_emblems[ emblemIndex ].GetEmblemNum(),
                    ( int )TBSOptionsCampaign.Instance.Emblems.EmblemCounts[ m_emblems[ emblemIndex ].GetEmblemNum() ].GetHighestRank() );
            }
        }

        /// <summary>
        /// Fills the count labels for the emblem at list position emblemIndex. Counts above zero
        /// are drawn white and zero counts dim grey. The clearing entry shows 0 in grey for every
        /// rank.
        /// </summary>
        public virtual void RefreshRankCounts( int emblemIndex )
        {
            for ( int i = 0; i < m_rankCounts.Count; ++i )
            {
                if ( m_emblems[ emblemIndex ].GetUnset() )
                {
                    m_rankCounts[ i ].Color = Color.DimGray;
                    m_rankCounts[ i ].ReplaceFirstText( "0" );
                    continue;
                }

                // The count table is indexed by emblem number, so list position k+1 reads emblem
                // k's counts.
                int rankCount = TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[ m_emblems[ emblemIndex ].GetEmblemNum() ].m_rankCount[ i ];
                m_rankCounts[ i ].Color = ( rankCount > 0 ) ? Color.White : Color.DimGray;
                m_rankCounts[ i ].ReplaceFirstText( rankCount.ToString() );
            }
        }

        /// <summary>
        /// Rebuilds one icon from its emblem's counts and the equipped emblems, then puts the icon
        /// back to ICON_SIZE.
        /// </summary>
        public virtual void RefreshEmblemIcon( int emblemIndex )
        {
            m_emblems[ emblemIndex ].RefreshEmblemIcon( TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[ m_emblems[ emblemIndex ].GetEmblemNum() ],
                TBSOptionsCampaign.Instance.EquippedEmblems.Emblems );
            m_emblems[ emblemIndex ].SetScreenSize( new Vector2( ICON_SIZE, ICON_SIZE ) );
        }

        /// <summary>
        /// Equips the given emblem number at the given rank on the ProfileOverview screen, awards
        /// the achievement when the rank is gold, and closes this dialog.
        /// </summary>
        public void ReceiveEmblemRaritySelect( int emblemIndex, int rank, bool unset = false ) 
        {            
            ( World.Instance.GameManager.GetScreen( "ProfileOverview" ) as ScreenProfileOverview ).ReceiveEmblemSelection( ( uint )emblemIndex, ( EmblemUtility.RankType )rank, unset );
            
            if ( rank == ( int )EmblemUtility.RankType.Gold )
            {
                AchievementManager.Instance.AwardAchievement( AchievementType.UPGRADE_TO_GOLD_EMBLEM );
            }

            m_bDone = true;
        }

        /// <summary>
        /// Scroll by rows with no pending highlight of its own.
        /// </summary>
        private void ScrollEmblems( int rowShift )
        {
            ScrollEmblems( rowShift, -1, false );
        }
        
        private void ScrollEmblems( int rowShift, int newSelection )
        {
            ScrollEmblems( rowShift, newSelection, false );
        }

        /// <summary>
        /// Moves the view by rowShift rows; every caller in this class passes 1 or -1. The entering
        /// row is shown now and the leaving row is hidden when the move ends. If a scroll is
        /// running or has only just ended, the request is queued instead. The arrows are updated in
        /// both cases.
        /// </summary>
        private void ScrollEmblems( int rowShift, int newSelection, bool scrollInstantly )
        {
            int newLowest = 0;
            int newHighest = 0;
            int startScrollIn = 0;
            int endScrollIn = 0;

            // A scroll in a direction that is already at its end is dropped, including any
            // newSelection it carries, and the arrows are left as they are.
            if ( ( rowShift > 0 && m_highestIndexOnScreen < m_emblems.Count - 1 ) || 
                 ( rowShift < 0 && m_lowestIndexOnScreen > 0 ) )
            {
                if ( !m_scrollingEmblems && m_totalGameTime > m_scrollTimeEnd + EMBLEM_SCROLL_INPUT_DELAY )
                {
                    // Scrolling down from 0..14 with 33 entries gives 5..19. Scrolling up from
                    // 20..32 gives max(15, 0) = 15 and 32 - 32 % 5 - 1 = 29. Going up therefore
                    // drops the bottom row even when it is partial.
                    newLowest = Math.Max( m_lowestIndexOnScreen + rowShift * ICON_COLUMNS_ONSCREEN, 0 );
                    newHighest = rowShift > 0 ?
                        Math.Min( m_highestIndexOnScreen + rowShift * ICON_COLUMNS_ONSCREEN, m_emblems.Count - 1 ) : 
                        m_highestIndexOnScreen - m_highestIndexOnScreen % ICON_COLUMNS_ONSCREEN - 1;

                    // Entering row: down from 0..14 it is 15..19, and up from 20..32 it is 15..19
                    // again.
                    startScrollIn = rowShift > 0 ? m_highestIndexOnScreen + 1 : newLowest;
                    endScrollIn = rowShift > 0 ? newHighest : m_lowestIndexOnScreen - 1;

                    // Leaving row: the old top row 0..4 when going down, and the old bottom row,
                    // such as 30..32, when going up.
                    m_noLongerVisibleLowest = rowShift > 0 ? m_lowestIndexOnScreen : m_highestIndexOnScreen - m_highestIndexOnScreen % ICON_COLUMNS_ONSCREEN;
                    m_noLongerVisibleHighest = rowShift > 0 ? m_lowestIndexOnScreen + ICON_COLUMNS_ONSCREEN - 1: m_highestIndexOnScreen;

                    for ( int i = startScrollIn; i <= endScrollIn; ++i )
                    {
                        m_emblems[ i ].SetVisible( true );
                    }

                    // A highlight that would leave the view moves five places with the scroll, so
                    // it stays in the same screen row. It is clamped to 0..Count, and
                    // HighlightEmblem drops any out-of-range value. If nothing is highlighted
                    // (-1), the result is 4.
                    if ( m_curSel < newLowest )
                    {
                        m_waitingToHighlight = MathUtil.Clamp( m_curSel + 5, 0, m_emblems.Count );
                    }
                    else if ( m_curSel > newHighest )
                    {
                        m_waitingToHighlight = MathUtil.Clamp( m_curSel - 5, 0, m_emblems.Count );
                    }
                    else
                    {
                        m_waitingToHighlight = MathUtil.Clamp( m_curSel, 0, m_emblems.Count );
                    }

                    m_highestIndexOnScreen = newHighest;
                    m_lowestIndexOnScreen = newLowest;

                    // An explicit target from MoveSelection or InitializeSelector replaces the
                    // highlight worked out above.
                    if ( newSelection > -1 )
                    {
                        m_waitingToHighlight = newSelection;
                    }

                    // The instant form moves every icon at once and finishes straight away.
                    // InitializeSelector relies on this to reach the start row in one frame.
                    if ( scrollInstantly )
                    {
                        for ( int i = 0; i < m_emblems.Count; ++i )
                        {
                            m_emblems[ i ].SetScreenPositionRelative( new Vector2( 0, -rowShift * ICON_HEIGHT ) );
                        }

                        EndScrollEmblems();
                    }
                    else
                    {
                        // The end time is recorded so the next scroll waits for it plus
                        // EMBLEM_SCROLL_INPUT_DELAY.
                        m_scrollingEmblems = true;
                        m_scrollTimeEnd = m_totalGameTime + EMBLEM_SCROLL_DURATION;

                        for ( int i = 0; i < m_emblems.Count; ++i )
                        {
                            m_emblems[ i ].MoveToRelative( new Vector2( 0, -rowShift * ICON_HEIGHT ), EMBLEM_SCROLL_DURATION, true );
                        }
                    }
                }
                else
                {
                    // While busy, a request in the opposite direction first cancels the queued
                    // ones. Requests keep adding up to two rows, and a queued request does not
                    // keep its newSelection.
                    if ( ( rowShift > 0 && m_emblemScrollsWaiting < 0 ) || 
                         ( rowShift < 0 && m_emblemScrollsWaiting > 0 ) )
                    {
                        m_emblemScrollsWaiting = 0;
                    }

                    m_emblemScrollsWaiting += rowShift;

                    if ( m_emblemScrollsWaiting > 2 )
                    {
                        m_emblemScrollsWaiting = 2;
                    }
                    else if ( m_emblemScrollsWaiting < -2 )
                    {
                        m_emblemScrollsWaiting = -2;
                    }
                }

                // The arrows are enabled only while there are rows beyond the view in their
                // direction. Disabled arrows are greyed, and the mouse and touch handlers skip
                // them.
                m_upArrow.Enabled = m_lowestIndexOnScreen > 0;
                m_upArrow.Color = m_upArrow.Enabled ? Color.White : Color.Gray;

                m_downArrow.Enabled = m_highestIndexOnScreen < m_emblems.Count - 1;
                m_downArrow.Color = m_downArrow.Enabled ? Color.White : Color.Gray;
            }
        }

        /// <summary>
        /// Finishes a scroll: hides the row that left, starts one queued scroll if there is room in
        /// its direction, and applies the pending highlight.
        /// </summary>
        private void EndScrollEmblems()
        {
            // The flag is cleared first, so the follow-up ScrollEmblems and HighlightEmblem calls
            // below are not turned away as busy.
            m_scrollingEmblems = false;

            int tempHighlightIndex = -1;
            if ( m_waitingToHighlight > -1 )
            {
                tempHighlightIndex = m_waitingToHighlight;
                m_waitingToHighlight = -1;
            }

            // The leaving row stays visible through the whole slide and is hidden only here.
            for ( int i = m_noLongerVisibleLowest; i <= m_noLongerVisibleHighest; ++i )
            {
                m_emblems[ i ].SetVisible( false );
            }

            // Each queued step moves the count one toward zero and runs the next scroll through
            // ScrollEmblems' usual checks. Reaching the end of the list discards the rest of the
            // queue.
            if ( m_emblemScrollsWaiting != 0 )
            {
                if ( m_emblemScrollsWaiting < 0 )
                {
                    if ( m_lowestIndexOnScreen > 0 )
                    {
                        m_emblemScrollsWaiting++;
                        ScrollEmblems( -1 );
                    }
                    else
                    {
                        m_emblemScrollsWaiting = 0;
                    }
                }
                else
                {
                    if ( m_highestIndexOnScreen < m_emblems.Count - 1 )
                    {
                        m_emblemScrollsWaiting--;
                        ScrollEmblems( 1 );
                    }
                    else
                    {
                        m_emblemScrollsWaiting = 0;
                    }
                }
            }

            // If a queued scroll has just started an animated move, this highlight is dropped as
            // busy, and that scroll's own pending highlight is applied when it ends.
            if ( tempHighlightIndex > -1 )
            {
                HighlightEmblem( tempHighlightIndex, false, false );
            }
        }

        /// <summary>
        /// Draws magenta outlines in world space around a 16-unit square at the cursor, around both
        /// arrows' hit boxes and around every icon's hit box.
        /// </summary>
        protected void DebugDraw()
        {
            Overlay.Instance.DrawBox2DLines( Overlay.Channel.FRONT,
                World.Instance.Camera.ScreenToWorld( m_lastMouseScreenCoordinates + new Vector2( -8.0f, -8.0f ) ),
                World.Instance.Camera.ScreenToWorld( m_lastMouseScreenCoordinates + new Vector2( 8.0f, 8.0f ) ),
                Color.Magenta );

            Overlay.Instance.DrawBox2DLines( Overlay.Channel.FRONT,
                World.Instance.Camera.ScreenToWorld( m_upArrow.ResolutionAdjustedScreenBoundingBox.Min ),
                World.Instance.Camera.ScreenToWorld( m_upArrow.ResolutionAdjustedScreenBoundingBox.Max ),
                Color.Magenta );

            Overlay.Instance.DrawBox2DLines( Overlay.Channel.FRONT,
                World.Instance.Camera.ScreenToWorld( m_downArrow.ResolutionAdjustedScreenBoundingBox.Min ),
                World.Instance.Camera.ScreenToWorld( m_downArrow.ResolutionAdjustedScreenBoundingBox.Max ),
                Color.Magenta );

            for ( int i = 0; i < m_emblems.Count; ++i )
            {   
                Overlay.Instance.DrawBox2DLines( Overlay.Channel.FRONT,
                    World.Instance.Camera.ScreenToWorld( m_emblems[ i ].m_emblemIcon.ResolutionAdjustedScreenBoundingBox.Min ),
                    World.Instance.Camera.ScreenToWorld( m_emblems[ i ].m_emblemIcon.ResolutionAdjustedScreenBoundingBox.Max ),
                    Color.Magenta );
            }
        }

        /// <summary>
        /// Undoes Start: clears queued scrolls, removes the widgets and unbinds input, leaving the
        /// shared instance ready for its next Start.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            m_emblemScrollsWaiting = 0;
            RemoveElements();
            StopInput();
        }

        /// <summary>
        /// Removes every widget that AddElements added; the icons are stopped through their own
        /// Stop.
        /// </summary>
        protected virtual void RemoveElements()
        {
            World.Instance.Remove( m_title );
            for ( int i = 0; i < m_emblems.Count; ++i )
            {
                m_emblems[i].Stop();
            }
            World.Instance.Remove( m_emblemMask );
            World.Instance.Remove( m_bkgd );
            World.Instance.Remove( m_text );
            World.Instance.Remove( m_selector );
            World.Instance.Remove( m_upArrow );
            World.Instance.Remove( m_downArrow );

            World.Instance.Remove( m_confirmLabel );
            World.Instance.Remove( m_backLabel );

            for ( int i = 0; i < m_rankIcons.Count; ++i )
            {
                World.Instance.Remove( m_rankIcons[ i ] );
                World.Instance.Remove( m_rankCounts[ i ] );
            }
            World.Instance.Remove( m_rankLabel );

            World.Instance.Remove( m_helpText );
        }

        /// <summary>
        /// Removes exactly the bindings made by SetupInput, so a later Start does not bind the
        /// handlers twice.
        /// </summary>
        private void StopInput()
        {
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Back, OnBackButtonDown, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.A, OnSelectButtonDown, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Start, OnBackButtonDown, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.X, OnSelectButtonDown, this );

            InputManager.Instance.RemoveOnKeyDownDelegate( TBSOptionsCampaign.Instance.Key_Cancel, OnBackKeyDown, this );

            // Debug Keys
            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Escape, OnBackKeyDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Space, OnSelectKeyDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Enter, OnSelectKeyDown, this );
        }
    }
}
