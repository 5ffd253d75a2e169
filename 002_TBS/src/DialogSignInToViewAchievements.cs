/*
 * Shows a message dialog with the DLG_ACHIEVEMENTS_SIGNIN text and an OK button, using a shared
 * instance that Create rebinds to the requesting player; its colours, bounce curves and sounds
 * come from TBSGameManager values.
 */
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TBS
{
    public class DialogSignInToViewAchievements : DialogMessage
	{
        private static DialogSignInToViewAchievements s_instance;

        public static Dialog Create(PlayerIndex pi)
        {
            if (s_instance == null)
            {
                s_instance = new DialogSignInToViewAchievements();
            }

            s_instance.PlayerIndex = pi;

            return s_instance;
        }

        protected DialogSignInToViewAchievements()
            : base(TBS.Properties.AllResources.DLG_ACHIEVEMENTS_SIGNIN, TBS.Properties.AllResources.DLG_OK)
		{
			// The gamer service is initialised only when the shared instance is first built, since
			// later Create calls reuse that instance.
			AngelXNA.Infrastructure.World.Instance.GameManager.InitGamerService();

            this.SetBackground("UI\\dialogue_confirm", 70, 60);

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

        /// <summary>
        /// Empty override: OK runs no action of its own here, and the base OnConfirm is not called.
        /// </summary>
        protected override void OnConfirm()
        {

        }
    }
}
