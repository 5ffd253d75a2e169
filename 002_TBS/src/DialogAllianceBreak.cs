/*
 * Asks a player to confirm ending their current alliance. On confirmation it removes the alliance
 * on both sides, records or sends the break, and shows a DialogAllianceMsg. Create fills one
 * shared instance and can also attach a new ally and a paused unit action. These are passed
 * through to DialogAllianceMsg, which later resumes the action or opens an accept or offer dialog
 * for the new ally. On cancel, a paused action is either resumed or cancelled, depending on its
 * type.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Net;

namespace TBS
{
	public class DialogAllianceBreak : DialogConfirm
	{
		static DialogAllianceBreak s_instance;
		UnitOwner m_actingPlayer;
		UnitOwner m_oldAllyPlayer;
		UnitOwner m_newAllyPlayer;
		UnitAction m_action;
		Unit m_actionInstigator;
		ITargetable m_actionTarget;
		bool m_bAcceptNewAlly;

		public static DialogAllianceBreak Create(UnitOwner actingPlayer, UnitOwner oldAllyPlayer, UnitOwner newAllyPlayer)
		{
			return Create(actingPlayer, oldAllyPlayer, newAllyPlayer, null, null, null, false);
		}
		/// <summary>
		/// The action, instigator and target are only kept to be passed on or restored. Callers
		/// without a pending action pass nulls, as the three-argument Create does.
		/// </summary>
		public static DialogAllianceBreak Create(UnitOwner actingPlayer, UnitOwner oldAllyPlayer, UnitOwner newAllyPlayer, UnitAction action, Unit instigator, ITargetable target, bool bAcceptNewAlly)
		{
			if (s_instance == null)
			{
				s_instance = new DialogAllianceBreak();
			}
			s_instance.m_actingPlayer = actingPlayer;
			s_instance.m_oldAllyPlayer = oldAllyPlayer;
			s_instance.m_newAllyPlayer = newAllyPlayer;
			s_instance.m_action = action;
			s_instance.m_actionInstigator = instigator;
			s_instance.m_actionTarget = target;
			s_instance.m_bAcceptNewAlly = bAcceptNewAlly;

			return s_instance;
		}

		public DialogAllianceBreak() : base("", Properties.AllResources.DLG_CONFIRM, Properties.AllResources.DLG_CANCEL)
		{
			m_msgLabel.HorizontalAlignment = TextActor.Alignment.Center;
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
			m_msgLabel.AddText(String.Format(Properties.AllResources.DLG_ALLIANCE_BREAK, m_oldAllyPlayer.TeamColorString));
			m_msgLabel.NewLine();
			m_msgLabel.AddText(Properties.AllResources.DLG_AREYOUSURE);
			base.Start();

			PlayerIndex = m_actingPlayer.ControlPlayerIndex;
		}

		protected override void OnConfirm()
		{
			// Async games log the break to the turn log, live network games send it to the other
			// machines, and local games do neither.
			if (ScreenPlayLevel.IsAsyncGame)
			{
				AsyncTurnLog.Instance.RecordPacket(NetPkt_AllianceBreak.CreatePacket(m_actingPlayer.TBSPlayer, m_oldAllyPlayer.TBSPlayer), true);
			}
			else if (World.Instance.IsNetGame)
			{
				World.Instance.NetGameManager.SendMachines(NetPkt_AllianceBreak.CreatePacket(m_actingPlayer.TBSPlayer, m_oldAllyPlayer.TBSPlayer));
			}

			if (m_oldAllyPlayer != null)
			{
				m_actingPlayer.RemoveDynamicAlly(m_oldAllyPlayer);
				m_oldAllyPlayer.RemoveDynamicAlly(m_actingPlayer);
			}

			// Breaking an alliance has been confirmed by the player.
			if (m_actingPlayer != null)
			{
				// The achievement goes only to a locally controlled acting player in a network
				// game, or to the acting player in any async game.
				if ((AngelXNA.Infrastructure.World.Instance.IsNetGame && m_actingPlayer.NetGamer != null && m_actingPlayer.NetGamer.IsLocal) ||
						ScreenPlayLevel.IsAsyncGame)
				{
					AchievementManager.Instance.AwardAchievement(
						AchievementType.MP_BREAK_DEADLY_ALLIANCE,
						m_actingPlayer.TBSPlayer);
				}
			}

			// The new ally, the paused action and the bAcceptNewAlly flag are handed to the
			// message dialog, because Stop clears this instance's copies.
			World.Instance.GameManager.AddDialog(DialogAllianceMsg.Create(
				m_actingPlayer,
				m_oldAllyPlayer,
				DialogAllianceMsg.Message.Broken,
				m_newAllyPlayer,
				m_action,
				m_actionInstigator,
				m_actionTarget,
				m_bAcceptNewAlly));
		}

		public override void Stop()
		{
			base.Stop();
			m_actingPlayer = null;
			m_oldAllyPlayer = null;
			m_newAllyPlayer = null;
			m_action = null;
			m_actionInstigator = null;
			m_actionTarget = null;
		}

		protected override void OnCancel()
		{
			// With no action attached, as when this dialog was opened from an alliance acceptance,
			// cancelling does nothing more: no reject packet is recorded or sent.
			if ((m_action != null) && (m_actionInstigator != null))
			{
				if (((m_action.ActionType == UnitAction.Types.GUST) && (m_actionTarget as Unit) != null) ||
					(m_action.ActionType == UnitAction.Types.TYPHOON) ||
					(m_action.ActionType == UnitAction.Types.SPELL_LIGHTNING))
				{
					// The user aborted, but the action is in a state where they can move on to complete the action.
					// So we'll re-add the action so they can move on to the next step of the action.
					UnitActionManager.Instance.Add(m_action, m_actionInstigator, m_actionTarget, true);
				}
				else
				{
					// For any other action type, the instigator's action is cancelled and unit
					// brightness is restored.
					m_actionInstigator.ActionCancel();
					Unit.RestoreAllBrightness();
				}
			}
		}
	}
}
