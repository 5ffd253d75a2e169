/*
 * Asks whether to save after another player left, putting that player's name first in the message.
 * Confirming opens the save menu for the controller of the local player passed in.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// A dialog that informs the user that a player has left the game they were in.
    /// </summary>
    public class DialogNetPlayerLeaveSaveGame : DialogConfirm
    {
        /// <summary>
        /// Local player whose controller drives this dialog, stored for Start.
        /// </summary>
        private TBSPlayer m_player;
        public DialogNetPlayerLeaveSaveGame(TBSPlayer player, string leavingPlayerName)
            : base(leavingPlayerName+" "+AllResources.DLG_NETPLAYERLEAVE_SAVEGAME,
                    AllResources.DLG_NETPLAYERLEAVE_SAVECONFIRM, AllResources.DLG_CANCEL)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            FontName = "ShowcardGothicTitle";
            m_player = player;

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SetBackground("UI\\dialogue_confirm", 70, 65);
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
        }

        public override void Start()
        {
            base.Start();
            // Binds input to the given player's controller, set after base.Start runs.
            base.PlayerIndex = (PlayerIndex)(m_player.ControllerIndex);
        }

        protected override void OnConfirm()
        {
            // The save menu opens for the same controller index that Start took from m_player.
            World.Instance.GameManager.AddDialog(DialogSaveMenu.Create(PlayerIndex));
        }
    }
}
