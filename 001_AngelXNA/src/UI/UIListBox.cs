/*
 * Shows child widgets as a vertical list with one selected entry, driven by controller up/down,
 * touch and mouse. The list owns its items: it parents them, adds them to and removes them from
 * the World in its own layer, and each Update stacks them below its ScreenPosition at a fixed
 * spacing. Select is the hub for every input path. It moves focus, keeps the start/end scroll
 * window that decides which items show when an optional UIScrollBar exists, recolours every item
 * and raises OnSelected. Touch-up over the selection or a left click raises OnConfirmed.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
#endregion

/* ***********************************************
 * namespace AngelXNA.UI 
 * *********************************************** */
#region Namespace AngelXNA.UI
namespace AngelXNA.UI
{
    /* ***********************************************
     * public class UIListBox
     * *********************************************** */
    #region Class UIListBox - Public Methods
    public class UIListBox : UIWidget, ITouchListener, IMouseListener, IGestureListener
    {
        /// <summary>
        /// Items owned by the list; each gets this list as Parent and goes into the World in the
        /// list's layer whenever the list itself is there.
        /// </summary>
        protected List<UIWidget> m_items = new List<UIWidget>();
        /// <summary>
        /// Index of the selected item, or -1 for none; Select turns any out-of-range index into -1.
        /// </summary>
        protected int m_selIndex = -1;
        /// <summary>
        /// Vertical distance between the tops of consecutive items; ScreenSize.Y divided by it
        /// gives the number of rows the scroll window holds.
        /// </summary>
        protected int m_itemSpacing = 20;

        protected Color m_unselectedColor = new Color( 164, 164, 164, 255 );
        protected Color m_selectedColor = Color.White;
        protected Color m_disabledColor = new Color( 64, 64, 64, 255 );

        /// <summary>
        /// Drop shadow for the focused selected item versus other enabled items; disabled items
        /// always get Color.Transparent instead.
        /// </summary>
        protected Color m_drpShdwHighlight = Color.Transparent;
        protected Color m_drpShdwNormal = Color.Transparent;

        /// <summary>
        /// The scroll bar sits just right of the list's right edge, inset by SCROLLBAR_INSET at
        /// both top and bottom.
        /// </summary>
        private const int SCROLLBAR_WIDTH = 20;
        private const int SCROLLBAR_INSET = 5;

        public Color Color_Unselected
        {
            get { return m_unselectedColor; }
            // The scroll bar is drawn in the unselected colour, so it follows this setter; items
            // only pick up the new colour on their next recolouring, such as the next Select.
            set 
            {
                m_unselectedColor = value;
                if ( m_scrollBar != null )
                {
                    m_scrollBar.Color = value;
                }
            }
        }

        public Color Color_Selected
        {
            get { return m_selectedColor; }
            set { m_selectedColor = value; }
        }

        public Color Color_Disabled
        {
            get { return m_disabledColor; }
            set { m_disabledColor = value; }
        }

        public Color DropShadow_Selected
        {
            get { return m_drpShdwHighlight; }
            set { m_drpShdwHighlight = value; }
        }

        public Color DropShadow_Unselected
        {
            get { return m_drpShdwNormal; }
            set { m_drpShdwNormal = value; }
        }

        /// <summary>
        /// Sound to play when selection changes
        /// </summary>
        public string SoundCue_Select { get; set; }

        public int ItemScreenOffset
        {
            get { return m_itemSpacing; }
            // Changing the spacing changes how many rows fit, e.g. a height of 100 with spacing 20
            // shows 5 rows, with spacing 25 only 4.
            set 
            { 
                m_itemSpacing = value;
                UpdateScrollShownCount();
            }
        }

        public List<UIWidget> Items
        {
            get { return m_items; }
        }

        public int SelectedIndex
        {
            get { return m_selIndex; }
            // Goes through Select without sound, so focus, colours, scroll window and OnSelected
            // all follow; an out-of-range value ends as -1.
            set { Select(value, false); }
        }

