using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Util;

namespace AngelXNA.UI
{
    /// <summary>
    /// Table widget whose cells are UILabel actors kept in the World alongside the table. Keyboard,
    /// mouse, wheel and drag input only arrives while the table has focus, because the listeners
    /// are registered in OnFocusGained and removed in OnFocusLost.
    /// </summary>
    public class UITable : UIWidget, ITouchListener, IMouseListener, IGestureListener
    {
        // table constants
        private const int SCROLLBAR_WIDTH = 20;
        private const int SCROLLBAR_INSET = 5;
        /// <summary>
        /// Sets the texture that's drawn in the background of the selected row, if the selected background color is visible.
        /// </summary>
        public Texture2D RowSelectedBackgroundTexture { set { m_rowSelectedBackroundTexture = value; } get { return m_rowSelectedBackroundTexture; } }
        /// <summary>
        /// Sets the texture that's drawn in the background of all rows that are not selected, if the unselected background color is visible.
        /// </summary>
        public Texture2D RowUnselectedBackgroundTexture { set { m_rowUnselectedBackroundTexture = value; } get { return m_rowUnselectedBackroundTexture; } }

        /// <summary>
        /// Sets the table header color.
        /// </summary>
        public Color Color_ColumnHeader { set { m_colHeaderColor = value; } get { return m_colHeaderColor; } }
        /// <summary>
        /// Sets the table color for the selected table item.
        /// </summary>
		public Color Color_Selected { set { m_selectedColor = value; } get { return m_selectedColor; } }
        /// <summary>
        /// Sets the table background color for the selected table item.
        /// </summary>
        public Color Color_SelectedBackground { set { m_selectedBackgroundColor = value; } get { return m_selectedBackgroundColor; } }
        /// <summary>
        /// Sets the regular table text color.
        /// </summary>
        public Color Color_Unselected { set { m_unselectedColor = value; if(m_scrollBar != null) {m_scrollBar.Color = value;} } get { return m_unselectedColor; } }
        /// <summary>
        /// Sets the regular table background color.
        /// </summary>
        public Color Color_UnselectedBackground { set { m_unselectedBackgroundColor = value; } get { return m_unselectedBackgroundColor; } }
        /// <summary>
        /// Sets the drop shadow color of the text of the selected table item.
        /// </summary>
        public Color Color_SelectedDropShadow { set { m_selectedDropShadow = value; } get { return m_selectedDropShadow; } }

