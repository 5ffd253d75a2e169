/*
 * Tells the player there is no space for the save. DialogSaveInProgress shows it when the save
 * call returns false. Confirming asks the game manager to reselect a save device.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class DialogSaveNoSpace : DialogMessage
    {
        public DialogSaveNoSpace() : base(AllResources.DLG_SAVE_NOSPACE, AllResources.DLG_OK)
        {
            SetBackground("UI\\dialogue_confirm", (int)85, (int)65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;

            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";

            // A fresh instance is built each time, so this binds input to whichever controller is
            // first when the dialog is shown.
            PlayerIndex = Screen.GetFirstController();
        }

        /// <summary>
        /// Instead of simply closing, confirming sends the player back to pick a different save
        /// device.
        /// </summary>
        protected override void OnConfirm()
        {
            ((TBSGameManager)World.Instance.GameManager).ReselectSaveDevice();
        }
    }
}
