/*
 * Stores one short value per node of a NavigationGrid, indexed as row times NumColumns plus
 * column. It offers whole-map arithmetic with another map, clamping and normalising, and spreading
 * a value from one node over a square window with linear or exponential falloff. Operations
 * between two maps index directly when both share the same grid object; otherwise they sample the
 * other map at each node's world position. The propagation methods skip blocked nodes unless
 * BlockFalloff is positive, in which case it scales the falloff there. Debug methods draw each
 * cell through the overlay as a coloured box or as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA.AI;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using AngelXNA.Level;
using AngelXNA.Actors;

namespace TBS
{
	public class InfluenceMap
	{
		/// <summary>
		/// Each result is cast back to short after every operation, so values outside the short
		/// range do not saturate at its limits.
		/// </summary>
		protected short[] m_map;
		protected NavigationGrid m_grid;

		public int NumColumns
		{
			get { return m_grid.NumColumns; }
		}

		public int NumRows
		{
			get { return m_grid.NumRows; }
		}

		public float CellWidth
		{
			get { return m_grid.CellWidth; }
		}

		public float CellHeight
		{
			get { return m_grid.CellHeight; }
		}

		public float GridWidth
		{
			get { return m_grid.GridWidth; }
		}

		public float GridHeight
		{
			get { return m_grid.GridHeight; }
		}

		/// <summary>
		/// Scales the falloff on blocked nodes during propagation; a value of zero or less skips
		/// blocked nodes entirely.
		/// </summary>
		public float BlockFalloff
		{
			get;
			set;
		}

		public InfluenceMap(NavigationGrid navGrid)
		{
			m_grid = navGrid;
			// The array size is fixed from the grid at construction, tying the map to that grid's
			// node count.
			m_map = new short[navGrid.NumColumns * navGrid.NumRows];
		}

		public void Clear()
		{
			for (int i = 0; i < m_map.Length; i++)
			{
				m_map[i] = 0;
			}
		}

		public Vector2 GetNodePosition(int nodeID)
		{
			return m_grid.GetNodePosition(nodeID);
		}

		public int GetNodeID(Vector2 pos)
		{
			return m_grid.GetNodeID(pos);
		}
		
		public int FindNearestUnblockedNodeID(Vector2 pos)
		{
			return m_grid.FindNearestNode(pos);
		}

		public int GetValue(int nodeID)
		{
			return m_map[nodeID];
		}

		public void GetRange(out int minVal, out int maxVal)
		{
			// An empty map reports 0 for both bounds.
			if (m_map.Length <= 0)
			{
				minVal = 0;
				maxVal = 0;
				return;
			}

			minVal = m_map[0];
			maxVal = m_map[0];

			for (int i = 1; i < m_map.Length; i++)
			{
				if (m_map[i] < minVal)
				{
					minVal = m_map[i];
				}

				if (m_map[i] > maxVal)
				{
					maxVal = m_map[i];
				}
			}
		}

		public short GetValue(Vector2 pos)
		{
			int nodeID = GetNodeID(pos);
			// Positions with a negative node ID read as 0, so they contribute nothing when another
			// map samples this one.
			if (nodeID < 0)
				return 0;

			return m_map[nodeID];
		}

		public void SetValue(int nodeID, int value)
		{
			m_map[nodeID] = (short)value;
		}

		public void AddValue(int val)
		{
			for (int i = 0; i < m_map.Length; i++)
			{
				// The same offset is added to every node, blocked or not.
				m_map[i] += (short)val;
			}
		}

		public void AddValues(InfluenceMap addInMap)
		{
			if (addInMap == null) return;
			// Reference equality of the grid chooses the path; direct indexing relies on both
			// arrays matching that grid's node count.
			bool bUseDirect = this.m_grid == addInMap.m_grid;
			if (bUseDirect)
			{
				for (int i = 0; i < m_map.Length; i++)
				{
					m_map[i] += addInMap.m_map[i];
				}
			}
			else
			{
				for (int i = 0; i < m_map.Length; i++)
				{
					// With different grids, this node's world position is looked up in the other
					// map, and off-grid positions add 0.
					m_map[i] += addInMap.GetValue(GetNodePosition(i));
				}
			}
		}

		public void AddValues(InfluenceMap addInMap, short clampMin, short clampMax)
		{
			if (addInMap == null) return;
			bool bUseDirect = this.m_grid == addInMap.m_grid;
			for (int i = 0; i < m_map.Length; i++)
			{
				if (bUseDirect)
				{
					m_map[i] += addInMap.m_map[i];
				}
				else
				{
					m_map[i] += addInMap.GetValue(GetNodePosition(i));
				}

				// A negative bound switches that side of the clamp off: clampMin 0 with clampMax
				// -1 only floors values at 0.
				if (clampMin >= 0 && clampMax >= 0)
				{
					m_map[i] = (short)MathUtil.Clamp(m_map[i], clampMin, clampMax);
				}
				else if (clampMin >= 0)
				{
					m_map[i] = Math.Max(m_map[i], clampMin);
				}
				else if (clampMax >= 0)
				{
					m_map[i] = Math.Min(m_map[i], clampMax);
				}
			}
		}

		public void SubtractValues(InfluenceMap subInMap)
		{
			if (subInMap == null) return;
			bool bUseDirect = this.m_grid == subInMap.m_grid;
			if (bUseDirect)
			{
				for (int i = 0; i < m_map.Length; i++)
				{
					m_map[i] -= subInMap.m_map[i];
				}
			}
			else
			{
				for (int i = 0; i < m_map.Length; i++)
				{
					m_map[i] -= subInMap.GetValue(GetNodePosition(i));
				}
			}
		}

		public void MultiplyValues(InfluenceMap multMap)
		{
			if (multMap == null) return;
			bool bUseDirect = this.m_grid == multMap.m_grid;
			if (bUseDirect)
			{
				for (int i = 0; i < m_map.Length; i++)
				{
					m_map[i] *= multMap.m_map[i];
				}
			}
			else
			{
				for (int i = 0; i < m_map.Length; i++)
				{
					m_map[i] *= multMap.GetValue(GetNodePosition(i));
				}
			}
		}

		public void SubtractValues(InfluenceMap subInMap, int clampMin, int clampMax)
		{
			if (subInMap == null) return;
			bool bUseDirect = this.m_grid == subInMap.m_grid;
			for (int i = 0; i < m_map.Length; i++)
			{
				if (bUseDirect)
				{
					m_map[i] -= subInMap.m_map[i];
				}
				else
				{
					m_map[i] -= subInMap.GetValue(GetNodePosition(i));
				}

				if (clampMin >= 0 && clampMax >= 0)
				{
					m_map[i] = (short)MathUtil.Clamp(m_map[i], clampMin, clampMax);
				}
				else if (clampMin >= 0)
				{
					m_map[i] = (short)Math.Max(m_map[i], clampMin);
				}
				else if (clampMax >= 0)
				{
					m_map[i] = (short)Math.Min(m_map[i], clampMax);
				}
			}
		}

		public void AbsValues()
		{
			for (int i = 0; i < m_map.Length; i++)
			{
				m_map[i] = Math.Abs(m_map[i]);
			}
		}

		public void AbsNegValues()
		{
			for (int i = 0; i < m_map.Length; i++)
			{
				// Every value ends up zero or negative: 5 and -5 both become -5.
				m_map[i] = (short)-Math.Abs(m_map[i]);
			}
		}

		public void NegateValues()
		{
			for (int i = 0; i < m_map.Length; i++)
			{
				m_map[i] = (short)(-m_map[i]);
			}
		}

		public void ClampValues(int minVal, int maxVal)
		{
			for (int i = 0; i < m_map.Length; i++)
			{
				m_map[i] = (short)MathUtil.Clamp(m_map[i], minVal, maxVal);
			}
		}

		public void Normalize(int minNorm, int maxNorm, bool bIgnoreBlockedCells)
		{
			int tmp;

			if (minNorm > maxNorm)
			{
				tmp = maxNorm;
				maxNorm = minNorm;
				minNorm = tmp;
			}

			int minVal, maxVal;
			// The source range covers every node, blocked ones included, even when
			// bIgnoreBlockedCells is set.
			GetRange(out minVal, out maxVal);

			float valRange = (maxVal - minVal);
			float normRange = (maxNorm - minNorm);

			if (minVal == maxVal)
			{
				// A flat map cannot be scaled, so each node takes the midpoint; a target of 0 to
				// 100 gives 50.
				int newVal = ((maxNorm - minNorm) / 2) + minNorm;
				for (int i = 0; i < m_map.Length; i++)
				{
					m_map[i] = (short)newVal;
				}
			}
			else
			{
				for (int i = 0; i < m_map.Length; i++)
				{
                    if (!bIgnoreBlockedCells || !m_grid.IsNodeBlocked(i ))
                    {
                        // This is a linear rescale. With a source range of -20 to 80, a value of
                        // 30 lies 50 percent of the way and maps to 50 on a 0 to 100 target. When
                        // bIgnoreBlockedCells is set, blocked nodes keep their old value.
                        float percentage = ((float)m_map[i] - minVal) / valRange;
                        m_map[i] = (short)((int)(percentage * normRange) + minNorm);
                    }
				}
			}
		}

		public void CopyFrom(InfluenceMap map)
		{
			if (map == null)
			{
				return;
			}

			// This map's array must be at least as long as the source's.
			map.m_map.CopyTo(m_map, 0);
		}

		public void PropagateAddLinearFalloff(Vector2 pos, int value, float falloff, int maxRange)
		{
			PropagateAddLinearFalloff(GetNodeID(pos), value, falloff, maxRange);
		}

		public void PropagateAddLinearFalloff(int nodeID, int value, float falloff, int maxRange)
		{
			float falloffValue;
			int propagateID;

			int gridRow, gridColumn;
			m_grid.GetGridCoordinates(nodeID, out gridRow, out gridColumn);

			// The window is the square of side 2*maxRange+1 around the node, and rows and columns
			// past the grid edge are skipped.
			for (int r = (gridRow - maxRange); r <= (gridRow + maxRange); r++)
			{
				if (r >= m_grid.NumRows)
					break;

				if (r < 0)
					continue;

				int rowDist = Math.Abs(r - gridRow);

				for (int c = (gridColumn - maxRange); c <= (gridColumn + maxRange); c++)
				{
					if (c >= m_grid.NumColumns)
						break;

					if (c < 0)
						continue;

					propagateID = (r * m_grid.NumColumns) + c;
					falloffValue = falloff;
					if (m_grid.IsNodeBlocked(propagateID))
					{
						if (BlockFalloff <= 0)
							continue;

						falloffValue *= BlockFalloff;
					}
					int colDist = Math.Abs(gridColumn - c);

					// Distance is Euclidean in cells, so the window's corners count as farther
					// than maxRange.
					float dist = (float)Math.Sqrt((rowDist * rowDist) + (colDist * colDist));
					float finalFalloff = falloffValue * dist;
					// Cells where the falloff has used up the value are left alone. With value 10
					// and falloff 3, neighbours at distances 1, 2 and 3 gain 7, 4 and 1.
					bool br = value > 0 ? finalFalloff >= value : finalFalloff <= value;
					if (br)
						continue;

					// The remainder is truncated to short, so a remainder of 0.51 adds nothing.
					m_map[propagateID] += (short)(value - finalFalloff);
				}
			}
		}

		public void PropagateAddExpFalloff(Vector2 pos, int value, float falloff, int maxRange)
		{
			PropagateAddExpFalloff(GetNodeID(pos), value, falloff, maxRange);
		}

		public void PropagateAddExpFalloff(int nodeID, int value, float falloff, int maxRange)
		{
			int gridRow, gridColumn;
			m_grid.GetGridCoordinates(nodeID, out gridRow, out gridColumn);

			int propagateID;
			int rowStart = gridRow - maxRange < 0 ? 0 : gridRow - maxRange;
			int rowEnd = gridRow + maxRange >= m_grid.NumRows ? m_grid.NumRows - 1 : gridRow + maxRange;
			int colStart = gridColumn - maxRange < 0 ? 0 : gridColumn - maxRange;
			int colEnd = gridColumn + maxRange >= m_grid.NumColumns ? m_grid.NumColumns - 1 : gridColumn + maxRange;
			for (int r = rowStart; r <= rowEnd; r++)
			{
                if (r >= m_grid.NumRows)
                    break;

				if (r < 0)
					continue;

				int rowDist = Math.Abs(r - gridRow);

				for (int c = colStart; c <= colEnd; c++)
				{
                    if (c >= m_grid.NumColumns)
                        break;

					if (c < 0)
						continue;

					propagateID = (r * m_grid.NumColumns) + c;
					float falloffValue = falloff;
					if (m_grid.IsNodeBlocked(propagateID))
					{
						if (BlockFalloff <= 0)
							continue;

						falloffValue *= BlockFalloff;
					}
					int colDist = Math.Abs(gridColumn - c);

					float dist = (float)Math.Sqrt((rowDist * rowDist) + (colDist * colDist));
					// The falloff is exponential: value times falloff to the power of the
					// distance, with no cut-off. Value 100 with falloff 0.5 gives 50 one cell away
					// and 25 two cells away.
					float fallDist = (float)(Math.Pow(falloffValue, dist));
					m_map[propagateID] += (short)(value * fallDist);
				}
			}
		}

		public void PropagateMaxLinearFalloff(Vector2 pos, int value, float falloff, int maxRange)
		{
			PropagateMaxLinearFalloff(GetNodeID(pos), value, falloff, maxRange);
		}

		public void PropagateMaxLinearFalloff(int nodeID, int value, float falloff, int maxRange)
		{
			int gridRow, gridColumn;
			m_grid.GetGridCoordinates(nodeID, out gridRow, out gridColumn);

			for (int r = gridRow - maxRange; r <= gridRow + maxRange; r++)
			{
                if (r >= m_grid.NumRows)
                    break;

				if (r < 0)
					continue;

				int rowDist = Math.Abs(r - gridRow);

				for (int c = gridColumn - maxRange; c <= gridColumn + maxRange; c++)
				{
                    if (c >= m_grid.NumColumns)
                        break;

					if (c < 0)
						continue;

					int propagateID = (r * m_grid.NumColumns) + c;
					float falloffValue = falloff;
					if (m_grid.IsNodeBlocked(propagateID))
					{
						if (BlockFalloff <= 0)
							continue;

						falloffValue *= BlockFalloff;
					}
					int colDist = Math.Abs(gridColumn - c);

					float dist = (float)Math.Sqrt((rowDist * rowDist) + (colDist * colDist));
					float finalFalloff = falloffValue * dist;
					bool br = value > 0 ? finalFalloff >= value : finalFalloff <= value;
					if (br)
						continue;

					// Keeps the larger of the existing value and the falloff value, so overlapping
					// sources do not stack.
					m_map[propagateID] = (short)Math.Max(value - finalFalloff, m_map[propagateID]);
				}
			}
		}

		public void PropagateMaxExpFalloff(Vector2 pos, int value, float falloff, int maxRange)
		{
			PropagateMaxExpFalloff(GetNodeID(pos), value, falloff, maxRange);
		}

		public void PropagateMaxExpFalloff(int nodeID, int value, float falloff, int maxRange)
		{
			int gridRow, gridColumn;
			m_grid.GetGridCoordinates(nodeID, out gridRow, out gridColumn);

			for (int r = gridRow - maxRange; r <= gridRow + maxRange; r++)
			{
                if (r >= m_grid.NumRows)
                    break;

				if (r < 0)
					continue;

				int rowDist = Math.Abs(r - gridRow);

				for (int c = gridColumn - maxRange; c <= gridColumn + maxRange; c++)
				{
                    if (c >= m_grid.NumColumns)
                        break;

					if (c < 0)
						continue;

					int propagateID = (r * m_grid.NumColumns) + c;
					float falloffValue = falloff;
					if (m_grid.IsNodeBlocked(propagateID))
					{
						if (BlockFalloff <= 0)
							continue;

						falloffValue *= BlockFalloff;
					}
					int colDist = Math.Abs(gridColumn - c);

					float dist = (float)Math.Sqrt((rowDist * rowDist) + (colDist * colDist));
					float finalFalloff = (float)(Math.Pow(falloffValue, dist));
 					// Works like the linear max variant, but uses value times falloff to the power
 					// of the distance, as in PropagateAddExpFalloff.
 					m_map[propagateID] = (short)Math.Max(value * finalFalloff, m_map[propagateID]);
				}
			}
		}

		public void PropagateBitwiseOr(int nodeID, short value, int maxRange)
		{
			int gridRow, gridColumn;
			m_grid.GetGridCoordinates(nodeID, out gridRow, out gridColumn);

			// The nested squares of radius 0 up to maxRange-1 overlap and OR is idempotent, so the
			// bits are set in every cell of the square of radius maxRange-1. A maxRange of 2
			// covers a 3 by 3 block, and 0 covers nothing.
			for (int i = 0; i < maxRange; i++)
			{
				for (int r = (gridRow - i); r <= (gridRow + i); r++)
				{
					if (r < 0 || r >= m_grid.NumRows)
						continue;

					for (int c = (gridColumn - i); c <= (gridColumn + i); c++)
					{
						if (c < 0 || c >= m_grid.NumColumns)
							continue;

						m_map[r * m_grid.NumColumns + c] = (short)(m_map[r * m_grid.NumColumns + c] | value);
					}
				}
			}
		}

		public void DebugDisplay(int minValue, int maxValue, Color minColor, Color maxColor)
		{
			// Colours run from minColor through a black midpoint, whose alpha is the average of
			// the two ends, to maxColor.
			Color midColor = new Color((byte)0, (byte)0, (byte)0, (byte)(((float)minColor.A + (float)maxColor.A) * 0.5f));

			float range = maxValue - minValue;

			for (int i = 0; i < m_map.Length; i++)
			{
				Vector2 pos = GetNodePosition(i);
				// Values are clamped to the given range before scaling. With a range of 0 to 100,
				// a value of 25 lies a quarter of the way and takes the colour halfway between
				// minColor and the black midpoint.
				int val = MathUtil.Clamp(m_map[i], minValue, maxValue) - minValue;
				float percentage = val / range;
				Color c = midColor;
				if (percentage < 0.5f)
				{
					c = Color.Lerp(minColor, midColor, percentage * 2.0f);
				}
				else
				{
					c = Color.Lerp(midColor, maxColor, (percentage - .5f) * 2.0f);
				}

                Vector2 boxMin = new Vector2(pos.X - m_grid.CellWidth * .5f, pos.Y - m_grid.CellHeight * .5f);
                Vector2 boxMax = new Vector2(pos.X + m_grid.CellWidth * .5f, pos.Y + m_grid.CellHeight * .5f);
                Overlay.Instance.DrawBox2D(boxMin, boxMax, c);
			}
		}

		public void DebugDisplay(int maxValue, Color maxColor)
		{
			for (int i = 0; i < m_map.Length; i++)
			{
				Vector2 pos = GetNodePosition(i);
				// Brightness is the value's share of maxValue clamped to 0..1, so zero and
				// negative values draw black with maxColor's alpha.
				float fVal = (float)m_map[i] / (float)maxValue;
				fVal = MathHelper.Clamp(fVal, 0, 1);
				Color c = new Color((int)(maxColor.R * fVal), (int)(maxColor.G * fVal), (int)(maxColor.B * fVal), maxColor.A);
                Vector2 boxMin = new Vector2(pos.X - m_grid.CellWidth * .5f, pos.Y - m_grid.CellHeight * .5f);
                Vector2 boxMax = new Vector2(pos.X + m_grid.CellWidth * .5f, pos.Y + m_grid.CellHeight * .5f);
                Overlay.Instance.DrawBox2D(boxMin, boxMax, c);
            }
		}

		public void DebugDisplayValues()
		{
			Color c = new Color(196, 196, 196, 128);
			for (int i = 0; i < m_map.Length; i++)
			{
				Vector2 pos = GetNodePosition(i);
				Overlay.Instance.DrawText2D(pos, m_map[i].ToString(), c, "ConsoleSmall");
			}
		}
	}
}