        /// <summary>
        /// Sets if the table rows are visible.
        /// </summary>
        public bool RowsVisible { set { m_bRowsVisible = value; } get { return m_bRowsVisible; } }
        /// <summary>
        /// The total number of columns in the table.
        /// </summary>
        public int NumColumns { get { return m_columns.Count; } }
        /// <summary>
        /// The total number of rows in the table.
        /// </summary>
        public int NumRows { get { return m_rows.Count; } }
        public bool NeedsMouseClickToSelect { get; set; }
        public string CellFontName 
        { 
            get { return m_cellFontName; }
            set {
                // Existing cells are relabeled only when the name actually changes. New rows pick
                // it up in AddRow.
                if (m_cellFontName != value)
                {
                    m_cellFontName = value;
                    // loop through the rows and set the font name on all the visible items
                    for (int iRow = 0; iRow < m_rows.Count; ++iRow)
                    {
                        for (int iCol = 0; iCol < m_rows[iRow].m_colData.Count; ++iCol)
                        {
                            m_rows[iRow].m_colData[iCol].FontName = value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the table text color for table items that are disabled.
        /// </summary>
        public Color Color_Disabled { set { m_disabledColor = value; } get { return m_disabledColor; } }
        /// <summary>
        /// Sets the cue used when an item in the table is selected.
        /// </summary>
        public string SoundCue_Select { get; set; }
        /// <summary>
        /// Sets the player index used for input.
        /// </summary>
        public PlayerIndex PlayerIndex { get; set; }
        /// <summary>
        /// Sets the row spacing in pixels.
        /// </summary>
        public int RowSpacing { get { return m_rowSpacing; } set { m_rowSpacing = value; UpdateNumShownRows(); UpdateScrollBarLocation(); } }
        /// <summary>
        /// Sets the header spacing in pixels.
        /// </summary>
        public int HeaderSpacing { get { return m_headerSpacing; } set { m_headerSpacing = value; UpdateNumShownRows(); UpdateScrollBarLocation(); } }
        /// <summary>
        /// Sets the index of the selected row.
        /// </summary>
        public int SelectedRow {
            // This routes through Select without sound, so OnSelected fires and the window scrolls
            // to show the row.
            set { Select(value, false); }
            get { return m_selRow; }
        }

        // events
        public event EventHandler<System.EventArgs> OnSelected;
        public event EventHandler<UICancelEventArgs> OnScrollNextPage;
        public event EventHandler<UICancelEventArgs> OnScrollPrevPage;
        public override Vector2 ScreenPosition 
        {
            get { return base.ScreenPosition; }
            set { base.ScreenPosition = value; UpdateScrollBarLocation(); }
        }
        public override Vector2 ScreenSize 
        {
            get { return base.ScreenSize; }
            // A new size changes how many rows fit and where the scroll bar sits.
            set { base.ScreenSize = value; UpdateNumShownRows(); UpdateScrollBarLocation(); }
        }

        public override bool Enabled 
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                if (m_scrollBar != null)
                {
                    m_scrollBar.Enabled = value;
                }
                // Headers are touched only when headers are shown.
                if(m_bShowColumnHeaders)
                {
                    for (int iCol = 0; iCol < m_columns.Count; ++iCol)
                    {
                        m_columns[iCol].m_header.Enabled = value;
                    }
                }
                for (int iRow = 0; iRow < m_rows.Count; ++iRow)
                {
                    for (int iCol = 0; iCol < m_rows[iRow].m_colData.Count; ++iCol)
                    {
                        m_rows[iRow].m_colData[iCol].Enabled = value;
                    }
                }
            }
        }
        public override bool Visible 
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
                if (m_scrollBar != null)
                {
                    m_scrollBar.Visible = value;
                }
                if(m_bShowColumnHeaders)
                {
                    for (int iCol = 0; iCol < m_columns.Count; ++iCol)
                    {
                        m_columns[iCol].m_header.Visible = value;
                    }
                }
                for (int iRow = 0; iRow < m_rows.Count; ++iRow)
                {
                    for (int iCol = 0; iCol < m_rows[iRow].m_colData.Count; ++iCol)
                    {
                        m_rows[iRow].m_colData[iCol].Visible = value;
                    }
                }
            }
        }

        // table state and UI elements
        protected List<ColumnEntry> m_columns;
        protected List<RowEntry> m_rows = new List<RowEntry>();
        protected float m_inputDelay;
        protected int m_selRow = -1;
        protected bool m_bShowColumnHeaders = true;
        protected int m_rowSpacing = 20;
        protected int m_headerSpacing = 20;
        protected string m_cellFontName = "Console";
        protected UIScrollBar m_scrollBar;

        // table rendering
        protected int m_showRowIndexStart;                    // starting shown index
        protected int m_showRowIndexEnd;                      // ending shown index
        protected int m_showRowNum;                           // the number of rows shown
        protected bool m_bRowsVisible = true;
        protected Texture2D m_rowUnselectedBackroundTexture, m_rowSelectedBackroundTexture;

        // colors
        protected Color m_colHeaderColor = Color.White;
		protected Color m_unselectedColor = new Color(164, 164, 164);
        protected Color m_unselectedBackgroundColor = Color.Transparent;
		protected Color m_selectedColor = Color.White;
        protected Color m_selectedBackgroundColor = Color.Transparent;
        protected Color m_disabledColor = new Color(64, 64, 64, 255);
        protected Color m_selectedDropShadow = Color.Transparent;

        /// <summary>
        /// A single args object is reused for both page-scroll events, so Cancel is reset to false
        /// before every raise. Otherwise a handler's earlier cancel would carry over to the next
        /// raise.
        /// </summary>
        UICancelEventArgs m_cancelEvent = new UICancelEventArgs();


        protected class ColumnEntry
        {
            public ColumnEntry()
            {
            }

            public UILabel m_header;
            public TextActor.Alignment m_alignment;
            public float m_fillWeight = 100.0f;
        }

        protected class RowEntry
        {
            public bool Visible
            {
                set
                {
                    for (int iColumn = 0; iColumn < m_colData.Count; ++iColumn)
                    {
                        m_colData[iColumn].Visible = value;
                    }
                }
            }
            public RowEntry()
            {
                m_colData = new List<UILabel>();
            }
            public List<UILabel> m_colData;
            public object UserData;
        }

        #region Properties/Events
        #endregion

        #region Init
        public UITable(params string[] columnNames)
            : this(columnNames.Length)
        {
            for (int iCol = 0; iCol < columnNames.Length; ++iCol)
            {
                AddColumn(columnNames[iCol]);
            }
        }

        public UITable(int numCols)
            : this(numCols, true)
        {
        }

        public UITable(int numCols, bool scrollBar)
        {
            // The table and its scroll bar scale with the resolution on both axes.
            this.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;

            m_columns = new List<ColumnEntry>(numCols);
            if (scrollBar)
            {
                m_scrollBar = new UIScrollBar();
                m_scrollBar.BaseResolutionAdjustSize = BaseResolutionAdjust.ByXY;
            }
        }

        private void UpdateScrollBarLocation()
        {
            if(m_scrollBar == null)
            {
                return;
            }
            int headerSpacing = m_bShowColumnHeaders ? m_headerSpacing : 0;
            // The scroll bar sits just outside the table's right edge and starts below the header
            // row, inset by SCROLLBAR_INSET.
            m_scrollBar.ScreenPosition = new Vector2(ScreenPosition.X + ScreenSize.X, ScreenPosition.Y + SCROLLBAR_INSET + headerSpacing);
            // Its height is the table height minus an inset at top and bottom and minus the
            // header.
            m_scrollBar.ScreenSize = new Vector2(SCROLLBAR_WIDTH, ScreenSize.Y - (2 * SCROLLBAR_INSET) - headerSpacing);
        }

        private void UpdateNumShownRows()
        {
            float rowHeight = ScreenSize.Y - (m_bShowColumnHeaders ? m_headerSpacing : 0);
            // Example with height 100, header spacing 20 and spacing 20: (100 - 20) / 20 = 4 rows.
            // A row spacing of 0 would divide by zero here.
            m_showRowNum = (int)(rowHeight / m_rowSpacing);
            m_showRowNum = Math.Max(m_showRowNum, 0);

            // End is clamped between start and the last row. If the table has no rows the upper
            // bound is -1.
            m_showRowIndexEnd = MathUtil.Clamp(m_showRowIndexStart + m_showRowNum - 1, m_showRowIndexStart, m_rows.Count - 1);

            // show or hide the scroll bar
            if(m_scrollBar != null)
            {
                // The scroll bar is shown only when there are more rows than fit.
                m_scrollBar.Visible = m_rows.Count > m_showRowNum;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a row to the bottom of the table.
        /// </summary>
        /// <param name="columnStrings">Array of strings that represent data for an individual column in the row. Must have same length as number of columns in the table.</param>
        public void AddRow(params string[] columnStrings)
        {
            if (columnStrings == null)
            {
                return;
            }

            RowEntry rowEntry = new RowEntry();

            // Create one label for each col
            for (int iCol = 0; iCol < columnStrings.Length && iCol < m_columns.Count; ++iCol)
            {
                // Create the label
                UILabel label = new UILabel();
                label.FontName = m_cellFontName;
                label.Color = m_unselectedColor;
                label.HorizontalAlignment = m_columns[iCol].m_alignment;
                label.AddText(columnStrings[iCol]);

                // Add the actor to the world
                rowEntry.m_colData.Add(label);
                // Labels are added to the World only if the table is already there. Otherwise
                // AddedToWorld adds them later.
                if (IsAddedToWorld)
                {
                    World.Instance.Add(label, LayerName);
                }
            }

            // Add the row to the list
            m_rows.Add(rowEntry);

            if(m_scrollBar != null)
            {
                m_scrollBar.MinValue = 0;
                // With no rows left this sets MaxValue to -1.
                m_scrollBar.MaxValue = m_rows.Count - 1;
            }

            // If no row is selected, select the top
            if (m_selRow == -1)
            {
                // Passing -1 makes the search start at row 0, so the first enabled row is picked,
                // or nothing if every row is disabled.
                Select(GetNextEnabledIndex(-1), false);
            }

            // Update start/end so the selected item is visible and we're showing as many rows as possible
            if (m_selRow != -1)
            {
                // The window restarts at the selected row, so adding a row scrolls the selection
                // to the top.
                m_showRowIndexStart = m_selRow;
                m_showRowIndexEnd = Util.MathUtil.Clamp(m_showRowIndexStart + m_showRowNum - 1, m_showRowIndexStart, m_rows.Count - 1);
            }
            // This fills the window down to the last row when fewer rows than fit are shown.
            if(m_showRowIndexEnd - m_showRowIndexStart + 1 < m_showRowNum && m_rows.Count >= m_showRowIndexEnd)
            {
                m_showRowIndexEnd = Util.MathUtil.Clamp(m_showRowIndexStart + m_showRowNum - 1, m_showRowIndexStart, m_rows.Count - 1);
            }

            // show or hide the scroll bar
            if(m_scrollBar != null)
            {
                m_scrollBar.Visible = m_rows.Count > m_showRowNum;
            }

            // Cells are positioned immediately, so a row added mid-frame does not flash at the
            // origin.
            UpdateCellPositions();
        }

        public void SetRow(int rowIndex, params string[] columnStrings)
        {
            if (columnStrings == null || rowIndex < 0 || rowIndex >= m_rows.Count)
            {
                return;
            }
            RowEntry rowEntry = m_rows[rowIndex];

            for (int iCol = 0; iCol < columnStrings.Length && iCol < m_columns.Count && iCol < rowEntry.m_colData.Count; ++iCol)
            {
                rowEntry.m_colData[iCol].Clear();
                rowEntry.m_colData[iCol].AddText(columnStrings[iCol]);
            }
        }

        /// <summary>
        /// Removes a row from the table.
        /// </summary>
        /// <param name="row">The index of the row to remove.</param>
        public void RemoveRow(int row)
        {
            if (row < 0 || row >= m_rows.Count)
            {
                return;
            }

            // remove its labels from the world
            for (int col = 0; col < m_rows[row].m_colData.Count; ++col)
            {
                // Labels are removed from the World before the row entry is dropped, so they stop
                // rendering.
                World.Instance.Remove(m_rows[row].m_colData[col]);
            }

            // remove it from the list
            m_rows.RemoveAt(row);

            if(m_scrollBar != null)
            {
                m_scrollBar.MinValue = 0;
                m_scrollBar.MaxValue = m_rows.Count - 1;
            }

            // is the removed row the current selection? If so, move select one row up or down
            if (m_selRow < 0 || m_selRow >= m_rows.Count)
            {
                Select(GetNextEnabledIndex(m_selRow), false);
            }
            else
            {
                Select(m_selRow, false);
            }

            // Update start/end so the selected item is visible and we're showing as many rows as possible
            if (m_selRow != -1)
            {
                m_showRowIndexStart = m_selRow;
                m_showRowIndexEnd = Util.MathUtil.Clamp(m_showRowIndexStart + m_showRowNum - 1, m_showRowIndexStart, m_rows.Count - 1);
            }
            if (m_showRowIndexEnd - m_showRowIndexStart + 1 < m_showRowNum && m_rows.Count >= m_showRowIndexEnd)
            {
                m_showRowIndexEnd = Util.MathUtil.Clamp(m_showRowIndexStart + m_showRowNum - 1, m_showRowIndexStart, m_rows.Count - 1);
            }

            // show or hide the scroll bar
            if (m_scrollBar != null)
            {
                m_scrollBar.Visible = m_rows.Count > m_showRowNum;
            }
        }

        /// <summary>
        /// Removes all the rows from the table.
        /// </summary>
        public void ClearRows()
        {
            // clear the rows
            for(int row = 0; row < m_rows.Count; ++row)
            {
                for (int col = 0; col < m_rows[row].m_colData.Count; ++col)
                {
                    World.Instance.Remove(m_rows[row].m_colData[col]);
                }
            }
            m_rows.Clear();
            // The window start and end are left unchanged here, and OnSelected is not raised.
            m_selRow = -1;

            // show or hide the scroll bar
            if (m_scrollBar != null)
            {
                m_scrollBar.Visible = m_rows.Count > m_showRowNum;
            }
        }

        
        /// <summary>
        /// Adds a column to the table.
        /// </summary>
        /// <param name="columnName">The display name of the header for this column.</param>
        public void AddColumn(string columnName)
        {
            AddColumn(columnName, 100);
        }

        /// <summary>
        /// Adds a column to the table.
        /// </summary>
        /// <param name="columnName">The display name of the header for this column.</param>
        /// <param name="fillWeight">The weight of this column as it relates to other columns.</param>
        public void AddColumn(string columnName, int fillWeight)
        {
            AddColumn(columnName, fillWeight, TextActor.Alignment.Left);
        }

        /// <summary>
        /// Adds a column to the table.
        /// </summary>
        /// <param name="columnName">The display name of the header for this column.</param>
        /// <param name="fillWeight">The weight of this column as it relates to other columns.</param>
        /// <param name="horizAlign">Which side to align the column items to.</param>
        public void AddColumn(string columnName, int fillWeight, TextActor.Alignment horizAlign)
        {
            ColumnEntry entry = new ColumnEntry();
            entry.m_header = new UILabel();
            // The header uses the widget's FontName, not CellFontName.
            entry.m_header.FontName = FontName;
            entry.m_header.Color = m_colHeaderColor;
            entry.m_header.AddText(columnName);
            entry.m_header.HorizontalAlignment = horizAlign;
            entry.m_fillWeight = fillWeight;
            entry.m_alignment = horizAlign;
            m_columns.Add(entry);
        }

        /// <summary>
        /// Syncs column headers to the world. Useful for when headers are adding to the table after it's already added to the world.
        /// </summary>
        /// <param name="layerName">Which layer to put the column headers in the world</param>
        public void SyncColumnsToWorld(string layerName)
        {
            if(!m_bShowColumnHeaders)
            {
                return;
            }
            for (int iCol = 0; iCol < m_columns.Count; ++iCol)
            {
                // A header is added again when it is not in the World or sits on a different
                // layer.
                if(!m_columns[iCol].m_header.IsAddedToWorld || m_columns[iCol].m_header.LayerName != layerName)
                {
                    World.Instance.Add(m_columns[iCol].m_header, layerName);
                }
            }
        }

        /// <summary>
        /// Removes a column from the table.
        /// </summary>
        /// <param name="idx">The index of the column to remove.</param>
        public void RemoveColumn(int idx)
        {
            if(idx >= 0 && idx < m_columns.Count)
            {
                World.Instance.Remove(m_columns[idx].m_header);
                m_columns.RemoveAt(idx);
            }
        }

        public void ReplaceColumn(int idx, string columnName, int fillWeight)
        {
            if (idx < 0)
            {
                return;
            }
            // An index past the end appends a new column with left alignment instead of replacing
            // one.
            if (idx >= m_columns.Count)
            {
                AddColumn(columnName, fillWeight);
                return;
            }

            m_columns[idx].m_header.Clear();
            m_columns[idx].m_header.AddText(columnName);
            m_columns[idx].m_fillWeight = fillWeight;
            UpdateCellPositions();
        }


        /// <summary>
        /// Sets the user data for the specified table row.
        /// </summary>
        /// <param name="i">The index of the row.</param>
        /// <param name="data">The new user data object.</param>
        public void SetRowUserData(int i, object data)
        {
            if (i < 0 || i >= m_rows.Count)
                return;

            m_rows[i].UserData = data;
        }

        public void SetCellText(int row, int col, string text)
        {
            if (row < 0 || row >= m_rows.Count || col < 0 || col >= m_rows[row].m_colData.Count)
                return;

            m_rows[row].m_colData[col].Clear();
            m_rows[row].m_colData[col].AddText(text);
        }


        /// <summary>
        /// Returns the user data associated with the specified row.
        /// </summary>
        /// <param name="i">The index of the row associated with the desired user data.</param>
        /// <returns>The user data object saved with the desired row.</returns>
        public object GetRowUserData(int i)
        {
            if (i < 0 || i >= m_rows.Count)
                return null;

            return m_rows[i].UserData;
        }
        #endregion

        #region Actor Implementation

        /// <summary>
        /// Updates the UITable.
        /// </summary>
        /// <param name="aTime">Game time.</param>
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            // Cell positions are recomputed every frame, so changes to size, position or spacing
            // take effect without an explicit refresh.
            UpdateCellPositions();

            // Up and down repeat only after Screen.INPUT_DELAY seconds, so holding a key steps
            // rows at a fixed pace.
            if (m_inputDelay > 0)
            {
                m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;
            }

            if (HasFocus && m_rows.Count > 0 && m_inputDelay <= 0f)
            {
                // Move the cursor up one position
                if (Screen.IsPressingUp(PlayerIndex))
                {
                    MoveUp();
                    m_inputDelay = Screen.INPUT_DELAY;
                }
                // Move the cursor down one position
                else if (Screen.IsPressingDown(PlayerIndex))
                {
                    MoveDown();
                    m_inputDelay = Screen.INPUT_DELAY;
                }
            }
        }

        private void MoveUp()
        {
            int prevIndex = GetPrevEnabledIndex(m_selRow);
            // The previous enabled row is not above the current one, either because the search
            // wrapped to the bottom or because this is the only enabled row. Listeners may then
            // take over paging and cancel the move by setting Cancel.
            if (prevIndex >= m_selRow && OnScrollPrevPage != null)
            {
                m_cancelEvent.Cancel = false;
                OnScrollPrevPage(this, m_cancelEvent);
                if (m_cancelEvent.Cancel)
                {
                    return;
                }
            }
            Select(prevIndex, true);
        }

        private void MoveDown()
        {
            int nextIndex = GetNextEnabledIndex(m_selRow);
            
            // The next enabled row is not below the current one, because the search wrapped to the
            // top or no other row is enabled. Listeners may cancel the move here.
            if (nextIndex <= m_selRow && OnScrollNextPage != null)
            {
                m_cancelEvent.Cancel = false;
                OnScrollNextPage(this, m_cancelEvent);
                if(m_cancelEvent.Cancel)
                {
                    return;
                }
            }
            Select(nextIndex, true);
        }

        private void UpdateCellPositions()
        {
            float totalFillWeight = GetTotalFillWeight();
            // Despite its name, floatPos holds the int running left edge of the next column. Each
            // width is truncated before it is added, so the columns can sum to slightly less than
            // ScreenSize.X.
            int floatPos = 0;
            int intPos = 0;
            for (int iCol = 0; iCol < m_columns.Count; ++iCol)
            {
                // Width comes from this column's share of the total weight. With weights 100 and
                // 50 and a width of 300, the columns get 200 and 100. A total weight of zero gives
                // a division by zero here.
                int colWidth = (int)((m_columns[iCol].m_fillWeight / totalFillWeight) * ScreenSize.X);
                
                // adjust for align type
                if (m_columns[iCol].m_alignment == TextActor.Alignment.Center)
                {
                    // Center and Right alignment move the anchor inside this column only. intPos
                    // is reset to the plain left edge at the end of each iteration.
                    intPos += colWidth / 2;
                }
                else if (m_columns[iCol].m_alignment == TextActor.Alignment.Right)
                {
                    intPos += colWidth;
                }

                // position cell data and header
                if (m_bShowColumnHeaders)
                {
                    m_columns[iCol].m_header.ScreenPosition = new Vector2(ScreenPosition.X + intPos, ScreenPosition.Y);
                }
                for (int iRow = 0; iRow < m_rows.Count; ++iRow)
                {
                    // Rows outside the shown window, or every row when rows or the table are hidden,
                    // are made invisible and keep their old positions.
                    if (iRow < m_showRowIndexStart || iRow > m_showRowIndexEnd || !m_bRowsVisible || !Visible)
                    {
                        m_rows[iRow].Visible = false;
                        continue;
                    }
                    else
                    {
                        m_rows[iRow].Visible = true;
                    }

                    if (iCol < m_rows[iRow].m_colData.Count && m_rows[iRow].m_colData != null)
                    {
                        // Example with spacing 20, header spacing 20 and start 3: row 5 is placed
                        // at Y + 20*2 + 20 = Y + 60.
                        float rowY = ((m_rowSpacing * (iRow - m_showRowIndexStart))) + (m_bShowColumnHeaders ? m_headerSpacing : 0);
                        m_rows[iRow].m_colData[iCol].ScreenPosition = new Vector2(this.ScreenPosition.X + intPos, this.ScreenPosition.Y + rowY);
                    }
                }


                floatPos += colWidth;
                intPos = floatPos;
            }
        }

        private float GetTotalFillWeight()
        {
            float totalWeight = 0.0f;
            for (int iCol = 0; iCol < m_columns.Count; ++iCol)
            {
                totalWeight += m_columns[iCol].m_fillWeight;
            }
            return totalWeight;
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();
            if(m_scrollBar != null)
            {
                World.Instance.Add(m_scrollBar, LayerName);
            }

            // add all the column headers
            if (m_bShowColumnHeaders)
            {
                for (int iCol = 0; iCol < m_columns.Count; ++iCol)
                {
                    World.Instance.Add(m_columns[iCol].m_header, LayerName);
                }
            }

            // add all of the rows and columns
            for (int iRow = 0; iRow < m_rows.Count; ++iRow)
            {
                for (int iCol = 0; iCol < m_rows[iRow].m_colData.Count; ++iCol)
                {
                    World.Instance.Add(m_rows[iRow].m_colData[iCol], LayerName);
                }
            }
        }

        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            if(m_scrollBar != null)
            {
                World.Instance.Remove(m_scrollBar);
            }

            // remove all the column headers
            if (m_bShowColumnHeaders)
            {
                for (int iCol = 0; iCol < m_columns.Count; ++iCol)
                {
                    World.Instance.Remove(m_columns[iCol].m_header);
                }
            }
            
            // remove all the rows/columns
            for (int iRow = 0; iRow < m_rows.Count; ++iRow)
            {
                for (int iCol = 0; iCol < m_rows[iRow].m_colData.Count; ++iCol)
                {
                    World.Instance.Remove(m_rows[iRow].m_colData[iCol]);
                }
            }
        }

        // focus events
        protected override void OnFocusGained()
        {
            InputManager.Instance.RegisterTouchListener(this);
            InputManager.Instance.RegisterMouseListener(this);
            GestureManager.Instance.RegisterGestureListener(this);
        }

        protected override void OnFocusLost()
        {
            InputManager.Instance.UnregisterTouchListener(this);
            InputManager.Instance.UnregisterMouseListener(this);
            GestureManager.Instance.UnregisterGestureListener(this);

            if (m_selRow < 0 || m_selRow >= m_rows.Count)
            {
                // An invalid selection is replaced by starting the search after row 0, so row 1 is
                // tried first and row 0 last.
                Select(GetNextEnabledIndex(0), false);
            }
            else
            {
                Select(m_selRow, false);
            }
        }
        #endregion

        #region Custom Table Touches

        /// <summary>
        /// Un-disables the specified row, so that the row can be selected again.
        /// </summary>
        /// <param name="row">The index of the row to un-disable.</param>
        public void Enable(int row)
        {
            if (row >= 0 && row < m_rows.Count)
            {
                for (int iCol = 0; iCol < m_rows[row].m_colData.Count; ++iCol)
                {
                    m_rows[row].m_colData[iCol].Enabled = true;
                    // Re-enabling restores the selected or unselected color depending on whether
                    // this row is currently selected.
                    m_rows[row].m_colData[iCol].Color = m_selRow == row ? m_selectedColor : m_unselectedColor;
                }
            }
        }

        /// <summary>
        /// Disables the specified row, so that the row cannot be selected.
        /// </summary>
        /// <param name="row">The index of the row to disable.</param>
        public void Disable(int row)
        {
            if (row >= 0 && row < m_rows.Count)
            {
                for (int iCol = 0; iCol < m_rows[row].m_colData.Count; ++iCol)
                {
                    m_rows[row].m_colData[iCol].Enabled = false;
                    m_rows[row].m_colData[iCol].Color = m_disabledColor;
                }
                if (row == m_selRow)
                {
                    GetNextEnabledIndex(m_selRow);
                }
            }
        }
        #endregion

        #region Protected methods
        protected virtual void Select(int newIndex, bool bPlaySound)
        {
            int prevRow = m_selRow;
            m_selRow = newIndex;

            if (m_selRow >= 0 && m_selRow < m_rows.Count)
            {
                // call the event handler
                if(OnSelected != null)
                {
                    // OnSelected fires even when the index is unchanged, for example from
                    // RemoveRow or focus loss.
                    OnSelected(this, System.EventArgs.Empty);
                }
            }
            else 
            {
                // An out-of-range index clears the selection, and OnSelected is not raised for it.
                m_selRow = -1;
            }

            // The select sound plays only for input-driven moves to a different row.
            if (bPlaySound && prevRow != newIndex && SoundCue_Select != null && SoundCue_Select.Length > 0)
            {
                World.Instance.SoundManager.PlayInGameSound(SoundCue_Select, this);
            }

            // Highlight the selected item & show/hide the relevant elements, depending on scrolling
            for (int iRow = 0; iRow < m_rows.Count; ++iRow)
            {
                // If item is disabled...
                if (m_rows[iRow].m_colData.Count <= 0 || !m_rows[iRow].m_colData[0].Enabled)
                {
                    for (int iCol = 0; iCol < m_rows[iRow].m_colData.Count; ++iCol)
                    {
                        m_rows[iRow].m_colData[iCol].Color = m_disabledColor;
                        m_rows[iRow].m_colData[iCol].DropShadowColor = Color.Transparent;
                    }
                    continue;
                }
                // ...else enable the disabled item
                else if (iRow == m_selRow)
                {
                    for (int iCol = 0; iCol < m_rows[iRow].m_colData.Count; ++iCol)
                    {
                        m_rows[iRow].m_colData[iCol].Color = m_selectedColor;
                        m_rows[iRow].m_colData[iCol].DropShadowColor = m_selectedDropShadow;
                    }
                }
                else
                {
                    for (int iCol = 0; iCol < m_rows[iRow].m_colData.Count; ++iCol)
                    {
                        m_rows[iRow].m_colData[iCol].Color = m_unselectedColor;
                        m_rows[iRow].m_colData[iCol].DropShadowColor = Color.Transparent;
                    }
                }
            }

            // Modify the start/end range for displaying the selected item
            if (m_selRow != -1)
            {
                if (m_selRow > m_showRowIndexEnd)
                {
                    // Scrolling down makes the selected row the bottom of the window, with start
                    // clamped to 0. Example with 4 shown rows and selection 9: rows 6 to 9 are
                    // shown.
                    m_showRowIndexEnd = m_selRow;
                    m_showRowIndexStart = Util.MathUtil.Clamp(m_showRowIndexEnd - (m_showRowNum - 1), 0, m_showRowIndexEnd);
                }
                else if (m_selRow < m_showRowIndexStart)
                {
                    // Scrolling up makes the selected row the top of the window.
                    m_showRowIndexStart = m_selRow;
                    m_showRowIndexEnd = Util.MathUtil.Clamp(m_showRowIndexStart + m_showRowNum - 1, m_showRowIndexStart, m_rows.Count - 1);
                }

                if(m_scrollBar != null)
                {
                    // This keeps the scroll bar thumb in step with the selection. The bar's range
                    // is 0 to row count - 1.
                    m_scrollBar.Value = m_selRow;
                }
            }
        }

        protected int GetPrevEnabledIndex(int index)
        {
            if (m_rows.Count <= 0)
            {
                return -1;
            }
            // A negative index (no selection) is treated as 0, so the search starts from the last
            // row.
            if (index < 0)
            {
                index = 0;
            }
            for (int iRow = 0; iRow <= m_rows.Count; ++iRow)
            {
                // Steps backwards from index with wrap-around. From index 0 with 5 rows the order
                // is 4, 3, 2, 1, 0. On the final pass the value stays negative even after adding
                // the count, so the >= 0 test skips it.
                int selRow = (index - (iRow + 1));
                if (selRow < 0)
                {
                    selRow += m_rows.Count;
                }
                if(selRow >= 0 && m_rows[selRow].m_colData.Count > 0 && m_rows[selRow].m_colData[0].Enabled)
                {
                    return selRow;
                }
            }
            return -1;
        }

        protected int GetNextEnabledIndex(int index)
        {
            if (m_rows.Count <= 0)
            {
                return -1;
            }
            // An index past the end is clamped to the last row, so after a removal at the bottom
            // the search wraps to the top first.
            if (index >= m_rows.Count)
            {
                index = m_rows.Count - 1;
            }
            for (int iRow = 1; iRow <= m_rows.Count; ++iRow)
            {
                // Steps forwards from the row after index with wrap-around. With 5 rows and index
                // 4 the order is 0, 1, 2, 3, 4. An index of -1 starts the search at row 0.
                int selRow = (iRow + index) % m_rows.Count;
                if (m_rows[selRow].m_colData.Count > 0 && m_rows[selRow].m_colData[0].Enabled)
                {
                    return selRow;
                }
            }
            return -1;
        }

        /// <summary>
        /// Renders the UIWidget.
        /// </summary>
        /// <param name="aCamera">The camera object.</param>
        /// <param name="aDevice">The current device that the game is running on.</param>
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // Backgrounds are drawn first, and base.Render is called afterwards so the text lands
            // on top.
            World.Instance.RenderStateManager.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);

