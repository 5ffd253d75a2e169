/*
 * Adds one top-row button that opens the pause menu for the local player on the first controller.
 * It is hidden without a current level or in beauty mode. It is disabled while a dialog is open or
 * while async data is being sent, and a release checks this again before adding the menu.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;

namespace TBS
{
    /// <summary>
    /// Opens the pause menu.
    /// </summary>
    public class MobileButton_PauseMenu : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_PauseMenu s_instance;

        public static MobileButton_PauseMenu Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_PauseMenu();
                return s_instance;
            }
        }

        private MobileButton_PauseMenu()
        {
            m_clientDockOrientRight = ClientDockType.TopRight;
            m_clientDockOrientLeft = ClientDockType.TopLeft;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.Top(BTN_COL_PAUSE);
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("Pause");
        }

        /// <summary>
        /// Shown through the whole battle, whoever's turn it is.
        /// </summary>
        protected override bool IsHidden()
        {
            // Beauty mode hides it, even though a level is current.
            return MobileButtonLayout.CurrentLevel == null || ScreenPlayLevel.BeautyMode;
        }

        protected override bool IsDisabled()
        {
            // An open dialog disables it, so a second pause menu can't be stacked over it.
            return World.Instance.GameManager.GetCurrentDialog() != null || ScreenPlayLevel.IsSendingAsyncData();
        }

        private void Press(object sender, EventArgs e)
        {
            // This is checked again at release, so if a dialog has appeared or an async send has
            // started, nothing opens.
            if (IsDisabled())
                return;
            TBSPlayer player = TBSPlayerList.Instance.GetLocalPlayerByController(Screen.GetFirstController());
            // The campaign-mode flag is passed to the menu along with the player.
            World.Instance.GameManager.AddDialog(DialogPauseMenu.Create(player, ScreenPlayLevel.InCampaignMode));
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
