/*
 * A confirmation dialog for quitting the game, kept as one instance that Create reuses and points
 * at the controller given. The constructor sets a fixed 85 by 65 background, colours, bounce
 * curves, sounds and font; confirming stops the select sound at once and broadcasts a "Quit"
 * message through the Switchboard for whatever listens for it.
 */
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.Actors;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Media;
using skullsoftheshogun;
using TBS.Properties;


namespace TBS
{
	public class DialogExitConfirm : DialogConfirm
	{
		private static DialogExitConfirm s_instance;

		public static DialogExitConfirm Create(PlayerIndex player)
		{
			if (s_instance == null)
			{
				s_instance = new DialogExitConfirm();
			}

			s_instance.PlayerIndex = player;
			return s_instance;
		}



		private DialogExitConfirm()
			: base(AllResources.DLG_EXITCONFIRM_WIN, AllResources.DLG_CONFIRM, AllResources.DLG_CANCEL)
		{
			SetBackground("UI" + PathSeparator + "dialogue_confirm", 85, 65);
			TextColor_Highlight = TBSGameManager.DlgText_Selected;
			TextColor_Normal = TBSGameManager.DlgText_Normal;
			DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
			DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;


			HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

			SoundCue_Select = "2D_MenuSelect";
			SoundCue_Highlight = "2D_MenuHighlight";
			SoundCue_Cancel = "2D_MenuCancel";
			SoundCue_Start = "UI_Dialog_Enter";
			SoundCue_Stop = "UI_Dialog_Exit";

			FontName = "ShowcardGothicTitle";
		}

		public override void Start()
		{
			base.Start();
		}

		protected override void OnConfirm()
		{
			// The select sound is stopped immediately, before the "Quit" message is broadcast.
			World.Instance.SoundManager.Stop(SoundCue_Select, this, SoundManager.AudioStopOptions.Immediate);
			Switchboard.Instance.Broadcast(new Message("Quit", this));

		}
	}
}