            // render the background colors

            // unselected background color
            if(m_unselectedBackgroundColor.A > 0)
            {
                // Without a texture the default texture is tinted with the color. A fully
                // transparent color skips drawing altogether.
                Texture2D unselectedTexture = m_rowUnselectedBackroundTexture ?? Actor.GetDefaultTexture();
                for (int iRow = m_showRowIndexStart; iRow <= m_showRowIndexEnd && iRow < m_rows.Count; ++iRow)
                {
                    if (m_selRow != iRow)
                    {
                        BoundingBox2D? rowBB = GetRowBB(iRow);
                        if (rowBB != null)
                        {
                            Rectangle r = new Rectangle((int)rowBB.Value.Min.X, (int)rowBB.Value.Min.Y, (int)(rowBB.Value.Max.X - rowBB.Value.Min.X), (int)(rowBB.Value.Max.Y - rowBB.Value.Min.Y));
                            World.Instance.RenderStateManager.Draw(unselectedTexture, r, null, m_unselectedBackgroundColor);
                        }
                    }
                }
            }

            // selected background color
            if (m_selectedBackgroundColor.A > 0)
            {
                Texture2D selectedTexture = m_rowSelectedBackroundTexture ?? Actor.GetDefaultTexture();
                BoundingBox2D? rowBB = GetRowBB(m_selRow);
                if (rowBB != null)
                {
                    Rectangle r = new Rectangle((int)rowBB.Value.Min.X, (int)rowBB.Value.Min.Y, (int)(rowBB.Value.Max.X - rowBB.Value.Min.X), (int)(rowBB.Value.Max.Y - rowBB.Value.Min.Y));
                    World.Instance.RenderStateManager.Draw(selectedTexture, r, null, m_selectedBackgroundColor);
                }
            }

