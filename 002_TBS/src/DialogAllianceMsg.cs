/*
 * Plays a timed banner that announces an alliance being accepted, rejected or broken, with no
 * buttons. Create fills one shared instance and sets the label text. Start hides the player
 * scroll, dims the screen and starts ScreenPlayLevel's alliance message. Update shows and then
 * hides the label, and after four seconds marks the dialog done and may open the next alliance
 * dialog. Stop restores the scroll, ends the fade and resumes any paused unit action.
 */
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

namespace TBS
{
	public class DialogAllianceMsg : Dialog
	{
		public enum Message { Accepted, Rejected, Broken };
		const float ANIM_TEXTIN = 2.5f;
		/// <summary>
		/// With these values the label is hidden for the first 2.5 seconds, visible from 2.5 to
		/// 3.875, and hidden again until TIMEOUT at 4.0, when the dialog finishes.
		/// </summary>
		const float ANIM_TEXTOUT = ANIM_TEXTIN + 1.375f;
		const float TIMEOUT = 4.0f;

		static DialogAllianceMsg s_instance;
		Message m_msg;
		UILabel m_label;
		float m_timer;
		bool m_bDone;
		UnitOwner m_fromPlayer;
		UnitOwner m_toPlayer;
		UnitOwner m_newAllyPlayer;
		UnitAction m_action;
		Unit m_actionInstigator;
		ITargetable m_actionTarget;
		bool m_bAcceptNewAlly;

		public static DialogAllianceMsg Create(UnitOwner fromPlayer, UnitOwner toPlayer, Message msg)
		{
			return Create(fromPlayer, toPlayer, msg, null, null, null, null, false);
		}
		public static DialogAllianceMsg Create(UnitOwner fromPlayer, UnitOwner toPlayer, Message msg, UnitOwner newAllyPlayer)
		{
			return Create(fromPlayer, toPlayer, msg, newAllyPlayer, null, null, null, false);
		}
		public static DialogAllianceMsg Create(UnitOwner fromPlayer, UnitOwner toPlayer, Message msg, UnitOwner newAllyPlayer, UnitAction action, Unit instigator, ITargetable target, bool bAcceptNewAlly)
		{
			if (s_instance == null)
			{
				s_instance = new DialogAllianceMsg();
			}
			s_instance.m_fromPlayer = fromPlayer;
			s_instance.m_toPlayer = toPlayer;
			s_instance.m_newAllyPlayer = newAllyPlayer;
			s_instance.m_msg = msg;
			s_instance.m_action = action;
			s_instance.m_actionInstigator = instigator;
			s_instance.m_actionTarget = target;

			s_instance.m_label.Clear();
			s_instance.m_bAcceptNewAlly = bAcceptNewAlly;
			// A Message value outside these three cases leaves the label empty.
			switch (msg)
			{
				case Message.Accepted: s_instance.m_label.AddText(Properties.AllResources.DLG_ALLIANCE_ACCEPTED); break;
				case Message.Rejected: s_instance.m_label.AddText(Properties.AllResources.DLG_ALLIANCE_REJECTED); break;
				case Message.Broken: s_instance.m_label.AddText(Properties.AllResources.DLG_ALLIANCE_BROKEN); break;
			}
			return s_instance;
		}

		protected DialogAllianceMsg()
		{
			m_label = new UILabel();
			m_label.HorizontalAlignment = TextActor.Alignment.Center;
			m_label.FontName = "AllianceMessage";
			m_label.HorizontalAlignment = TextActor.Alignment.Center;
			m_label.VerticalAlignment = UILabel.VerticalAlignmentType.Center;	//make vertically centered
			m_label.ClientDock = UILabel.ClientDockType.MiddleCenter;
			if (TBSGameManager.AllowRoundTitlePlayerFontScaling())
				m_label.BaseResolutionAdjustSize = UILabel.BaseResolutionAdjust.ByXY;
			m_label.LineSpacing = -65;
		}

		public override bool IsDone()
		{
			return m_bDone;
		}

		/// <summary>
		/// Clear only marks the dialog done; the scroll, fade and label are put back in Stop.
		/// </summary>
		public override void Clear()
		{
			m_bDone = true;
		}

		public override void Start()
		{
			PlayerScroll.Instance.Enabled = false;
			PlayerScroll.Instance.Visible = false;
			m_timer = 0.0f;
			m_bDone = false;
			ScreenPlayLevel.Fade(Color.Black, new Color(0, 0, 0, 96), -1, false);
			World.Instance.Add(m_label, "PlayerScroll");
			ScreenPlayLevel.AllianceMessage(m_msg, m_fromPlayer.TeamColor, m_toPlayer.TeamColor);
			m_label.Visible = false;
		}
		public override void Stop()
		{
			PlayerScroll.Instance.Enabled = true;
			PlayerScroll.Instance.Visible = true;
			m_fromPlayer = null;
			m_toPlayer = null;
			m_newAllyPlayer = null;
			ScreenPlayLevel.StopFade();
			World.Instance.Remove(m_label);
			// A unit action paused for the alliance break resumes here once the banner closes.
			if ((m_action != null) && (m_actionInstigator != null))
			{
				UnitActionManager.Instance.Add(m_action, m_actionInstigator, m_actionTarget, true);
			}
			m_action = null;
			m_actionInstigator = null;
			m_actionTarget = null;
		}
		public override void Update(GameTime aTime)
		{
			base.Update(aTime);
			m_timer += (float)aTime.ElapsedGameTime.TotalSeconds;
			// Thresholds are checked from latest to earliest, so only the stage the timer has
			// reached applies.
			if (m_timer >= TIMEOUT)
			{
				m_bDone = true;
				if (m_newAllyPlayer != null)
				{
					// When the break came from an acceptance, the accept dialog reopens with roles
					// restored. The new ally is the offering player, m_fromPlayer (who broke the
					// old alliance) is the accepting player, and the stored static tribute is
					// reused. Otherwise m_fromPlayer makes a fresh offer to the new ally.
					if (m_bAcceptNewAlly)
					{
						World.Instance.GameManager.AddDialog(
							DialogAllianceAccept.Create(m_newAllyPlayer, m_fromPlayer, DialogAllianceAccept.TributeRice));
					}
					else
					{
						World.Instance.GameManager.AddDialog(DialogAllianceOffer.Create(m_fromPlayer, m_newAllyPlayer));
					}
				}
			}
			else if (m_timer >= ANIM_TEXTOUT)
			{
				m_label.Visible = false;
			}
			else if (m_timer >= ANIM_TEXTIN)
			{
				m_label.Visible = true;
			}
		}
	}
}
