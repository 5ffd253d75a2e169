/*
 * A shared confirm dialog for a local player who wants to leave. Create stores the player on the
 * shared instance, and Start gives control of the dialog to that player's controller. Confirming
 * marks the player invalid in TBSPlayerList and then clears the game manager's dialogs. Create
 * must be given a non-null player before Start runs, because Start reads its controller index.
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
    // Dialog confirming that a local player leaves; the player is invalidated and all dialogs are closed.
    public class DialogLeaveInProgress : DialogConfirm
    {
        static DialogLeaveInProgress s_instance;
        /// <summary>
        /// Overwritten on every Create, so the one dialog object acts for whichever player asked
        /// most recently.
        /// </summary>
        TBSPlayer m_player;

        public static DialogLeaveInProgress Create( TBSPlayer player )
        {
            if ( s_instance == null )
            {
                s_instance = new DialogLeaveInProgress();
            }

            s_instance.m_player = player;

            return s_instance;
        }

        DialogLeaveInProgress()
            : base( AllResources.DLG_LOCALPLAYER_LEAVE, AllResources.DLG_CONFIRM, AllResources.DLG_CANCEL )
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SetBackground( "UI\\dialogue_confirm", 70, 60 );

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
        }

        public override void Start()
        {
            base.Start();
            // The leaving player's controller index is cast directly to PlayerIndex, so only that
            // controller drives the dialog.
            PlayerIndex = (PlayerIndex)m_player.ControllerIndex;
        }

        protected override void OnConfirm()
        {
            TBSPlayerList.Instance.SetInvalidPlayer( m_player );
            World.Instance.GameManager.ClearAllDialogs();
        }
    }
}
