/*
 * Adds one left-edge button that opens the info dialog for the player returned by
 * ScreenPlayLevel.GetPlayer. It is shown only in a level during round play outside beauty mode,
 * and it is disabled while any dialog is open.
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
    /// Opens the information of the player whose turn it is.
    /// </summary>
    public class MobileButton_PlayerInfoMenu : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_PlayerInfoMenu s_instance;

        public static MobileButton_PlayerInfoMenu Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_PlayerInfoMenu();
                return s_instance;
            }
        }

        private MobileButton_PlayerInfoMenu()
        {
            m_clientDockOrientRight = ClientDockType.MiddleLeft;
            m_clientDockOrientLeft = ClientDockType.MiddleRight;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.TopOfLeftEdge(BTN_COL_INFO);
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("PlayerInfo");
        }

        protected override bool IsHidden()
        {
            // Any round mode other than ROUND_PLAY hides the button, as does beauty mode or having
            // no level.
            return MobileButtonLayout.CurrentLevel == null || ScreenPlayLevel.BeautyMode ||
                ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_PLAY;
        }

        protected override bool IsDisabled()
        {
            return World.Instance.GameManager.GetCurrentDialog() != null;
        }

        private void Press(object sender, EventArgs e)
        {
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            // Both a player and no open dialog are needed at release time; otherwise nothing
            // opens.
            if (player != null && !IsDisabled())
                World.Instance.GameManager.AddDialog(DialogPlayerInfo.Create(player));
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
