/*
 * Confirms switching to the asynchronous game that sent a notification. It uses the load-confirm
 * text with confirm and cancel buttons, in the shared dialog styling. Confirming hands control to
 * AsyncGameList to open that game.
 */
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;

namespace TBS
{
    /// <summary>
    /// Asks the player to confirm switching to the asynchronous game that sent a notification
    /// </summary>
    public class DialogTrayAsyncInterruptConfirm : DialogConfirm
    {
        public DialogTrayAsyncInterruptConfirm()
            : base(Properties.AllResources.DLG_LOADCONFIRM, Properties.AllResources.DLG_CONFIRM, Properties.AllResources.DLG_CANCEL)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            SetBackground("UI\\dialogue_confirm", 90, 65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
        }

        protected override void OnConfirm()
        {
            AsyncGameList.Instance.GotoNotifiedGame();
        }

        /// <summary>
        /// The empty override replaces DialogConfirm's own cancel handling, so cancelling takes no
        /// extra action and stays in the current game.
        /// </summary>
        protected override void OnCancel()
        {

        }

    } // End Class DialogTrayAsyncInterruptConfirm
}
