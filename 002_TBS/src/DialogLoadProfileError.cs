/*
 * Shows a profile load error with an OK button. Unlike the other error dialogs it is built fresh
 * on each use, has no player assigned, and accepts input from any controller.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class DialogLoadProfileError : DialogMessage
    {
        public DialogLoadProfileError() : base(AllResources.DLG_LOADPROFILEERROR, AllResources.DLG_OK)
        {
            // Because no PlayerIndex is set here, this lets whichever controller is in use dismiss
            // the message.
            this.UseAnyController = true;

            this.SetBackground("UI\\dialogue_confirm", (int)85, (int)60);

            this.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            this.TextColor_Normal = TBSGameManager.DlgText_Normal;

            this.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            this.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            this.SoundCue_Start = "UI_Dialog_Enter";
            this.SoundCue_Stop = "UI_Dialog_Exit";

            this.FontName = "ShowcardGothicTitle";
        }
    }
}