            base.Render(aCamera, aDevice);
        }

        private BoundingBox2D? GetRowBB(int rowIndex)
        {
            // Returns null for rows outside the shown window, including -1 when nothing is
            // selected, so no background is drawn and no hit test passes for them.
            if (rowIndex < m_showRowIndexStart || rowIndex > m_showRowIndexEnd)
                return null;

            // Row boxes are built in resolution-adjusted window pixels, matching what touch and
            // mouse coordinates are tested against. Cell positions, by contrast, are set in base
            // units.
            float resolutionMultiplier = 1.0f;
            switch (BaseResolutionAdjustSize)
            {
                case BaseResolutionAdjust.ByXY:
                case BaseResolutionAdjust.ByY:
                    resolutionMultiplier = (float)World.Instance.Camera.WindowHeight / (float)UIWidget.BaseWindowHeight;
                    break;
                case BaseResolutionAdjust.ByX:
                    resolutionMultiplier = (float)World.Instance.Camera.WindowWidth / (float)UIWidget.BaseWindowWidth;
                    break;
            }

            // find where the row is


            float headerOffset = (m_bShowColumnHeaders ? m_headerSpacing * resolutionMultiplier : 0.0f);
            // Example with spacing 20, multiplier 1.5 and start 2: row 4 spans 60 to 90 pixels
            // below the header offset.
            float rowYMin = ((rowIndex - m_showRowIndexStart) * (m_rowSpacing * resolutionMultiplier));
            float rowYMax = ((rowIndex - m_showRowIndexStart + 1) * (m_rowSpacing * resolutionMultiplier));
            Vector2 rowMin = new Vector2(ResolutionAdjustedScreenPosition.X, ResolutionAdjustedScreenPosition.Y + rowYMin + headerOffset + 0);
            Vector2 rowMax = new Vector2(ResolutionAdjustedScreenPosition.X + ResolutionAdjustedScreenSize.X, ResolutionAdjustedScreenPosition.Y + rowYMax + headerOffset + 0);
            return new BoundingBox2D(rowMin, rowMax);
        }

