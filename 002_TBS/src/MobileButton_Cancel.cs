/*
 * Adds one bottom-row touch button that calls the level's cancel action when released. It is
 * disabled unless a level is current and enabled and has a selected unit.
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
    /// Cancels the current targeting or selection (the cancel key).
    /// </summary>
    public class MobileButton_Cancel : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_Cancel s_instance;

        public static MobileButton_Cancel Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_Cancel();
                return s_instance;
            }
        }

        private MobileButton_Cancel()
        {
            m_clientDockOrientRight = ClientDockType.BottomRight;
            m_clientDockOrientLeft = ClientDockType.BottomLeft;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.Bottom(BTN_ROW_CANCEL, BTN_COL_CANCEL);
            // The action fires on release, not on touch down.
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("Cancel");
        }

        protected override bool IsDisabled()
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            // With no unit selected there is nothing to cancel, so the button is disabled.
            return level == null || !level.Enabled || level.GetSelectedUnit() == null;
        }

        private void Press(object sender, EventArgs e)
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            // The level is read again when the button is released, and it must also allow input,
            // or nothing is cancelled.
            if (level != null && level.AllowInput())
                level.PlayerAction_Cancel();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
