/*
 * Shows a save error message with an OK button, using one shared instance. Create only rebinds
 * which controller answers the dialog; the background, colours, sounds and font are set once in
 * the constructor.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class DialogLoadGameError : DialogMessage
    {
        private static DialogLoadGameError s_instance = null;
        /// <summary>
        /// Later calls reuse the instance and change only PlayerIndex, so the message text and
        /// styling stay as first built.
        /// </summary>
        public static DialogLoadGameError Create(PlayerIndex player)
        {
            if (s_instance == null)
                s_instance = new DialogLoadGameError();

            s_instance.PlayerIndex = player;

            return s_instance;
        }
        private DialogLoadGameError() : base(AllResources.DLG_SAVE_ERROR, AllResources.DLG_OK)
        {
            SetBackground("UI\\dialogue_confirm", (int)85, (int)60);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;

            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
        }
    }
}
