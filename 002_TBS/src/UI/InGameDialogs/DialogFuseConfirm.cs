/*
 * Shows a reusable confirm-or-cancel dialog for fusing, styled with the game's shared dialog
 * colors, text bounce curves and sounds. Callers get it through Create, and choosing confirm tells
 * other code by broadcasting a "ConfirmFuse" message.
 */
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using TBS;


namespace TBS.UI.InGameDialogs
{
    class DialogFuseConfirm : DialogConfirm
    {
        public override bool DisplayExistingDialogs { get { return true; } }

        static DialogFuseConfirm s_instance;
        /// <summary>
        /// Builds the dialog only on the first call and returns that same instance afterwards, but
        /// resets PlayerIndex to the first controller on every call.
        /// </summary>
        public static DialogFuseConfirm Create()
        {
            if (s_instance == null)
            {
                s_instance = new DialogFuseConfirm();
            }
            s_instance.PlayerIndex = Screen.GetFirstController();
            return s_instance;
        }

        public DialogFuseConfirm()
            : base(Properties.AllResources.DLG_FUSE_CONFIRM, Properties.AllResources.DLG_CONFIRM, Properties.AllResources.DLG_CANCEL)
        {
            SetBackground(@"UI\dialogue_confirm", 90, 90);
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

            // Set the dialog's description label text:
            m_msgLabel.Clear();
            // The label is cleared first so that it holds only this message rather than adding it
            // to earlier content.
            TBS.ScriptCommands.TextUtil.SetupTextLabelFixed(m_msgLabel, TBS.Properties.AllResources.DLG_FUSE_CONFIRM, 20);
        }

        protected override void OnConfirm()
        {
            // The select cue played for this dialog is stopped immediately, before any listener
            // reacts to the broadcast.
            World.Instance.SoundManager.Stop(SoundCue_Select, this, SoundManager.AudioStopOptions.Immediate);
            // Uses the immediate broadcast, with this dialog as the message's sender.
            AngelXNA.Messaging.Switchboard.Instance.BroadcastImmediate(new AngelXNA.Messaging.Message("ConfirmFuse", this));
        }
    }
}
