/*
 * A shared message dialog with a single OK option, telling the player that sign-in is needed to
 * view leaderboards. Create reuses one instance and sets which player controls it.
 */
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Util;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using TBS.Properties;

namespace TBS
{
    // Dialog for the user to select to sign in with gamercenter if they try to view a leaderboard when they need to be.
    public class DialogSignInToViewLeaderboards : DialogMessage
    {
        static DialogSignInToViewLeaderboards s_instance;

        public static DialogSignInToViewLeaderboards Create( PlayerIndex pi )
        {
            if ( s_instance == null )
            {
                s_instance = new DialogSignInToViewLeaderboards();
            }

            s_instance.PlayerIndex = pi;
            return s_instance;
        }

        protected DialogSignInToViewLeaderboards()
            : base( UILabel.Xbox( AllResources.DLG_LBOARDS_VIEW_SIGNIN ), AllResources.DLG_OK )
        {
            // Create builds the instance only once, so this gamer-service initialisation runs only
            // on the first call.
            World.Instance.GameManager.InitGamerService();

            SetBackground( "UI\\dialogue_confirm", 70, 60 );

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";

            SetBackground( "UI\\dialogue_confirm", 70, 60 );
        }

        /// <summary>
        /// Confirming adds no action of its own beyond what the base message dialog does.
        /// </summary>
        protected override void OnConfirm()
        {
        }
    }
}
