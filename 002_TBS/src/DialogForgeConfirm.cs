/*
 * Shows the confirm-or-cancel question asked before forging, styled with the game's dialog
 * colours, bounce curves, font and sound cues. Confirming broadcasts
 * DialogEmblemForgeSelect.CONFIRM_FORGE_STRING, and the subscribed forge dialog then performs the
 * forge.
 */
using System;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TBS.ScriptCommands;

namespace TBS
{
    class DialogForgeConfirm : DialogConfirm
    {
        #region VARIABLES, OBJECTS, PROPERTIES

        /// <summary>
        /// Shared instance that Create reuses.
        /// </summary>
        private static DialogForgeConfirm s_instance;

        public override Boolean DisplayExistingDialogs
        {
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Builds the dialog only on the first call. Every call points it at the first controller
        /// again.
        /// </summary>
        public static DialogForgeConfirm Create()
        {
            if (s_instance == null)
            {
                s_instance = new DialogForgeConfirm();
            }
            s_instance.PlayerIndex = Screen.GetFirstController();
            return s_instance;
        }

        public DialogForgeConfirm() : base(Properties.AllResources.DLG_FORGE_CONFIRM, Properties.AllResources.DLG_CONFIRM, Properties.AllResources.DLG_CANCEL)
        { 
            SetBackground("UI\\dialogue_confirm", 90, 90);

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

            // Clears the message set by the base constructor and lays the same text out again with
            // SetupTextLabelFixed, passing it 20.
            m_msgLabel.Clear();
            TextUtil.SetupTextLabelFixed(m_msgLabel, Properties.AllResources.DLG_FORGE_CONFIRM, 20);
        }


        protected override void OnConfirm()
        {
            // Stops the select sound at once, then broadcasts the confirm message with
            // BroadcastImmediate to the forge dialog.
            World.Instance.SoundManager.Stop(SoundCue_Select, this, SoundManager.AudioStopOptions.Immediate);
            Switchboard.Instance.BroadcastImmediate(new Message(DialogEmblemForgeSelect.CONFIRM_FORGE_STRING, this));
        }
    }
}
