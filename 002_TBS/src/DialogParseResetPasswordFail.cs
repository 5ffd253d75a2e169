/*
 * Shows a one-button message naming the entered email in DLG_PARSE_RESETPSWD_NOEMAIL.
 * DialogParseResetPassword raises it when the reset request fails with a status that is not a
 * connection-level error.
 */
namespace TBS
{
    using AngelXNA.UI;

    internal class DialogParseResetPasswordFail : DialogMessage
    {
        public DialogParseResetPasswordFail(string email) : base(string.Format(Properties.AllResources.DLG_PARSE_RESETPSWD_NOEMAIL, email), Properties.AllResources.DLG_OK)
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
