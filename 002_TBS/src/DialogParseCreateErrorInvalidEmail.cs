/*
 * Shows a one-button message dialog with the DLG_PARSE_CREATE_INVALIDEMAIL text, using the same
 * colors, sounds and font as the other sign-in dialogs in this set.
 */
namespace TBS
{
    using AngelXNA.UI;

    internal class DialogParseCreateErrorInvalidEmail : DialogMessage
    {
        public DialogParseCreateErrorInvalidEmail() : base(Properties.AllResources.DLG_PARSE_CREATE_INVALIDEMAIL, Properties.AllResources.DLG_OK)
        {
            base.SetBackground(@"UI\dialogue_confirm", 0x55, 80);
            base.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            base.TextColor_Normal = TBSGameManager.DlgText_Normal;
            base.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            base.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            base.SoundCue_Start = "UI_Dialog_Enter";
            base.SoundCue_Stop = "UI_Dialog_Exit";
            base.FontName = "ShowcardGothicTitle";
        }
    }
}