        public bool ScrollBarEnabled
        {
            get { return m_scrollBar != null; }
            // Enabling creates the bar and adds it to the world if the list is already there.
            // Disabling removes it from the world first so it does not keep drawing.
            set
            {
                if ( value )
                {
                    if ( m_scrollBar == null )
                    {
                        m_scrollBar = new UIScrollBar();
                        m_scrollBar.Color = m_unselectedColor;
                        m_scrollBar.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                        m_scrollBar.BaseResolutionAdjustSize = BaseResolutionAdjust.None;
                        UpdateScrollShownCount();
                        UpdateScrollBarLocation();
                        // The bar's value mirrors the selected index, over a range of 0 to item
                        // count minus 1 set by UpdateScrollShownCount.
                        m_scrollBar.Value = m_selIndex;
                        if ( m_addedToWorld )
                        {
                            World.Instance.Add( m_scrollBar, LayerName );
                        }
                    }
                }
                else
                {
                    if ( m_scrollBar != null )
                    {
                        if ( m_scrollBar.IsAddedToWorld )
                        {
                            World.Instance.Remove( m_scrollBar );
                        }
                        m_scrollBar = null;
                    }
                }
            }
        }

        /// <summary>
        /// Seconds left before another up/down press is accepted; Update counts it down by elapsed
        /// game time.
        /// </summary>
        protected float m_inputDelay = 0;

        public event EventHandler<EventArgs> OnSelected;
        public event EventHandler<EventArgs> OnConfirmed;

        protected UIScrollBar m_scrollBar;
        /// <summary>
        /// Inclusive first and last item indexes shown while a scroll bar exists; m_scrollShowCount
        /// is how many rows fit in the list's height.
        /// </summary>
        protected int m_scrollIndexStart;
        protected int m_scrollIndexEnd;
        protected int m_scrollShowCount;

        public override bool Visible
        {
            get { return base.Visible; }
            // Pushes visibility to the bar and every item; while visible with a scroll bar, Update
            // then hides items outside the scroll window again.
            set
            {
                base.Visible = value;
                if ( m_scrollBar != null )
                {
                    m_scrollBar.Visible = value;
                }

                for ( int i = 0; i < m_items.Count; i++ )
                {
                    m_items[i].Visible = value;
                }
            }
        }

        public override Vector2 ScreenPosition
        {
            get
            {
                return base.ScreenPosition;
            }
            // Keeps the scroll bar glued to the list's right edge when the list moves.
            set
            {
                base.ScreenPosition = value;
                UpdateScrollBarLocation();
            }
        }

        public override Vector2 ScreenSize
        {
            get
            {
                return base.ScreenSize;
            }
            // A new height changes both the number of rows that fit and the bar's length.
            set
            {
                base.ScreenSize = value;
                UpdateScrollShownCount();
                UpdateScrollBarLocation();
            }
        }

        /// <summary>
        /// Removes from the front through RemoveItem so each item is detached and leaves the World;
        /// the last removal resets the selection to -1.
        /// </summary>
        public void ClearItems()
        {
            while ( m_items.Count > 0 )
            {
                RemoveItem( m_items[0] );
            }
        }

        /// <summary>
        /// A null widget is ignored; an item is coloured by its enabled state and joins the World
        /// at once if the list is already there.
        /// </summary>
        public void AddItem( UIWidget widget )
        {
            if ( widget == null )
            {
                return;
            }

            m_items.Add( widget );
            widget.Parent = this;
            if ( widget.Enabled )
            {
                widget.Color = m_unselectedColor;
            }
            else
            {
                widget.Color = m_disabledColor;
            }

            if ( m_addedToWorld )
            {
                World.Instance.Add( widget, this.LayerName );
            }

            UpdateScrollShownCount();

            // When nothing is selected, adding an enabled item selects the first enabled item
            // scanning from index 0, silently.
            if ( m_selIndex == -1 && widget.Enabled )
            {
                Select( GetNextEnabledIndex( -1 ), false );
            }
        }

        public void AddItem( string txt )
        {
            AddItem( txt, TextActor.Alignment.Left );
        }

        /// <summary>
        /// Wraps the text in a UILabel using the list's FontName; null text adds nothing.
        /// </summary>
        public void AddItem( string txt, TextActor.Alignment align )
        {
            if ( txt == null )
            {
                return;
            }

            UILabel txtAct = new UILabel();
            txtAct.FontName = FontName;
            txtAct.HorizontalAlignment = align;
            txtAct.AddText( txt );
            AddItem( txtAct );
        }

