/*
 * Shows a confirm dialog that offers the multiplayer mode, with OK and cancel buttons and the same
 * styling and sound cues as the casual-difficulty dialog. Confirming moves the game manager to the
 * "MultiplayerSelect" screen.
 */
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using TBS.Properties;
using AngelXNA.Infrastructure;

namespace TBS
{
    internal class DialogTryMultiplayer : DialogConfirm
    {
        public static DialogTryMultiplayer Create()
        {
            return new DialogTryMultiplayer();
        }

        public DialogTryMultiplayer()
            : base(AllResources.DLG_TRYASYNC, AllResources.DLG_OK, AllResources.DLG_LOCALPLAYER_CANCEL)
        {
            SetBackground("UI\\dialogue_confirm", 180, 100);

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
        }

        protected override void OnConfirm()
        {
            // Only confirmation has an override here, so nothing extra runs when the dialog is
            // cancelled.
            World.Instance.GameManager.MoveTo("MultiplayerSelect");
        }
    }
}
