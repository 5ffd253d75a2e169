/*
 * Asks the player to sign in before buying, using a confirm dialog whose message depends on
 * whether the player is a guest. The dialog takes the game manager's colors, bounce curves and
 * font, along with its own sound cues. Confirming calls the platform's ShowSignIn.
 */
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using TBS.Properties;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Util;

namespace TBS
{
    public class DialogSignInToBuyGame : DialogConfirm
    {
        /// <summary>
        /// bGuest picks DLG_BUYGAME_SIGNIN for guests and DLG_BUYGAME_SIGNIN_XBL otherwise. Either
        /// message is passed through UILabel.Xbox before it reaches the base constructor.
        /// </summary>
        public DialogSignInToBuyGame(PlayerIndex pi, bool bGuest)
            : base(bGuest ? UILabel.Xbox(AllResources.DLG_BUYGAME_SIGNIN) : UILabel.Xbox(AllResources.DLG_BUYGAME_SIGNIN_XBL),
                    AllResources.FE_NET_SIGNIN, AllResources.DLG_LOCALPLAYER_CANCEL)
        {
            SetBackground("UI\\dialogue_confirm", 90, 60);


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
            PlayerIndex = pi;
        }

        protected override void OnConfirm()
        {
            // Any exception from ShowSignIn is caught and discarded, so OnConfirm never throws.
            try
            {
                Platform.Instance.ShowSignIn(1, true);
            }
            catch
            {
            }
        }
    }
}
