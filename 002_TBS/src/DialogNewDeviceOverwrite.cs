/*
 * Asks whether to overwrite the saves on a newly chosen device. Confirming writes the campaign,
 * multiplayer and local-device options, unless the game runs in trial mode. Cancelling forces the
 * current player save device to disconnect and asks for a device for player one again.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Util;

using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class DialogNewDeviceOverwrite : DialogConfirm
    {
        public DialogNewDeviceOverwrite()
            : base(AllResources.DLG_SAVE_OVERWRITE, AllResources.DLG_CONFIRM, AllResources.DLG_CANCEL)
        {
            SetBackground("UI\\dialogue_confirm", (int)85, (int)60);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;

            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            
            FontName = "ShowcardGothicTitle";
            
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            // Input is bound to the first controller found when the dialog is constructed.
            PlayerIndex = Screen.GetFirstController();
        }
        protected override void OnConfirm()
        {
            // In trial mode, confirming closes the dialog without writing anything.
            if (!Platform.Instance.IsTrialMode)
            {
                TBSOptionsCampaign.SaveToNewDevice();
                TBSOptionsMultiplayer.Save();
                TBSOptionsLocalDevice.Save();
            }
        }
        protected override void OnCancel()
        {
            ((TBSGameManager)World.Instance.GameManager).ForcePlayerSaveDeviceDisconnect();
            World.Instance.GameManager.RequestPlayerSaveDevice(PlayerIndex.One, true);
        }
        /// <summary>
        /// Overrides clearing so that it only marks the dialog done.
        /// </summary>
        public override void Clear()
        {
            m_bDone = true;
        }
    }
}