        public void RemoveItem( UIWidget widget )
        {
            // Only an item actually in the list is unfocused, detached and taken out of the World,
            // but the row count is recomputed either way.
            if ( m_items.Remove( widget ) )
            {
                widget.HasFocus = false;
                widget.Parent = null;
                if ( m_addedToWorld )
                {
                    World.Instance.Remove( widget );
                }
            }

            UpdateScrollShownCount();

            if ( m_items.Count <= 0 )
            {
                // revert back to the default state
                Select( -1, false );
            }
        }

        public override void Update( GameTime aTime )
        {
            base.Update( aTime );

            // Rows laid out so far; each placed item sits showCount times m_itemSpacing below the
            // list's top.
            int showCount = 0;

            if ( Visible )
            {
                for ( int i = 0; i < m_items.Count; i++ )
                {
                    UIWidget widget = m_items[i];

                    // With a scroll bar only the window's items show, stacked from the top, e.g.
                    // window 3..7 with spacing 20 puts item 3 at Y+0 and item 5 at Y+40.
                    if ( m_scrollBar != null )
                    {
                        if ( i >= m_scrollIndexStart && i <= m_scrollIndexEnd )
                        {
                            widget.Visible = true;

                            widget.ScreenPosition = new Vector2(
                            ScreenPosition.X,
                            ScreenPosition.Y + showCount * m_itemSpacing );

                            ++showCount;
                        }
                        else
                        {
                            widget.Visible = false;
                        }
                    }
                    else
                    {
                        // Without a scroll bar an item that is both hidden and disabled takes no
                        // row, so the rest close up.
                        if ( widget.Visible || widget.Enabled )
                        {
                            widget.ScreenPosition = new Vector2(
                                ScreenPosition.X,
                                ScreenPosition.Y + showCount * m_itemSpacing );
                            ++showCount;
                        }
                    }
                }
            }

            if ( m_inputDelay > 0 )
            {
                m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;
            }

            // Up/down move to the previous/next enabled item with wrap-around, and each accepted
            // press restarts the delay at Screen.INPUT_DELAY, so a held direction repeats at that
            // rate.
            if ( HasFocus && m_items.Count > 0 && m_inputDelay <= 0 )
            {
                if ( Screen.IsPressingUp( GetPlayerIndex() ) )
                {
                    Select( GetPrevEnabledIndex( m_selIndex ), true );
                    m_inputDelay = Screen.INPUT_DELAY;
                }
                else if ( Screen.IsPressingDown( GetPlayerIndex() ) )
                {
                    Select( GetNextEnabledIndex( m_selIndex ), true );
                    m_inputDelay = Screen.INPUT_DELAY;
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can read up/down from a different controller.
        /// </summary>
        public virtual PlayerIndex GetPlayerIndex()
        {
            return AngelXNA.UI.Screen.GetFirstController();
        }

        /// <summary>
        /// Brings the scroll bar and all items into the World on the list's layer along with the
        /// list.
        /// </summary>
        public override void AddedToWorld()
        {
            base.AddedToWorld();

            if ( m_scrollBar != null )
            {
                World.Instance.Add( m_scrollBar, LayerName );
            }

            foreach ( UIWidget w in m_items )
            {
                World.Instance.Add( w, LayerName );
            }
        }

        /// <summary>
        /// Takes the scroll bar and items out of the World together with the list.
        /// </summary>
        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();

            if ( m_scrollBar != null )
            {
                World.Instance.Remove( m_scrollBar );
            }

            foreach ( UIWidget w in m_items )
            {
                World.Instance.Remove( w );
            }
        }

        /* ***********************************************
         * Protected
         * *********************************************** */
        #region Class UIListBox - Protected Methods
        /* ***********************************************
         * Class UIListBox - Protected Methods
         * *********************************************** */
        protected override void OnFocusGained()
        {
            // Touch and mouse events reach the list only while it has focus, since it registers
            // for them here and unregisters in OnFocusLost.
            InputManager.Instance.RegisterTouchListener( this );
            InputManager.Instance.RegisterMouseListener( this );

            // Reselecting pushes the list's new focus to the selected item and recolours it as
            // selected; with no valid selection the first enabled item is chosen.
            if ( m_selIndex >= 0 && m_selIndex < m_items.Count )
            {
                Select( m_selIndex, false );
            }
            else
            {
                Select( GetNextEnabledIndex( -1 ), false );
            }
        }

        protected override void OnFocusLost()
        {
            InputManager.Instance.UnregisterTouchListener( this );
            InputManager.Instance.UnregisterMouseListener( this );

            // Select copies the list's focus, now false, to the selected item, so it is recoloured
            // with the unselected colour.
            if ( m_selIndex >= 0 && m_selIndex < m_items.Count )
            {
                Select( m_selIndex, false );
            }
            else
            {
                Select( GetNextEnabledIndex( -1 ), false );
            }
        }

        //
        // Enable() makes an item at one of the indicies active (and selectable)
        //
        public void Enable( int index )
        {
            // Re-enabling recolours the item by its own focus, selected colours if it holds focus
            // and normal ones otherwise.
            if ( index >= 0 && index < m_items.Count )
            {
                m_items[index].Enabled = true;
                m_items[index].Color = m_items[index].HasFocus ? m_selectedColor : m_unselectedColor;
                m_items[index].DropShadowColor = m_items[index].HasFocus ? m_drpShdwHighlight : m_drpShdwNormal;
            }
        }

        //
        // Disable() makes an item at one of the indicies inactive (un-selectable)
        //
        public void Disable( int index )
        {
            if ( index >= 0 && index < m_items.Count )
            {
                m_items[index].Enabled = false;
                m_items[index].Color = m_disabledColor;
                m_items[index].DropShadowColor = Color.Transparent;

                // Disabling the selected item moves the selection forward to the next enabled one,
                // wrapping; if none is enabled the selection becomes -1.
                if ( index == m_selIndex )
                {
                    // need to select the next enabled index (we just disabled the currently selected)
                    Select( GetNextEnabledIndex( m_selIndex ), false );
                }
            }
        }

        /// <summary>
        /// Moves focus from the old item to the new one, adjusts the scroll window, updates the
        /// bar, raises OnSelected, optionally plays the cue and recolours every item.
        /// </summary>
        protected void Select( int newIndex, bool bPlaySound )
        {
            int oldIndex = m_selIndex;

            // lose focus on the old selection
            if ( oldIndex >= 0 && oldIndex < m_items.Count && oldIndex != newIndex )
            {
                // Reselecting the same index keeps its focus instead of toggling it off and on.
                m_items[oldIndex].HasFocus = false;
            }

            // set the new index
            m_selIndex = newIndex;

            // Index 0 snaps the window to the top and the last index snaps it to the bottom; one
            // step past either edge slides it by one. With 10 items and 5 rows, selecting 9 gives
            // end 9 and start 5. Other jumps leave the window where it is.
            if ( m_selIndex == 0 )
            {
                m_scrollIndexStart = 0;
                m_scrollIndexEnd = m_scrollShowCount - 1;
            }
            else if ( m_selIndex == m_items.Count - 1 )
            {
                m_scrollIndexEnd = m_items.Count - 1;
                m_scrollIndexStart = m_scrollIndexEnd - (m_scrollShowCount - 1);
            }
            else if ( m_selIndex == m_scrollIndexStart - 1 )
            {
                m_scrollIndexStart--;
                m_scrollIndexEnd--;
            }
            else if ( m_selIndex == m_scrollIndexEnd + 1 )
            {
                m_scrollIndexStart++;
                m_scrollIndexEnd++;
            }

            if ( m_scrollBar != null )
            {
                m_scrollBar.Value = m_selIndex;
            }

            // set focus on the new selection
            if ( m_selIndex >= 0 && m_selIndex < m_items.Count )
            {
                // The item is focused only if the list itself has focus, which is what colours it
                // as selected below.
                m_items[m_selIndex].HasFocus = HasFocus;

                // let any listeners know we have selected somebody else
                if ( OnSelected != null )
                {
                    // Fires for every valid index, even when it did not change, such as on focus
                    // changes.
                    OnSelected( this, EventArgs.Empty );
                }
            }
            else
            {
                // invalid index
                m_selIndex = -1;
            }

            // The cue plays only when the requested index differs from the old one and a cue name
            // is set.
            if ( bPlaySound && oldIndex != newIndex && SoundCue_Select != null && SoundCue_Select.Length > 0 )
            {
                World.Instance.SoundManager.PlayInGameSound( SoundCue_Select, this );
            }

            // Color the items.
            for ( int i = 0; i < m_items.Count; i++ )
            {
                Color color = m_unselectedColor;

                if ( !m_items[i].Enabled )
                {
                    color = m_disabledColor;
                    m_items[i].DropShadowColor = Color.Transparent;
                }
                else if ( i == m_selIndex && m_items[i].HasFocus )
                {
                    color = m_selectedColor;
                    m_items[i].DropShadowColor = m_drpShdwHighlight;
                }
                else
                {
                    color = m_unselectedColor;
                    m_items[i].DropShadowColor = m_drpShdwNormal;
                }

                // An item in the middle of a colour fade is retargeted to the new colour over the
                // fade's remaining time instead of jumping.
                if ( m_items[i].InChangeColorTo() )
                {
                    m_items[i].ChangeColorTo( color, m_items[i].InChangeColorToTimeLeft(), true );
                }
                else
                {
                    m_items[i].Color = color;
                }
            }
        }

        /// <summary>
        /// Walks backwards with wrap-around, e.g. 4 items from index 0 tries 3, 2, 1, then 0;
        /// returns -1 if the list is empty or nothing is enabled.
        /// </summary>
        protected int GetPrevEnabledIndex( int index )
        {
            for ( int i = 0; i < m_items.Count; i++ )
            {
                int newIndex = index - (i + 1);
                // Adding the count until non-negative handles a start index of -1 too, where the
                // first try is -2, giving 2 with 4 items.
                while ( newIndex < 0 )
                {
                    newIndex += m_items.Count;
                }

                if ( m_items[newIndex].Enabled )
                {
                    return newIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Walks forward with wrap-around, e.g. 4 items from index 3 tries 0, 1, 2, then 3; from -1
        /// it starts at 0.
        /// </summary>
        protected int GetNextEnabledIndex( int index )
        {
            for ( int i = 0; i < m_items.Count; i++ )
            {
                int newIndex = (i + 1 + index) % m_items.Count;
                if ( m_items[newIndex].Enabled )
                {
                    return newIndex;
                }
            }
            return -1;
        }

        private void UpdateScrollBarLocation()
        {
            if ( m_scrollBar == null ) return;

            // Uses resolution-adjusted coordinates because the bar's own resolution adjustment is
            // set to None.
            m_scrollBar.ScreenPosition = new Vector2(
                this.ResolutionAdjustedScreenPosition.X + this.ResolutionAdjustedScreenSize.X,
                this.ResolutionAdjustedScreenPosition.Y + SCROLLBAR_INSET );
            m_scrollBar.ScreenSize = new Vector2( SCROLLBAR_WIDTH, ResolutionAdjustedScreenSize.Y - (2 * SCROLLBAR_INSET) );
        }

        private void UpdateScrollShownCount()
        {
            float sz = ScreenSize.Y;
            // Whole rows only, e.g. a height of 90 with spacing 20 gives 4 rows, so the window end
            // becomes start plus 3.
            m_scrollShowCount = (int)(sz / m_itemSpacing);
            m_scrollShowCount = Math.Max( m_scrollShowCount, 0 );
            // The window end never falls below its start, even when no full row fits.
            m_scrollIndexEnd = Math.Max( m_scrollIndexStart, m_scrollIndexStart + m_scrollShowCount - 1 );

            if ( m_scrollBar != null )
            {
                m_scrollBar.MinValue = 0;
                m_scrollBar.MaxValue = m_items.Count - 1;
                // The bar shows only when there are more items than rows, e.g. 5 items and 4 rows.
                m_scrollBar.Visible = m_items.Count > m_scrollShowCount;
            }
        }
        #endregion

        #region Class UIListBox - ITouchListener methods
        public void TouchReset()
        {
        }

        /// <summary>
        /// A press on the visible scroll bar is handled by the bar; otherwise the first enabled
        /// item under the touch is selected, with sound, and the touch is claimed.
        /// </summary>
        public virtual bool TouchDownEvent( int id, Vector2 screenCoordinates )
        {
            if ( m_scrollBar != null && m_scrollBar.Visible && m_scrollBar.ClickBar( screenCoordinates ) )
            {
                return true;
            }

            for ( int i = 0; i < m_items.Count; i++ )
            {
                if ( m_items[i].Enabled == false )
                {
                    continue;
                }

                if ( !m_items[i].ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
                {
                    continue;
                }

                Select( i, true );
                return true;
            }
            return false;
        }

        public virtual bool TouchUpEvent( int id, Vector2 screenCoordinates )
        {
            // Confirms only if the finger lifts over the selected item and it is still enabled, so
            // sliding off before release cancels.
            if ( m_selIndex < 0 ||
                m_selIndex >= m_items.Count ||
                m_items[m_selIndex].Enabled == false ||
                m_items[m_selIndex].ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) == false )
            {
                return false;
            }

            // let any listeners know
            if ( OnConfirmed != null )
            {
                OnConfirmed( this, EventArgs.Empty );
            }
            return true;
        }

        public virtual bool TouchMotionEvent( int id, Vector2 screenCoordinates )
        {
            // Dragging a finger behaves like mouse hover, selecting whichever enabled item is
            // under it.
            return MouseMotionEvent( screenCoordinates );
        }

        public virtual bool TouchGesture( InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2 )
        {
            return false;
        }

        public virtual bool TouchGestureDownEvent( GestureManager.Touch touch )
        {
            // Claims any gesture that starts inside the list's bounds.
            return ResolutionAdjustedScreenBoundingBox.Contains( touch.curPos );
        }

        public virtual bool TouchGestureMotionEvent( GestureManager.Touch touch )
        {
            return false;
        }

        public virtual bool TouchGestureUpEvent( GestureManager.Touch touch )
        {
            return false;
        }

        public virtual bool TouchGestureEvent( GestureManager.Touch[] touches )
        {
            if ( !ResolutionAdjustedScreenBoundingBox.Contains( touches[0].origin ) )
            {
                return false;
            }

            // A vertical swipe of more than 5 units steps the selection without sound: finger
            // moving up (origin 100, current 90) selects the previous item, moving down the next.
            if ( touches[0].origin.Y > touches[0].curPos.Y + 5 )
            {
                Select( GetPrevEnabledIndex( m_selIndex ), false );
            }
            else if ( touches[0].origin.Y < touches[0].curPos.Y - 5 )
            {
                Select( GetNextEnabledIndex( m_selIndex ), false );
            }

            // Any gesture starting inside the list is consumed, even one too short to change the
            // selection.
            return true;
        }
        #endregion

        #region Class UIListBox - IMouseListener methods
        public virtual bool MouseDownEvent( Vector2 screenCoordinates, InputManager.MouseButton button )
        {
            // Only the left button acts, and only while the list is enabled.
            if ( Enabled == false || button != InputManager.MouseButton.Left )
            {
                return false;
            }

            for ( int i = 0; i < m_items.Count; i++ )
            {
                if ( m_items[i].Enabled == false )
                {
                    continue;
                }

                if ( !m_items[i].ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
                {
                    continue;
                }

                // A left click selects and confirms in one step, unlike touch, which confirms on
                // release.
                Select( i, true );
                if ( m_selIndex == i && OnConfirmed != null )
                {
                    OnConfirmed( this, EventArgs.Empty );
                }
                return true;
            }
            return false;
        }

        public virtual bool MouseUpEvent( Vector2 screenCoordinates, InputManager.MouseButton button )
        {
            return false;
        }

        public virtual bool MouseMotionEvent( Vector2 screenCoordinates )
        {
            // Hovering selects the enabled item under the pointer; the cue plays only when that
            // changes the selection.
            if ( Enabled == false )
            {
                return false;
            }

            for ( int i = 0; i < m_items.Count; i++ )
            {
                if ( m_items[i].Enabled == false )
                {
                    continue;
                }

                if ( !m_items[i].ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
                {
                    continue;
                }

                Select( i, true );
                return true;
            }
            return false;
        }

        public virtual bool MouseWheelEvent( int scrollValue, int delta )
        {
            return false;
        }

        public virtual bool MouseDoubleClickEvent( Vector2 screenCoordinates, InputManager.MouseButton button )
        {
            // A double-click acts like a hover over the clicked point and is always reported as
            // handled.
            MouseMotionEvent( screenCoordinates );
            return true;
        }
        #endregion
    }
    #endregion
}
#endregion
