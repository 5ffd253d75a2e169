/*
 * Shows a quit-game confirmation dialog and leaves the current game when the player confirms. One
 * shared instance is reused: Create stores the player, and Start binds the dialog's PlayerIndex to
 * that player's controller. On confirm, a network game is always disconnected. If the player's
 * unit owner is already defeated, the level switches to round game-over. Otherwise the screen
 * moves to the world map, the async game list or the start menu, depending on the mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using TBS.Properties;

namespace TBS
{
    public class DialogQuitGameConfirm : DialogConfirm
    {
        private static DialogQuitGameConfirm s_instance = null;
        private TBSPlayer m_player = null;

        /// <summary>
        /// Every call returns the same instance and overwrites its stored player, so only the
        /// latest caller's player drives the dialog.
        /// </summary>
        public static DialogQuitGameConfirm Create(TBSPlayer player)
        {
            if (s_instance == null)
                s_instance = new DialogQuitGameConfirm();

            s_instance.m_player = player;
            return s_instance;
        }
        private DialogQuitGameConfirm()
            : base(TBS.Properties.AllResources.DLG_QUITGAME, TBS.Properties.AllResources.DLG_CONFIRM, TBS.Properties.AllResources.DLG_CANCEL)
        {

            this.SetBackground("UI\\dialogue_confirm", 100, 90);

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

            this.FontName = "ShowcardGothicTitle";
        }

        public override void Start()
        {
            base.Start();
            // With a null player, PlayerIndex is not assigned here and keeps its earlier value.
            if (m_player != null)
            {
                PlayerIndex = (PlayerIndex)m_player.ControllerIndex;
            }
        }

        protected override void OnConfirm()
        {
            // handle online multiplayer
            bool transitionDlg = true;
            // Disconnect runs in every net game, whether or not the game-over branch is taken.
            if (AngelXNA.Infrastructure.World.Instance.IsNetGame)
            {
                ScreenPlayLevel playLevel = AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                // For a defeated player, the round game-over mode replaces the screen transition
                // below.
                if (playLevel != null && m_player != null && m_player.UnitOwner != null && m_player.UnitOwner.IsDefeated())
                {
                    transitionDlg = false;
                    playLevel.GoToModeRoundGameOver(true);
                }
                AngelXNA.Infrastructure.World.Instance.NetGameManager.Disconnect();
            }

            if (transitionDlg)
            {
                // Campaign mode is checked first, so it wins even when the game is also async.
                if (ScreenPlayLevel.InCampaignMode)
                {
                    DialogTransition.Transition("WorldMap");
                }
                else if (ScreenPlayLevel.IsAsyncGame)
                {
                    DialogTransition.Transition("AsyncGameList");
                }
                else
                {
                    DialogTransition.Transition("StartMenu");
                }
            }

        }

    }
}
