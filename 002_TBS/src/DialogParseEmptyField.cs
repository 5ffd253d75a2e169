/*
 * Shows a one-button message that names the empty field by formatting it into
 * DLG_PARSE_EMPTYFIELD; DialogParseResetPassword raises it with the email label when the address
 * box is blank.
 */
namespace TBS
{
    using AngelXNA.UI;

    internal class DialogParseEmptyField : DialogMessage
    {
        public DialogParseEmptyField(string fieldName) : base(string.Format(Properties.AllResources.DLG_PARSE_EMPTYFIELD, fieldName), Properties.AllResources.DLG_OK)
        {
            base.SetBackground(@"UI\dialogue_confirm", 0x55, 60);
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