        private bool ClickScrollBar(Vector2 screenCoordinates)
        {
            if (m_scrollBar == null)
            {
                return false;
            }

            if(m_scrollBar.ClickBar(screenCoordinates))
            {
                // Clicking the bar moves the selection to the bar's value, with no sound.
                Select(m_scrollBar.Value, false);
                return true;
            }
            return false;
        }
        #endregion

        #region ITouchListener Members

        public void TouchReset()
        {
        }

        public virtual bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            // Touch events select rows but return false, so other listeners still receive the
            // touch.
            PickRow(screenCoordinates);
            return false;
        }

        public virtual bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            PickRow(screenCoordinates);
            return false;
        }

        public virtual bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            PickRow(screenCoordinates);
            return false;
        }

        public virtual bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            return false;
        }
        #endregion

        #region IGestureListener Members

        public virtual bool TouchGestureDownEvent(GestureManager.Touch touch)
        {
            return false;
        }

        public virtual bool TouchGestureMotionEvent(GestureManager.Touch touch)
        {
            return false;
        }


        public virtual bool TouchGestureUpEvent(GestureManager.Touch touch)
        {
            return false;
        }

        public virtual bool TouchGestureEvent(GestureManager.Touch[] touches)
        {
            // Only the first touch is read. An upward drag, where the origin is below the current
            // position, moves the selection up.
            if (touches[0].type == GestureManager.Touch.Type.Drag)
            {
                if (touches[0].origin.Y > touches[0].curPos.Y)
                {
                    MoveUp();
                }
                else if(touches[0].origin.Y < touches[0].curPos.Y)
                {
                    MoveDown();
                }
                // Any drag is consumed, even one with no vertical movement.
                return true;
            }
            return false;
        }
        #endregion

        #region IMouseListener Members

        public bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button != InputManager.MouseButton.Left)
            {
                return false;
            }

            if(ClickScrollBar(screenCoordinates))
            {
                return true;
            }

            return PickRow(screenCoordinates);
        }

        public bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        public bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            // Holding the left button while moving drags the scroll bar. Otherwise hovering
            // selects rows unless NeedsMouseClickToSelect is set.
            if (InputManager.Instance.IsMouseButtonDown(InputManager.MouseButton.Left) && ClickScrollBar(screenCoordinates))
            {
                return true;
            }
            return (NeedsMouseClickToSelect == false) && PickRow(screenCoordinates);
        }

        private bool PickRow(Vector2 screenCoordinates)
        {
            if (m_rows.Count > 0)
            {
                // Only the shown rows are hit-tested, and disabled rows are skipped.
                for (int iRow = m_showRowIndexStart; iRow <= m_showRowIndexEnd; ++iRow)
                {
                    if (m_rows[iRow].m_colData.Count > 0 && m_rows[iRow].m_colData[0].Enabled)
                    {
                        BoundingBox2D? bb = GetRowBB(iRow);
                        if (bb != null && bb.Value.Contains(screenCoordinates))
                        {
                            Select(iRow, true);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool MouseWheelEvent(int scrollValue, int delta)
        {
            // A positive wheel delta moves the selection up and a negative delta moves it down,
            // using the same page events as the keys.
            if (delta > 0)
            {
                MoveUp();
                return true;
            }
            else if(delta < 0)
            {
                MoveDown();
                return true;
            }
            return false;
        }

        public bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }
        #endregion
    }
}
