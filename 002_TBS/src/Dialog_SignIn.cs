/*
 * Two reusable sign-in dialogs built on the AngelXNA dialog classes. DialogSignInRequired asks a
 * player to sign in, offering to open a DialogParseLogin or to cancel. It finishes by itself once
 * GameManager reports a gamer for its PlayerIndex who meets the Live requirement.
 * DialogSignInChanged shows a message with one button and returns to the main screen when
 * confirmed. Each class keeps one static instance that its Create method builds on first use and
 * reconfigures on every later call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.UI;
using AngelXNA.Infrastructure;

namespace TBS
{
	public class DialogSignInRequired : DialogConfirm
	{
		/// <summary>
		/// Shared by every Create call, which overwrites its flags and PlayerIndex each time, so
		/// only the latest configuration applies.
		/// </summary>
		static DialogSignInRequired s_instance = null;

		bool m_bRequireLive = false;
		bool m_bGoToStart;

		public static DialogSignInRequired Create(PlayerIndex pi, bool bGoToStart, bool bRequireLive)
		{
			if (null == s_instance)
			{
				s_instance = new DialogSignInRequired();
			}
			s_instance.m_bGoToStart = bGoToStart;
			s_instance.m_bRequireLive = bRequireLive;
			s_instance.PlayerIndex = pi;
			return s_instance;
		}

		public DialogSignInRequired()
			: base(TBS.Properties.AllResources.DLG_SIGNIN,
					TBS.Properties.AllResources.FE_NET_SIGNIN,
					TBS.Properties.AllResources.DLG_LOCALPLAYER_CANCEL)
		{
			SetBackground("UI\\dialogue_confirm", 65, 60);

			base.TextColor_Highlight = TBSGameManager.DlgText_Selected;
			base.TextColor_Normal = TBSGameManager.DlgText_Normal;
			base.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
			base.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
			base.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			base.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

			base.SoundCue_Select = "2D_MenuSelect";
			base.SoundCue_Highlight = "2D_MenuHighlight";
			base.SoundCue_Cancel = "2D_MenuCancel";
			base.SoundCue_Start = "UI_Dialog_Enter";
			base.SoundCue_Stop = "UI_Dialog_Exit";

			base.FontName = "ShowcardGothicTitle";
		}

		public override void Update(GameTime aTime)
		{
			base.Update(aTime);

			// Checked every frame, and the count test skips the per-player lookup while nobody is
			// signed in at all.
			if (0 < SignedInGamer.SignedInGamers.Count)
			{
				SignedInGamer Gamer = GameManager.GetSignedInGamer(this.PlayerIndex);
				if (null != Gamer)
				{
					// With bRequireLive false any local sign-in is enough; with it true the gamer
					// must also be signed in to Live, or the dialog stays open.
					if (!m_bRequireLive || Gamer.IsSignedInToLive)
					{
						m_bDone = true;
						return;
					}
				}
			}
		}

		protected override void OnConfirm()
		{
			// Opens the login dialog for the first controller rather than for this dialog's
			// PlayerIndex.
			World.Instance.GameManager.AddDialog(DialogParseLogin.Create(Screen.GetFirstController()));
		}
		protected override void OnCancel()
		{
			base.OnCancel();

			// Cancelling leaves the current screen only when Create was given bGoToStart.
			if (m_bGoToStart)
			{
				World.Instance.GameManager.MoveToMainScreen();
			}
		}
	}

	public class DialogSignInChanged : DialogMessage
	{
		static DialogSignInChanged s_instance = null;

		public static DialogSignInChanged Create()
		{
			if (null == s_instance)
			{
				s_instance = new DialogSignInChanged();
			}

			s_instance.PlayerIndex = Screen.GetFirstController();

			return s_instance;
		}

		public DialogSignInChanged()
			: base(TBS.Properties.AllResources.DLG_SIGNOUT, TBS.Properties.AllResources.DLG_OK)
		{
			// Any controller can dismiss this message, even though Create sets PlayerIndex to the
			// first controller.
			UseAnyController = true;

			SetBackground("UI\\dialogue_confirm", 65, 75);

			base.TextColor_Highlight = TBSGameManager.DlgText_Selected;
			base.TextColor_Normal = TBSGameManager.DlgText_Normal;
			base.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
			base.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
			base.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			base.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

			base.SoundCue_Select = "2D_MenuSelect";
			base.SoundCue_Highlight = "2D_MenuHighlight";
			base.SoundCue_Cancel = "2D_MenuCancel";
			base.SoundCue_Start = "UI_Dialog_Enter";
			base.SoundCue_Stop = "UI_Dialog_Exit";

			base.FontName = "ShowcardGothicTitle";
		}

		protected override void OnConfirm()
		{
			World.Instance.GameManager.MoveToMainScreen();
		}
	}
}
