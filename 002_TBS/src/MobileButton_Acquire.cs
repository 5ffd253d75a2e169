/*
 * Adds one bottom-row touch button that runs the level's secondary player action when released. It
 * is disabled unless a level is current and enabled and has a selected unit.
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
    /// Uses the thing under the selected unit: eats a skull, haunts a shrine (the use key).
    /// </summary>
    public class MobileButton_Acquire : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_Acquire s_instance;

        public static MobileButton_Acquire Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_Acquire();
                return s_instance;
            }
        }

        private MobileButton_Acquire()
        {
            m_clientDockOrientRight = ClientDockType.BottomRight;
            m_clientDockOrientLeft = ClientDockType.BottomLeft;
            // Starts docked with the right-orientation value; the left-orientation value is only
            // stored here.
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.Bottom(BTN_ROW_ACQUIRE, BTN_COL_ACQUIRE);
            // The action fires on release, not on touch down.
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("Acquire");
        }

        protected override bool IsDisabled()
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            return level == null || !level.Enabled || level.GetSelectedUnit() == null;
        }

        private void Press(object sender, EventArgs e)
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            // The level is read again when the button is released, and it must also allow input,
            // or the release does nothing.
            if (level != null && level.AllowInput())
                level.PlayerAction_Secondary();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
