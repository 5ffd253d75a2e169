/*
 * A three-column leaderboard table that stages row text off to the side and rebuilds its visible
 * rows on the next Update. Callers call RowUpdateStart to blank the staged data and arm a rebuild,
 * then RowUpdate once per row. Each row's column texts are trimmed to fit and joined with newlines
 * into a reused StringBuilder. Update splits each staged entry back into columns, adds the rows
 * with their user data, picks a selection and disarms the rebuild. In preview mode selection
 * requests are ignored and a header strip is drawn behind the column headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
	public class LeaderboardUITable : AngelXNA.UI.UITable 
	{
        /// <summary>
        /// Preview tables pass false as the base's second argument, and their Select override also
        /// drops every selection change.
        /// </summary>
        public LeaderboardUITable( bool isPreview, Color selectedBGColor ) : base(3, !isPreview)
        {
            m_bIsPreview = isPreview;
            m_bShowColumnHeaders = true;
            Color_ColumnHeader = Color.Black;
            Color_Selected = Color.White;
            Color_SelectedBackground = selectedBGColor;
            Color_Unselected = Color.Black;
            Color_UnselectedBackground = new Color(255,255,255,255);
            Color_SelectedDropShadow = Color.Black;
            Color_Disabled = Color.Gray;
            ClientDock = UIWidget.ClientDockType.TopLeft;
            FontName = "ShowcardGothicUITiny";
            // High-resolution devices get tighter rows, 30 against 34.
            if (skullsoftheshogun.droid.MainActivity.HighRes)
                RowSpacing = 30;
            else
                RowSpacing = 34;
            HeaderSpacing = 30;
            CellFontName = "ShowcardGothicRetina";

			Texture2D gradientBackground = null;
			// If the gradient fails to load, rows get a null background texture. Every exception
			// except ThreadAbortException is swallowed, and that one is rethrown.
			try {
				gradientBackground = World.Instance.LoadContent<Texture2D>( "UI/leaderboards_gradient", 0 );
			
			} catch ( System.Threading.ThreadAbortException e ) {
				throw e;
			
			} catch {
			}
			RowUnselectedBackgroundTexture = gradientBackground;
				
            AddColumn(TBS.Properties.AllResources.DLG_LBOARDS_RANK, 12, TextActor.Alignment.Center);
            // The leading spaces pad the player header text inside its column.
            AddColumn("        " + TBS.Properties.AllResources.DLG_LBOARDS_PLAYER_GENERIC, 40);
            AddColumn(TBS.Properties.AllResources.DLG_LBOARDS_COMPLETE, 35, TextActor.Alignment.Center);
        }

        protected override void Select(int newIndex, bool bPlaySound)
        {
            if ( !m_bIsPreview )
                base.Select(newIndex, bPlaySound);
        }

        public bool IsStarted { get; set; }
 
        /// <summary>
        /// Entries are blanked rather than removed, so RowUpdate can reuse them. An empty
        /// StringBuilder is what marks an entry as free.
        /// </summary>
        private void ClearRowUpdateData()
        {
            for (int i = 0; i < m_rowData.Count; i++)
            {
                if (m_rowData[i] != null)
                {
                    m_rowData[i].m_strBldr.Remove(0, m_rowData[i].m_strBldr.Length);
                    m_rowData[i].m_userData = null;
                }
            }
        }

        public override void Render(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
        {
            // The strip spans the table's full width and is m_headerSpacing tall, filled with the
            // selected background color.
            if ( m_bIsPreview && m_bShowColumnHeaders )
            {
                Texture2D texture = AngelXNA.Actors.Actor.GetDefaultTexture();
                Vector2 vMin = new Vector2(ResolutionAdjustedScreenPosition.X, ResolutionAdjustedScreenPosition.Y);
                Vector2 vMax = new Vector2(
                                ResolutionAdjustedScreenPosition.X + ResolutionAdjustedScreenSize.X,
                                ResolutionAdjustedScreenPosition.Y + m_headerSpacing);
                Rectangle r = new Rectangle((int)vMin.X, (int)vMin.Y, (int)(vMax.X - vMin.X), (int)(vMax.Y - vMin.Y));
                World.Instance.RenderStateManager.Draw(texture, r, null, m_selectedBackgroundColor);
            }

            base.Render(aCamera,aDevice);
        }

        public void RowUpdateStart( bool bSelectLast )
        {
            ClearRowUpdateData();
            m_bUpdateData = true;
            m_bUpdateSelectLast = bSelectLast;
        }

        /// <summary>
        /// The first free entry is reused before a new one is added. cols is trimmed in place, and
        /// each index must have a matching column, so passing more than three texts would index
        /// past m_columns.
        /// </summary>
        public void RowUpdate(object userData, params string[] cols)
        {
            StringBuilder sb = null;
            int i;
            for (i = 0; i < m_rowData.Count; ++i)
            {
                // Reuse a blank entry if any exist
                if (m_rowData[i] != null && m_rowData[i].m_strBldr.Length == 0)
                {
                    m_rowData[i].m_userData = userData;
                    sb = m_rowData[i].m_strBldr;
                    break;
                }
            }
            if (sb == null)
            {
                // Create new data
                RowUpdateData newData = new RowUpdateData(userData);
                sb = newData.m_strBldr;
                m_rowData.Add(newData);
            }

            // Calculate the total amount of weight in columns
            float totWeight = 0;
            for (int colIndex = 0; colIndex < m_columns.Count; ++colIndex)
            {
                totWeight += m_columns[colIndex].m_fillWeight;
            }

            for (i = 0; i < cols.Length; ++i)
            {
                // Trim text down to the width of the column
                Vector2 ext = FontCache.Instance.GetTextExtents(cols[i], CellFontName);
                // The width is this column's share of the total weight times the table width. With
                // weights 12, 40 and 35 (total 87) and ScreenSize.X of 870, the player column is
                // (40/87)*870 = 400 pixels.
                int colWidth = (int)(( m_columns[i].m_fillWeight / totWeight ) * ScreenSize.X); 
                bool bTrimmed = false;
                // One character is dropped at a time until the text fits or a single character is
                // left. A period is then appended to mark the cut.
                while (ext.X > colWidth && cols[i].Length > 1)
                {
                    cols[i] = cols[i].Substring(0, cols[i].Length - 1);
                    ext = FontCache.Instance.GetTextExtents(cols[i], CellFontName);
                    bTrimmed = true;
                }
                if (bTrimmed)
                {
                    cols[i] += ".";
                }
                sb.Append(cols[i]);
                // Separators go only between columns, so Split in Update gives back one field per
                // column unless a text itself contains a newline.
                if (i < cols.Length - 1)
                {
                    sb.Append( '\n' );
                }
            }
        }

        public override void Update(GameTime aTime)
        {
            int i;
            string[] stringData;

            if (m_bUpdateData)
            {
				// The rebuild runs under a lock on the table.
				lock ( this ) {
					ClearRows();
			        for (i = 0; i < m_rowData.Count; ++i)
			        {
			            // The rebuild stops at the first blank entry, so any entries after it are
			            // not shown.
			            if (m_rowData[i] == null || m_rowData[i].m_strBldr == null || m_rowData[i].m_strBldr.Length <= 0 )
			            {
			                break;
			            }

			            stringData = m_rowData[i].m_strBldr.ToString().Split('\n');
			
			            // Validate parameters
			            if (stringData == null || stringData.Length < 3)
			            {
			                break;
			            }
			            AddRow(stringData);
			            // Row i matches entry i because the earlier breaks prevent any entry from
			            // being skipped.
			            SetRowUserData(i, m_rowData[i].m_userData);
			        }
			
			        // Select-last takes precedence. Otherwise AutoSelectRow is applied once and
			        // then reset to -1.
			        if (m_bUpdateSelectLast && NumRows > 0)
			            SelectedRow = NumRows - 1;
			        else if ( AutoSelectRow >= 0 && NumRows > 0 )
			        {
			            SelectedRow = AutoSelectRow;
			            AutoSelectRow = -1;
			        }
			
			        m_bUpdateData = false;
			        m_bUpdateSelectLast = false;
				}
            }
            
            base.Update( aTime );
        }

        /// <summary>
        /// Staged text and any pending rebuild are discarded, so a re-added table starts empty.
        /// </summary>
        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            ClearRowUpdateData();
            m_bUpdateData = false;
            m_bUpdateSelectLast = false;
        }

        /// <summary>
        /// One staged row: its newline-joined column text plus the caller's user data for that row.
        /// </summary>
        private class RowUpdateData
        {
            public RowUpdateData(object userData)
            {
                m_userData = userData;
            }

            public object m_userData;
            public StringBuilder m_strBldr = new StringBuilder();
        }

        private bool m_bIsPreview;
        private List<RowUpdateData> m_rowData = new List<RowUpdateData>(10);
        private bool m_bUpdateData;
        private bool m_bUpdateSelectLast;
        /// <summary>
        /// This field starts at 0, so the first rebuild selects row 0 unless select-last is set. -1
        /// means no pending selection.
        /// </summary>
        public int AutoSelectRow;
	}
}
