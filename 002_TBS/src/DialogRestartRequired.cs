/*
 * Shows the restart-required message with an OK option, styled like the game's other dialogs, and
 * on confirm can also send the game manager to the HelpAndOptions screen.
 */
using AngelXNA.UI;
using TBS.Properties;
using AngelXNA.Infrastructure;

namespace TBS
{
	class DialogRestartRequired : DialogMessage
	{
		bool m_bMoveToHelpAndOptions = false;

		public DialogRestartRequired(bool bMoveToHelpAndOptions)
			: base(AllResources.UI_SETTINGS_RESTART, AllResources.DLG_OK)
		{
			m_bMoveToHelpAndOptions = bMoveToHelpAndOptions;
			SetBackground("UI\\dialogue_confirm", 110, 95);
			TextColor_Highlight = TBSGameManager.DlgText_Selected;
			TextColor_Normal = TBSGameManager.DlgText_Normal;
			DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
			DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
			SoundCue_Start = "UI_Dialog_Enter";
			SoundCue_Stop = "UI_Dialog_Exit";
			FontName = "ShowcardGothicTitle";
		}

		/// <summary>
		/// The flag is fixed at construction; the base confirm handling runs first, and only then
		/// does the screen change.
		/// </summary>
		protected override void OnConfirm()
		{
			base.OnConfirm();

			// if stupid low memory kills us and we end up having to restart...
			if (m_bMoveToHelpAndOptions)
			{
				World.Instance.GameManager.MoveTo("HelpAndOptions");
			}
		}
	}
}
