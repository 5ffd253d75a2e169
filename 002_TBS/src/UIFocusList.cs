/*
 * Tracks keyboard and gamepad focus across an ordered list of label/edit widget pairs, with at
 * most one pair selected at a time. Each selection change goes through Select(int), which restyles
 * every label to highlighted or normal and sets HasFocus on the edit widgets. SelectNext and
 * SelectPrev move the selection and wrap around the ends. The static IsPressing helpers read
 * either thumbstick or the D-pad, then fall back to the arrow and numpad keys, so menus can decide
 * when to step the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace TBS
{
	public class UIFocusList
	{
		public UIFocusList()
		{}
		/// <summary>
		/// Either member may be null: the label only gets colour and bounce styling, and the edit
		/// only gets HasFocus.
		/// </summary>
		private struct WidgetFocusPair
		{
			public UIWidget m_label;
			public UIWidget m_edit;
		}
		/// <summary>
		/// Set to -1 when nothing is selected; IsSelected's bounds check treats -1 as no selection.
		/// </summary>
		private int m_curIndex;
		private List<WidgetFocusPair> m_widgets = new List<WidgetFocusPair>();
		public int SelectedIndex { get { return m_curIndex; } }
		public void Add(UIWidget label, UIWidget edit)
		{
			WidgetFocusPair pair;
			pair.m_label = label;
			pair.m_edit = edit;
			lock (m_widgets)
				m_widgets.Add(pair);
			// Every Add re-selects the first pair, so adding widgets resets the selection to index
			// 0 and restyles all labels.
			Select(0);
		}

		public void SelectNext()
		{
			if (m_widgets.Count <= 0)
				return;
			// Wraps forward: with 3 pairs, index 2 goes to (2+1)%3 = 0.
			Select((m_curIndex + 1) % m_widgets.Count);
		}

		public bool IsSelected(UIWidget w)
		{
			lock (m_widgets)
			{
				if (m_curIndex >= 0 && m_curIndex < m_widgets.Count)
					return (m_widgets[m_curIndex].m_label == w || m_widgets[m_curIndex].m_edit == w);
			}
			return false;
		}

		public void SelectPrev()
		{
			if (m_widgets.Count <= 0)
				return;
			// Wraps backward: index 0 goes to the last pair.
			if (m_curIndex == 0)
				Select(m_widgets.Count - 1);
			else
				Select(m_curIndex - 1);
		}

		public void Select(UIWidget w)
		{
			lock (m_widgets)
				for (int i = 0; i < m_widgets.Count; ++i)
				{
					// If a widget is in several pairs, the last match ends up selected, because
					// each Select call restyles all pairs.
					if (m_widgets[i].m_label == w || m_widgets[i].m_edit == w)
						Select(i);
				}
		}

		public void Deselect(UIWidget w)
		{
			lock (m_widgets)
				for (int i = 0; i < m_widgets.Count; ++i)
				{
					if (m_widgets[i].m_label == w || m_widgets[i].m_edit == w)
						Deselect(i);
				}
		}

		public void Deselect(int index)
		{
			// Clears the selection index whatever the index is, but only the matching edit loses
			// focus; label colours and bounce are left as they were.
			m_curIndex = -1;
			lock (m_widgets)
				for (int i = 0; i < m_widgets.Count; ++i)
				{
					if (i == index && m_widgets[i].m_edit != null)
						m_widgets[i].m_edit.HasFocus = false;
				}
		}

		public void Select(int index)
		{
			// Reset first so that an index outside the list leaves nothing selected, while every
			// label is still restyled as normal.
			m_curIndex = -1;
			lock (m_widgets)
				for (int i = 0; i < m_widgets.Count; ++i)
				{
					if (i == index)
					{
						if (m_widgets[i].m_label != null)
						{
							// Buttons use their own highlight colour; other labels use the dialog
							// text and drop-shadow colours from TBSGameManager.
							if (m_widgets[i].m_label is UIButton)
								m_widgets[i].m_label.Color = ((UIButton)m_widgets[i].m_label).TextColor_Highlight;
							else
							{
								m_widgets[i].m_label.Color = TBSGameManager.DlgText_Selected;
								m_widgets[i].m_label.DropShadowColor = TBSGameManager.DlgDrpShdw_Highlight;
							}
							
							// Bounce curves are assigned before Bounce is turned on.
							m_widgets[i].m_label.BounceCurveX = TBSGameManager.UITextBounceCurveX;
							m_widgets[i].m_label.BounceCurveY = TBSGameManager.UITextBounceCurveY;
							m_widgets[i].m_label.Bounce = true;
						}
						if (m_widgets[i].m_edit != null)
							m_widgets[i].m_edit.HasFocus = true;
						m_curIndex = i;
					}
					else
					{
						if (m_widgets[i].m_label != null)
						{
							if (m_widgets[i].m_label is UIButton)
								m_widgets[i].m_label.Color = ((UIButton)m_widgets[i].m_label).TextColor_Normal;
							else
							{
								m_widgets[i].m_label.Color = TBSGameManager.DlgText_Normal;
								m_widgets[i].m_label.DropShadowColor = TBSGameManager.DlgDrpShdw_Normal;
							}
							m_widgets[i].m_label.Bounce = false;
						}
						if (m_widgets[i].m_edit != null)
							m_widgets[i].m_edit.HasFocus = false;
					}
				}
		}

		public static bool IsPressingUp(PlayerIndex player)
		{
			if (!InputManager.ShouldProcessInput())
				return false;
			// Any exception while reading the gamepad is swallowed, and the result falls through
			// to the keyboard check.
			try
			{
				Vector2 left = GamePad.GetState(player).ThumbSticks.Left;
				Vector2 right = GamePad.GetState(player).ThumbSticks.Right;
				// Either stick counts once its Y passes 0.5 upward, so 0.6 is a press and 0.4 is
				// not.
				if (left.Y > 0.5f || right.Y > 0.5f || GamePad.GetState(player).IsButtonDown(Buttons.DPadUp))
					return true;
			}
			catch {}
			// The keyboard alternatives are the Up arrow and NumPad8.
			return InputManager.Instance.IsKeyDown(Keys.Up) || InputManager.Instance.IsKeyDown(Keys.NumPad8);
		}
		public static bool IsPressingDown(PlayerIndex player)
		{
			if (!InputManager.ShouldProcessInput())
				return false;
			try
			{
				Vector2 left = GamePad.GetState(player).ThumbSticks.Left;
				Vector2 right = GamePad.GetState(player).ThumbSticks.Right;
				// Same test as IsPressingUp, mirrored: Y below -0.5 or D-pad down, then the Down
				// arrow or NumPad2.
				if (left.Y < -0.5f || right.Y < -0.5f || GamePad.GetState(player).IsButtonDown(Buttons.DPadDown))
					return true;
			}
			catch {}
			return InputManager.Instance.IsKeyDown(Keys.Down) || InputManager.Instance.IsKeyDown(Keys.NumPad2);
		}
		public static bool IsPressingLeft(PlayerIndex player)
		{
			if (!InputManager.ShouldProcessInput())
				return false;
			try
			{
				Vector2 left = GamePad.GetState(player).ThumbSticks.Left;
				Vector2 right = GamePad.GetState(player).ThumbSticks.Right;
				// Horizontal versions use X instead of Y: below -0.5 counts as left, and
				// IsPressingRight uses above 0.5.
				if (left.X < -0.5f || right.X < -0.5f || GamePad.GetState(player).IsButtonDown(Buttons.DPadLeft))
					return true;
			}
			catch {}
			return InputManager.Instance.IsKeyDown(Keys.Left) || InputManager.Instance.IsKeyDown(Keys.NumPad4);
		}

		public static bool IsPressingRight(PlayerIndex player)
		{
			if (!InputManager.ShouldProcessInput())
				return false;
			try
			{
				Vector2 left = GamePad.GetState(player).ThumbSticks.Left;
				Vector2 right = GamePad.GetState(player).ThumbSticks.Right;
				if (left.X > 0.5f || right.X > 0.5f || GamePad.GetState(player).IsButtonDown(Buttons.DPadRight))
					return true;
			}
			catch {}
			return InputManager.Instance.IsKeyDown(Keys.Right) || InputManager.Instance.IsKeyDown(Keys.NumPad6);
		}
	}
}
