/*
 * A confirmation dialog that asks the player to end the turn and, in its description, shows how
 * many orders remain when some living units still have none. One shared instance is reused: Create
 * points it at a player and controller, Start rebuilds the description text and layout each time
 * it opens, and Stop takes the description off the UI layer and drops the player. Confirming calls
 * SetWantsEndTurn on that player.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.Actors;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Input;


using Microsoft.Xna.Framework.Media;
using skullsoftheshogun;
using skullsoftheshogun.droid;
using TBS.Properties;

namespace TBS
{
	public class DialogEndTurn : DialogConfirm
	{
		/// <summary>
		/// Made on the first Create call and reused by every later one, so its player and
		/// controller are whatever the latest Create set.
		/// </summary>
		private static DialogEndTurn s_instance;

		UnitOwner m_player;

		UILabel m_descriptionLabel;

		public static DialogEndTurn Create(UnitOwner player)
		{
			// With no player, input is taken from Screen.GetFirstController() instead.
			return Create(player, player != null ? player.ControlPlayerIndex : Screen.GetFirstController());
		}

		public static DialogEndTurn Create(UnitOwner player, PlayerIndex controller)
		{
			if (s_instance == null)
			{
				s_instance = new DialogEndTurn();
			}

			s_instance.PlayerIndex = controller;
			s_instance.m_player = player;
			
			return s_instance;
		}

		private DialogEndTurn()
			: base(AllResources.DLG_ENDTURN, AllResources.DLG_CONFIRM, AllResources.DLG_ENDTURN_CANCEL, InputManager.GamePadButton.A, InputManager.GamePadButton.B)
		{
			int width = 90;
			int height = 80;

			TextColor_Highlight = TBSGameManager.DlgText_Selected;
			TextColor_Normal = TBSGameManager.DlgText_Normal;
			DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
			DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

			HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

			FontName = "ShowcardGothicTitle";

			SoundCue_Select = "2D_MenuSelect";
			SoundCue_Highlight = "2D_MenuHighlight";
			SoundCue_Cancel = "2D_MenuCancel";
			SoundCue_Start = "UI_Dialog_Enter";
			SoundCue_Stop = "UI_Dialog_Exit";

			m_descriptionLabel = new UILabel();
			m_descriptionLabel.LineSpacing = -5;
			m_descriptionLabel.FontName = "ShowcardGothicUIBig";

			// These 110 by 100 values replace the 90 and 80 above, so the background starts at 110
			// by 100; Start resizes it to fit the text when a player is set.
			const int manualDescBoxSize_Width = 110;
			const int manualDescBoxSize_Height = 100;
			width = manualDescBoxSize_Width;
			height = manualDescBoxSize_Height;

			m_descriptionLabel.HorizontalAlignment = TextActor.Alignment.Center;
			m_descriptionLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
			m_descriptionLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
			m_descriptionLabel.Color = new Color(48, 48, 48, 255);

			SetBackground("UI" + PathSeparator + "dialogue_confirm", width, height);
		}

		public override void Start()
		{
			base.Start();

			ButtonHints.Instance.SetDefaultHints();

			m_descriptionLabel.Clear();

			// With no player, or with the orders HUD turned off, none of the description, layout
			// or background fitting is done, and the label is not added to the world.
			if (m_player != null && !ScreenPlayLevel.DisableOrdersHUD)
			{
				int unitsNotOrdered = 0;
				for (int i = 0; i < m_player.AliveUnits.Count; i++)
				{
					Unit unit = m_player.AliveUnits[i];
					if (ScreenPlayLevel.HasBeenIssuedOrders(unit) == false)
					{
						unitsNotOrdered++;
					}
				}

				int maxCanOrder = ScreenPlayLevel.GetOrdersRemaining();
				// For example, 2 orders left and 3 unordered units give the first text, a red "2",
				// then the plural text; with 1 left the singular text is used instead.
				if (maxCanOrder > 0 && unitsNotOrdered > 0)
				{
					m_descriptionLabel.AddText(AllResources.DLG_ENDTURN_ORDERS1);
					m_descriptionLabel.AddText(maxCanOrder.ToString(), Color.Red);
					// GetNumParts() - 1 is the part just added, the number, so only it gets the
					// red and black override colours.
					m_descriptionLabel.SetPartOverrideColor(m_descriptionLabel.GetNumParts() - 1, Color.Red, Color.Black);
					if (maxCanOrder > 1)
					{
						m_descriptionLabel.AddText(AllResources.DLG_ENDTURN_ORDERS2_PLURAL);
					}
					else
					{
						m_descriptionLabel.AddText(AllResources.DLG_ENDTURN_ORDERS2_SINGULAR);
					}
				}
				else
				{
					m_descriptionLabel.AddText(AllResources.DLG_ENDTURN_ORDERS_ALLUSED, Color.Gray);
				}

				// *******************
				// Open space
				float msgY = -130.0f;
				float confirmY = 40.0f;
				float spaceYDesc = -40.0f;	// Y pos from msg

				if(MainActivity.HighRes)
				{
					float s = MainActivity.ScreenScale;
					// With ScreenScale 2 the message moves to -260, the button row to 80 and the
					// description to -80.
					msgY *= s;
					confirmY *= s;
					spaceYDesc *= s;
				}



				float totalTextWidth = m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X + m_cancelLabel.ScreenSize.X;
				
				m_descriptionLabel.ClientPosition = new Vector2(0.0f, spaceYDesc);
				m_msgLabel.ClientPosition = new Vector2(0.0f, msgY);
				m_msgLabel.Color = TextColor_Normal;
				// The confirm, divider and cancel labels are placed side by side, centred on 0;
				// widths 60, 10 and 50 give a total of 120 and left edges at -60, 0 and 10.
				m_confirmLabel.ClientPosition = new Vector2(-totalTextWidth * 0.5f, confirmY);
                m_divLabel.ClientPosition = new Vector2(-totalTextWidth * 0.5f + m_confirmLabel.ScreenSize.X, confirmY);
                m_cancelLabel.ClientPosition = new Vector2(-totalTextWidth * 0.5f + m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X, confirmY);

				// Sizes are recalculated before their bounding boxes are read, so the merged box
				// below covers the current text.
				m_confirmLabel.CalcDisplay();
				m_cancelLabel.CalcDisplay();
				m_msgLabel.CalcDisplay();
				m_descriptionLabel.CalcDisplay();

				BoundingBox2D box = BoundingBox2D.CreateMerged(m_descriptionLabel.ScreenBoundingBox, BoundingBox2D.CreateMerged(m_msgLabel.ScreenBoundingBox, BoundingBox2D.CreateMerged(m_cancelLabel.ScreenBoundingBox, m_confirmLabel.ScreenBoundingBox)));
				UpdateBackground(box);

				World.Instance.Add(m_descriptionLabel, "UI");
			}
		}

		public override void Stop()
		{
			base.Stop();

			World.Instance.Remove(m_descriptionLabel);
			// Clearing the player means confirming after a reopen acts on the player supplied by
			// the next Create call.
			m_player = null;
			System.GC.Collect();

		}

		protected override void OnConfirm()
		{
			if (m_player != null)
			{
				m_player.SetWantsEndTurn();
			}
		}
	}
}
