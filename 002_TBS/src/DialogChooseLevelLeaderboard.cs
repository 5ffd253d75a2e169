/*
 * A reused dialog that shows a scrolling list of level names plus a Back button, letting the
 * player open one level's leaderboard. Start registers gamepad and keyboard handlers and adds the
 * list and title to the world. Stop removes exactly those registrations and actors, so the two
 * methods must stay in step. Controller, key, mouse and touch input all end in Select, which maps
 * the list's selected index to a leaderboard type through DialogLeaderboards.GetTypeFromMapIdx, or
 * in Cancel, which sets the flag IsDone reports. The order of the AddItem calls therefore decides
 * which map index each row stands for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Util;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;
using TBS.Properties;
using Microsoft.Xna.Framework.Input;

namespace TBS
{
    // Dialog to select a level for leaderboard viewing.
    public class DialogChooseLevelLeaderboard : Dialog
    {
        /// <summary>
        /// The shared instance; later Create calls only change PlayerIndex, so the widgets built in
        /// the constructor are reused.
        /// </summary>
        static DialogChooseLevelLeaderboard s_instance;

        /// <summary>
        /// Each row is a level label, and a row's position in the list is the map index Select
        /// passes to the leaderboard lookup.
        /// </summary>
        ScrollingListBox m_levels;

        UILabel m_title;
        TBSFEMenuButton m_back;

        /// <summary>
        /// Cleared by Start, set only by Cancel, and returned by IsDone.
        /// </summary>
        bool m_bDone;

        public static DialogChooseLevelLeaderboard Create( PlayerIndex playerIndex )
        {
            if ( s_instance == null )
            {
                s_instance = new DialogChooseLevelLeaderboard();
            }

            s_instance.PlayerIndex = playerIndex;
            return s_instance;
        }

        private DialogChooseLevelLeaderboard()
        {
            m_levels = new ScrollingListBox();
            m_levels.Color_Selected = TBSGameManager.DlgText_Selected;
            m_levels.Color_Unselected = TBSGameManager.DlgText_Normal;
            m_levels.Color_Disabled = TBSGameManager.DlgText_Disabled;
            m_levels.DropShadow_Selected = TBSGameManager.DlgDrpShdw_Highlight;
            m_levels.DropShadow_Unselected = TBSGameManager.DlgDrpShdw_Normal;
            m_levels.FontName = "ShowcardGothicUIBigger";
            m_levels.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.MiddleCenter;
            m_levels.ScrollBarEnabled = true;

            m_title = new UILabel();
            m_title.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            m_title.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.MiddleCenter;
            m_title.Color = TBSGameManager.DlgText_Normal;
            m_title.FontName = "IGMenuTitle";
            m_title.AddText( AllResources.DLG_PAUSE_LEADERBOARDS );

            m_back = new TBSFEMenuButton( InputManager.GamePadButton.B );
            m_back.HasFrame = false;
            m_back.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.BottomCenter;
            m_back.HorizontalAlignment = TextActor.Alignment.Center;
            m_back.FontName = "ShowcardGothicUIBigger";
            m_back.Text = AllResources.FE_BACK;

            m_back.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            m_back.TextColor_Normal = TBSGameManager.DlgText_Normal;
            m_back.TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            m_back.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            m_back.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            m_back.Color = TBSGameManager.DlgText_Normal;

            // Back is attached to the list widget rather than added to the world directly; Start
            // and Stop add and remove only the list and the title.
            m_levels.AddChild( m_back );

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            SetBackground( "UI\\pause_menu", 180, 150 );
            m_levels.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_levels.ScreenSize = new Vector2( 260, 400 );
            // Converts the line spacing from window pixels to base-resolution units. For example,
            // a spacing of 40 with a base height of 720 and a 1080-pixel window gives (int)(40 *
            // 720 / 1080) = 26. It is computed once here, so a later window-size change does not
            // update it.
            m_levels.ItemScreenOffset = (int)( (float)TBSGameManager.DlgLineSpace * (float)UIWidget.BaseWindowHeight / World.Instance.Camera.WindowHeight );
            m_levels.ClientPosition = new Vector2( -10, -190 );
            m_title.ClientPosition = new Vector2( 0, -260 );

            // Row order matters: Select hands the row index straight to GetTypeFromMapIdx, so
            // inserting, removing or reordering rows changes which leaderboard each row opens.
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_BEACH1) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_BEACH2) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_BEACH3) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_BEACH5) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_SPRING1) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_SPRING2) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_SPRING3) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_SPRING4) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_SUMMER1) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_SUMMER2) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_SUMMER3) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_SUMMER4) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_FALL1) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_FALL2) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_FALL3) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_FALL4) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_WINTER1) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_WINTER2) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_WINTER3) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_WINTER4) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_ISLAND1) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_ISLAND2) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_ISLAND3) );
            m_levels.AddItem( CreateLabel( AllResources.MAP_TITLE_ISLAND4) );
            
            m_back.ClientPosition = new Vector2( -130, -10 );
        }

        /// <summary>
        /// The row takes its font from m_levels.FontName, so the list's font must be set before
        /// rows are created, as the constructor does.
        /// </summary>
        UILabel CreateLabel( string lvlName )
        {
            UILabel label = new UILabel();
            // Rows are centred and use the list's font; the level name is both added as text and
            // assigned to Text.
            label.FontName = m_levels.FontName;
            label.HorizontalAlignment = TextActor.Alignment.Center;

            label.AddText( lvlName );
            label.Text = lvlName;

            return label;
        }

        /// <summary>
        /// Every handler is registered with this dialog as owner, and Stop removes the same button
        /// or key and handler pairs.
        /// </summary>
        public override void Start()
        {
            base.Start();

            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.A, OnSelectButtonDown, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.B, OnCancelButtonDown, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Back, OnCancelButtonDown, this );

            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Space, OnSelectKeyDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Enter, OnSelectKeyDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Escape, OnCancelKeyDown, this );

            // The instance is reused, so the done flag may still be true from the last Cancel and
            // must be reset on each start.
            m_bDone = false;
            
            m_levels.HasFocus = true;

            World.Instance.Add( m_levels, "UI" );
            World.Instance.Add( m_title, "UI" );
            // The background is sized from the resolution-adjusted bounds of the list, title and
            // Back button, so it is computed after the list and title are added.
            UpdateBackground();
        }

        /// <summary>
        /// The background box depends on the window size, so it is rebuilt after a graphics device
        /// reset.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();
            UpdateBackground();
        }

        /// <summary>
        /// Builds a box centred in the window that reaches the full list width on each side of
        /// centre. Vertically it covers the list height plus 92 above and 55 below, and it is then
        /// widened to include the title and Back button. For example, a 1280×720 window with a list
        /// adjusted to 260×400 gives Min (380, 68) and Max (900, 615) before merging.
        /// </summary>
        void UpdateBackground()
        {
            BoundingBox2D bb = new BoundingBox2D();

            float centerX = World.Instance.Camera.WindowWidth * 0.5f;
            float centerY = World.Instance.Camera.WindowHeight * 0.5f;
            float topMargin = 50.0f + 42.0f;
            float bottomMargin = 40.0f + 15.0f;
            bb.Min = new Vector2( centerX - m_levels.ResolutionAdjustedScreenSize.X, 
                                  centerY - m_levels.ResolutionAdjustedScreenSize.Y/2 - topMargin );
            bb.Max = new Vector2( centerX + m_levels.ResolutionAdjustedScreenSize.X, 
                                  centerY + m_levels.ResolutionAdjustedScreenSize.Y/2 + bottomMargin );

            bb = BoundingBox2D.CreateMerged( bb, m_title.ResolutionAdjustedScreenBoundingBox );
            bb = BoundingBox2D.CreateMerged( bb, m_back.ResolutionAdjustedScreenBoundingBox );

            UpdateBackground( bb );
        }

        public override void Stop()
        {
            base.Stop();

            m_levels.HasFocus = false;

            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.A, OnSelectButtonDown, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.B, OnCancelButtonDown, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Back, OnCancelButtonDown, this );

            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Space, OnSelectKeyDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Enter, OnSelectKeyDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Escape, OnCancelKeyDown, this );

            World.Instance.Remove( m_levels );
            World.Instance.Remove( m_title );
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        /// <summary>
        /// A gamepad press counts only when the dialog is enabled and, unless any controller is
        /// accepted, only when it comes from the controller matching PlayerIndex.
        /// </summary>
        public void OnSelectButtonDown( object o, InputManager.GamePadButton button, int controllerIndex )
        {
            if ( !Enabled || ( !UseAnyController && PlayerIndex != (PlayerIndex)controllerIndex ) )
            {
                return;
            }

            Select();
        }

        /// <summary>
        /// Keyboard input has no controller to check, so only Enabled gates it.
        /// </summary>
        public void OnSelectKeyDown( object o, Keys key )
        {
            if ( Enabled )
            {
                Select();
            }
        }

        /// <summary>
        /// The same enabled and controller checks as the select button apply before cancelling.
        /// </summary>
        public void OnCancelButtonDown( object o, InputManager.GamePadButton button, int controllerIndex )
        {
            if ( !Enabled || ( !UseAnyController && PlayerIndex != (PlayerIndex)controllerIndex ) )
            {
                return;
            }

            Cancel();
        }


        public void OnCancelKeyDown( object o, Keys key )
        {
            if ( Enabled )
            {
                Cancel();
            }
        }

        /// <summary>
        /// Opens the selected row's leaderboard, passing whether the campaign difficulty is Casual.
        /// m_bDone is not set, so this dialog does not report done.
        /// </summary>
        protected void Select()
        {
            bool bCasual = ( TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Casual );
            World.Instance.GameManager.AddDialog( DialogLeaderboards.Create( PlayerIndex, DialogLeaderboards.GetTypeFromMapIdx( m_levels.SelectedIndex, bCasual ) ) );
        }

        protected void Cancel()
        {
            m_bDone = true;
        }

        /// <summary>
        /// A left click on Back or any right click cancels. Otherwise the click goes to the list,
        /// and a row is opened only if the list handled it and the selected index is in range and
        /// enabled. The method returns true in every case.
        /// </summary>
        public override bool MouseDownEvent( Vector2 screenCoordinates, InputManager.MouseButton button )
        {
            if ( button == InputManager.MouseButton.Left )
            {
                if ( m_back.ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
                {
                    Cancel();
                    return true;
                }
            }
            else if ( button == InputManager.MouseButton.Right )
            {
                Cancel();
                return true;
            }

            if ( m_levels.MouseDownEvent( screenCoordinates, button ) )
            {
                if ( m_levels.SelectedIndex >= 0 && m_levels.SelectedIndex < m_levels.Items.Count && m_levels.Items[ m_levels.SelectedIndex ].Enabled )
                {
                    Select();
                }
            }

            return true;
        }

        /// <summary>
        /// Wheel down (negative delta) moves the selection one row later and wheel up one row
        /// earlier, stopping at the first and last rows. The event is still passed to the base
        /// class afterwards.
        /// </summary>
        public override bool MouseWheelEvent( int scrollValue, int delta )
        {
            if ( Enabled )
            {
                if ( delta < 0 && m_levels.SelectedIndex < m_levels.Items.Count - 1 )
                {
                    ++m_levels.SelectedIndex;
                }
                else if ( delta > 0 && m_levels.SelectedIndex > 0 )
                {
                    --m_levels.SelectedIndex;
                }
            }

            return base.MouseWheelEvent( scrollValue, delta );
        }

        /// <summary>
        /// Motion over the Back button is not forwarded to the list; all motion is reported as
        /// handled.
        /// </summary>
        public override bool MouseMotionEvent( Vector2 screenCoordinates )
        {
            if ( !m_back.ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
            {
                m_levels.MouseMotionEvent( screenCoordinates );
            }

            return true;
        }

        /// <summary>
        /// Touch down is only forwarded to the list when it lands outside Back, and it returns
        /// false; opening a row happens on touch up.
        /// </summary>
        public override bool TouchDownEvent( int id, Vector2 screenCoordinates )
        {
            if ( !m_back.ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
            {
                m_levels.TouchDownEvent( id, screenCoordinates );
            }
            return false;
        }

        /// <summary>
        /// Touch motion is ignored here; drags reach the list through TouchGestureEvent.
        /// </summary>
        public override bool TouchMotionEvent( int id, Vector2 screenCoordinates )
        {
            return false;
        }

        /// <summary>
        /// Lifting a touch on Back cancels. Otherwise the first enabled row whose box contains the
        /// point becomes selected and is opened. A lift outside every row returns false.
        /// </summary>
        public override bool TouchUpEvent( int id, Vector2 screenCoordinates )
        {
            if ( m_back.ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
            {
                Cancel();
                return true;
            }

            for ( int i = 0; i < m_levels.Items.Count; ++i )
            {
                if ( m_levels.Items[ i ].Enabled )
                {
                    if ( m_levels.Items[ i ].ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
                    {
                        m_levels.SelectedIndex = i;
                        Select();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only gesture sets whose first touch is a drag are forwarded to the list; all others
        /// return false.
        /// </summary>
        public override bool TouchGestureEvent( AngelXNA.Input.GestureManager.Touch[] touches )
        {
            if ( touches.Length > 0 && touches[ 0 ].type == AngelXNA.Input.GestureManager.Touch.Type.Drag )
            {
                m_levels.TouchGestureEvent( touches );
                return true;
            }

            return false;
        }
    }
}
