/*
 * Builds the pause submenu for saving, loading, restarting from a checkpoint, restarting the map,
 * deleting a save and going back, as one shared instance whose permission flags Create recomputes
 * each time. Three places read those flags and must agree. Start lays out the six rows and
 * collapses hidden ones so the rows below move up, and the Visible and Enabled overrides apply the
 * same rules again whenever the dialog is shown, hidden, enabled or disabled. Rows are addressed
 * by fixed index in the order the constructor adds them, 0 for save through 5 for back, and
 * OnSelected maps those indices to the sub-dialogs it opens.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using TBS.Properties;
using AngelXNA.Util;

namespace TBS
{
    public class DialogSaveLoadRestart : DialogMenuList
    {
        private static DialogSaveLoadRestart s_instance;

        /// <summary>
        /// Permission flags written by Create and read by Start, the Visible and Enabled setters
        /// and OnSelected.
        /// </summary>
        private bool m_bAllowRestart;
        private bool m_bAllowSave;
        private bool m_bAllowLoad;
        private bool m_bAllowDelete;

        public static DialogSaveLoadRestart Create(Microsoft.Xna.Framework.PlayerIndex player)
        {
            if (s_instance == null)
                s_instance = new DialogSaveLoadRestart();

            s_instance.PlayerIndex = player;
            s_instance.m_bAllowRestart = ScreenPlayLevel.InCampaignMode;

            // Storage means not running as a trial and having a save device; because hasSaveFile
            // is false here, save permission equals storage.
            bool hasStorage = (Platform.Instance.IsTrialMode == false) && (TBSGameManager.GetSaveDevice() != null);
            bool inBetterTogether = World.Instance.IsNetGame;
            bool hasSaveFile = false;

            s_instance.m_bAllowSave = hasStorage && !hasSaveFile;
            // The conditional operator binds last: outside campaign mode in a net game, load is
            // refused, and otherwise it follows storage.
            s_instance.m_bAllowLoad = (ScreenPlayLevel.InCampaignMode == false) && inBetterTogether == true ? false : hasStorage;
            // Delete needs storage and is allowed in campaign mode or in a game that is not
            // asynchronous.
            s_instance.m_bAllowDelete = hasStorage && (ScreenPlayLevel.InCampaignMode || !ScreenPlayLevel.IsAsyncGame);

            return s_instance;
        }

        override public bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;

                // Both restart rows are shown only while restart is allowed and the dialog is
                // being made visible; hiding the dialog always hides them.
                if ((m_bAllowRestart == true) && (value == true))
                {
                    m_menuItems[2].Visible = true;
                    m_menuItems[3].Visible = true;
                }
                else
                {
                    m_menuItems[2].Visible = false;
                    m_menuItems[3].Visible = false;
                }

                if (m_bAllowDelete && value)
                    m_menuItems[4].Visible = true;
                else
                    m_menuItems[4].Visible = false;
            }
        }

        override public bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;

                // Save and load can be enabled only if their flags allow it, and disabling the
                // dialog disables both in any case.
                m_menuItems[0].Enabled = (m_bAllowSave == false) ? false : value;
                m_menuItems[1].Enabled = (m_bAllowLoad == false) ? false : value;
                if ((m_bAllowRestart == true) && (value == true))
                {
                    // Restart from checkpoint follows the save permission, while restart map needs
                    // only the restart flag.
                    m_menuItems[2].Enabled = m_bAllowSave;
                    m_menuItems[3].Enabled = true;
                }
                else
                {
                    m_menuItems[2].Enabled = false;
                    m_menuItems[3].Enabled = false;
                }

                if (m_bAllowDelete && value)
                    m_menuItems[4].Enabled = value;
                else
                    m_menuItems[4].Enabled = false;
            }
        }

        private DialogSaveLoadRestart()
        {
            this.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            // Six rows spaced DlgLineSpace + 12 apart, starting 2.5 spacings above the center so
            // the block is centered on it: with a spacing of 52, yStart is -130 and the rows sit
            // at -130, -78, -26, 26, 78 and 130.
            int spacing = TBSGameManager.DlgLineSpace + 12;
            int backBuffer = 80;
            string fontName = "ShowcardGothicUIIOSBig";
            int yStart = (int)Math.Round(-spacing * 2.5f);

            this.AddMenuItem(0.0f, yStart, AllResources.FE_SAVE_GAME, fontName);
            this.AddMenuItem(0.0f, yStart + spacing, AllResources.FE_LOAD_GAME, fontName);
            this.AddMenuItem(0.0f, yStart + spacing * 2.0f, AllResources.DLG_PAUSE_RESTARTCHECKPOINT, fontName);
            this.AddMenuItem(0.0f, yStart + spacing * 3.0f, AllResources.DLG_PAUSE_RESTARTMAP, fontName);
            this.AddMenuItem(0.0f, yStart + spacing * 4.0f, AllResources.FE_CAMPAIGN_DELETEGAME, fontName);
            this.AddMenuItem(0.0f, yStart + spacing * 5.0f, AllResources.DLG_BACK, fontName);

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            this.SetBackground("UI\\pause_menu", 115, backBuffer);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
        }

        public override void Start()
        {
            int spacing = TBSGameManager.DlgLineSpace + 12;
            int yStart = (int)Math.Round(-spacing * 2.5f);
            // Next free row slot: rows 0 and 1 are fixed, the restart rows take slots 2 and 3 when
            // allowed, and delete and back fill the slots that remain.
            float menuIndex = 2;

            // Set the Y locations on the buttons.
            m_menuItems[0].ClientPosition = new Vector2(0, yStart + spacing * 0);
            m_menuItems[1].ClientPosition = new Vector2(0, yStart + spacing * 1);

            if (m_bAllowRestart == true)
            {
                m_menuItems[2].ClientPosition = new Vector2(0, yStart + spacing * 2);
                m_menuItems[2].Visible = true;
                m_menuItems[2].Enabled = m_bAllowSave;

                m_menuItems[3].ClientPosition = new Vector2(0, yStart + spacing * 3);
                m_menuItems[3].Visible = true;
                m_menuItems[3].Enabled = true;

                menuIndex = 4;
            }
            else
            {
                // Hidden restart rows are parked on the first row and take no slot, so the rows
                // after them close the gap.
                m_menuItems[2].ClientPosition = new Vector2(0, yStart);
                m_menuItems[2].Visible = false;
                m_menuItems[2].Enabled = false;
                m_menuItems[3].ClientPosition = new Vector2(0, yStart);
                m_menuItems[3].Visible = false;
                m_menuItems[3].Enabled = false;
            }

            if (m_bAllowDelete)
            {
                // Outside campaign mode with delete allowed, delete takes slot 2 and back slot 3;
                // with neither restart nor delete, back moves up to slot 2.
                m_menuItems[4].ClientPosition = new Vector2(0, yStart + spacing * menuIndex);
                m_menuItems[4].Visible = true;
                m_menuItems[4].Enabled = true;
                ++menuIndex;
            }
            else
            {
                m_menuItems[4].Visible = false;
                m_menuItems[4].Enabled = false;
            }

            m_menuItems[5].ClientPosition = new Vector2(0, yStart + spacing * menuIndex);

            // Save and load state and color are set after base.Start, so these flags decide how
            // the two rows look when the dialog opens, whatever base.Start set; disabled rows get
            // the disabled text color.
            base.Start();

            if (m_bAllowSave == true)
            {
                m_menuItems[0].Enabled = true;
                m_menuItems[0].Color = base.TextColor_Normal;
            }
            else
            {
                m_menuItems[0].Enabled = false;
                m_menuItems[0].Color = base.TextColor_Disabled;
            }

            if (m_bAllowLoad == true)
            {
                m_menuItems[1].Enabled = true;
                m_menuItems[1].Color = base.TextColor_Normal;
            }
            else
            {
                m_menuItems[1].Enabled = false;
                m_menuItems[1].Color = base.TextColor_Disabled;
            }
        }

        protected override void OnSelected(int menuIndex)
        {
            // Each branch opens its sub-dialog on top of this one. The restart and delete branches
            // also check their flags, so selecting one of those rows while its flag is off does
            // nothing, and index 5 has no branch here.
            if (menuIndex == 0)
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog(DialogSaveMenu.Create(this.PlayerIndex));
            }

            else if (1 == menuIndex)
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog(DialogLoadMenu.Create(this.PlayerIndex));
            }
            else if (m_bAllowRestart && 2 == menuIndex)
            {
                m_bDone = false;
                TBSPlayerList players = TBSPlayerList.Instance;
                // Restart confirmations are created for the local player bound to this dialog's
                // controller.
                World.Instance.GameManager.AddDialog(DialogRestartCheckpointConfirm.Create(players.GetLocalPlayerByController(this.PlayerIndex)));
            }
            else if (m_bAllowRestart && 3 == menuIndex)
            {
                m_bDone = false;
                TBSPlayerList players = TBSPlayerList.Instance;
                World.Instance.GameManager.AddDialog(DialogRestartMapConfirm.Create(players.GetLocalPlayerByController(this.PlayerIndex)));
            }
            else if (m_bAllowDelete && 4 == menuIndex)
            {
                World.Instance.GameManager.AddDialog(DialogDeleteMenu.Create(this.PlayerIndex));
            }
        }
    }
}
