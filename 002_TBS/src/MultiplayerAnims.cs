/*
 * Two informational dialogs for asynchronous multiplayer, each a single shared DialogMessage built
 * once with its text, background, colours, font and sound cues. Create reuses that instance and
 * only updates PlayerIndex, so showing a dialog again for another player retargets the same
 * object.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA;
using AngelXNA.UI;
using AngelXNA.Input;

using TBS.Properties;

namespace TBS
{
    public class DialogAsyncMaxGames : DialogMessage
    {
        private static DialogAsyncMaxGames s_instance = null;

        /// <summary>
        /// The first call builds the dialog, and later calls only change PlayerIndex.
        /// </summary>
        public static DialogAsyncMaxGames Create(PlayerIndex player)
        {
            if (s_instance == null)
            {
                s_instance = new DialogAsyncMaxGames();
            }
            s_instance.PlayerIndex = player;
            return s_instance;
        }

        /// <summary>
        /// Private, so Create is the only way to obtain the dialog; the game limit of 30 is
        /// formatted into the message text once, here.
        /// </summary>
        private DialogAsyncMaxGames()
            : base(String.Format(AllResources.DLG_ASYNC_MAXGAMEERROR, 30 ),
            AllResources.DLG_OK)
        {
            SetBackground("UI\\dialogue_confirm", 85, 70);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            
            FontName = "ShowcardGothicTitle";

        }
    }

    public class DialogAsyncSearchQueued : DialogMessage
    {
        private static DialogAsyncSearchQueued s_instance = null;

        /// <summary>
        /// Same reuse as DialogAsyncMaxGames.Create: one instance, with PlayerIndex updated per
        /// call.
        /// </summary>
        public static DialogAsyncSearchQueued Create(PlayerIndex player)
        {
            if (s_instance == null)
            {
                s_instance = new DialogAsyncSearchQueued();
            }
            s_instance.PlayerIndex = player;
            return s_instance;
        }

        private DialogAsyncSearchQueued()
            : base(AllResources.DLG_ASYNC_QUEUED, AllResources.DLG_OK)
        {
            SetBackground("UI\\dialogue_confirm", 85, 70);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            FontName = "ShowcardGothicTitle";

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            
        }
    }
}
