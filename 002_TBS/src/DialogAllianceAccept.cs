/*
 * Shows the accepting player a yes/no prompt for an alliance offer and applies the answer. Create
 * fills one shared instance. Start builds the colored message from the two players and any
 * tribute. OnConfirm or OnCancel then records or sends the matching packet in async or network
 * games, updates both players locally and queues a DialogAllianceMsg. If the accepting player
 * already has an ally, OnConfirm hands off to DialogAllianceBreak instead, and DialogAllianceMsg
 * can later reopen this dialog using the stored TributeRice.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

namespace TBS
{
	public class DialogAllianceAccept : DialogConfirm
	{
		static DialogAllianceAccept s_instance;
		/// <summary>
		/// This is the signed rice amount moved on acceptance: a negative value is a demand, a
		/// positive value is an offer, and zero shows no tribute line. It is static and Stop does
		/// not reset it, so DialogAllianceMsg can pass it back in when it reopens this dialog after
		/// a break.
		/// </summary>
		public static int TributeRice = 0;
		UnitOwner m_offeringPlayer;
		UnitOwner m_acceptingPlayer;

		public static DialogAllianceAccept Create(UnitOwner offeringPlayer, UnitOwner acceptingPlayer, int tributeRice)
		{
			if (s_instance == null)
			{
				s_instance = new DialogAllianceAccept();
			}
			s_instance.m_offeringPlayer = offeringPlayer;
			s_instance.m_acceptingPlayer = acceptingPlayer;
			TributeRice = tributeRice;

			return s_instance;
		}

		private DialogAllianceAccept() : base("", Properties.AllResources.DLG_CONFIRM, Properties.AllResources.DLG_CANCEL)
		{
			// Backgrounds
			SetBackground("UI\\dialogue_confirm", 110, 100);
			// Font colors
			TextColor_Highlight = TBSGameManager.DlgText_Selected;
			TextColor_Normal = TBSGameManager.DlgText_Normal;
			DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
			DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
			// Sounds
			HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
			SoundCue_Select = "2D_MenuSelect";
			SoundCue_Highlight = "2D_MenuHighlight";
			SoundCue_Cancel = "2D_MenuCancel";
			SoundCue_Start = "UI_Dialog_Enter"; // Dialog comes in with audible clicks
			SoundCue_Stop = "UI_Dialog_Exit"; // Dialog goes out with audible clicks
			FontName = "ShowcardGothicTitle";
		}

		public override void Start()
		{
			m_msgLabel.Clear();
			m_msgLabel.AddText(m_acceptingPlayer.TeamColorString, m_acceptingPlayer.UIColor);
			m_msgLabel.NewLine();
			// We can't use Format here because we want separate colors for the strings
			string format = Properties.AllResources.DLG_ALLIANCE_ACCEPT;
			// The offering team's name is split out around the {0} placeholder so it can be drawn
			// in that player's UIColor, and each branch skips the three characters of "{0}". For
			// example, "Join {0}" (length 8) gives insert 5, which is at least 8 - 3, so "Join "
			// is added before the name. "{0} offers" gives insert 0, so the name comes first and "
			// offers" follows.
			int insert = format.IndexOf("{0}");
			if (insert == 0)
			{
				m_msgLabel.AddText(m_offeringPlayer.TeamColorString, m_offeringPlayer.UIColor);
				m_msgLabel.AddText(format.Substring(3, format.Length - 3));
			}
			else if (insert >= (format.Length - 3))
			{
				m_msgLabel.AddText(format.Substring(0, format.Length - 3));
				m_msgLabel.AddText(m_offeringPlayer.TeamColorString, m_offeringPlayer.UIColor);
			}
			else
			{
				m_msgLabel.AddText(format.Substring(0, insert));
				m_msgLabel.AddText(m_offeringPlayer.TeamColorString, m_offeringPlayer.UIColor);
				m_msgLabel.AddText(format.Substring(insert + 3, format.Length - (insert + 3)));
			}
			if (TributeRice != 0)
			{
				m_msgLabel.NewLine();

				// A demand is negated for display, so -50 appears as 50 in the demand text.
				if (TributeRice < 0)
				{
					// demand
					m_msgLabel.AddText(String.Format(Properties.AllResources.DLG_ALLIANCE_ACCEPT_TRIBUTEDEMAND, -TributeRice));
				}
				else
				{
					// offer
					m_msgLabel.AddText(String.Format(Properties.AllResources.DLG_ALLIANCE_ACCEPT_TRIBUTEOFFER, TributeRice));
				}

			}
			base.Start();

			PlayerIndex = m_acceptingPlayer.ControlPlayerIndex;
		}

		public override void Stop()
		{
			base.Stop();
			m_offeringPlayer = null;
			m_acceptingPlayer = null;
		}

		protected override void OnConfirm()
		{
			// check to see if the accepting player already has an ally
			// if so, if player wants to break the existing alliance, show DialogAllianceBreak
			if (m_acceptingPlayer.DynamicAllies.Count > 0)
			{
				World.Instance.GameManager.AddDialog(DialogAllianceBreak.Create(m_acceptingPlayer, m_acceptingPlayer.DynamicAllies[0], m_offeringPlayer, null, null, null, true));
				return;
			}

			// Async games write the acceptance to the turn log, and live network games send it to
			// the other machines. Local games do neither, but the changes below run in every case.
			if (ScreenPlayLevel.IsAsyncGame)
			{
				AsyncTurnLog.Instance.RecordPacket(NetPkt_AllianceAccept.CreatePacket(m_offeringPlayer.TBSPlayer, m_acceptingPlayer.TBSPlayer, TributeRice), true);
			}
			else if (World.Instance.IsNetGame)
			{
				World.Instance.NetGameManager.SendMachines(NetPkt_AllianceAccept.CreatePacket(m_offeringPlayer.TBSPlayer, m_acceptingPlayer.TBSPlayer, TributeRice));
			}

			m_acceptingPlayer.AddDynamicAlly(m_offeringPlayer);
			m_offeringPlayer.AddDynamicAlly(m_acceptingPlayer);

			// With TributeRice -50, the accepting player loses 50 rice and the offering player
			// gains 50. With 30, the accepting player gains 30 and the offering player loses 30.
			m_acceptingPlayer.Rice += TributeRice;
			m_offeringPlayer.Rice -= TributeRice;

			World.Instance.GameManager.AddDialog(DialogAllianceMsg.Create(
				m_offeringPlayer,
				m_acceptingPlayer,
				DialogAllianceMsg.Message.Accepted));
		}

		protected override void OnCancel()
		{
			if (ScreenPlayLevel.IsAsyncGame)
			{
				AsyncTurnLog.Instance.RecordPacket(NetPkt_AllianceReject.CreatePacket(m_offeringPlayer.TBSPlayer, m_acceptingPlayer.TBSPlayer), true);
			}
			else if (World.Instance.IsNetGame)
			{
				World.Instance.NetGameManager.SendMachines(NetPkt_AllianceReject.CreatePacket(m_offeringPlayer.TBSPlayer, m_acceptingPlayer.TBSPlayer));
			}

			World.Instance.GameManager.AddDialog(DialogAllianceMsg.Create(
				m_acceptingPlayer,
				m_offeringPlayer,
				DialogAllianceMsg.Message.Rejected));
		}
	}
}
