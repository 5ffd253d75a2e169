/*
 * Adds one bottom-row touch button that runs the level's tertiary player action when released. It
 * is disabled without an enabled level or once no orders remain.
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
    /// Issues an order to the selected unit (the order key).
    /// </summary>
    public class MobileButton_Order : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_Order s_instance;

        public static MobileButton_Order Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_Order();
                return s_instance;
            }
        }

        private MobileButton_Order()
        {
            m_clientDockOrientRight = ClientDockType.BottomRight;
            m_clientDockOrientLeft = ClientDockType.BottomLeft;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.Bottom(BTN_ROW_ORDER, BTN_COL_ORDER);
            // The action fires on release, not on touch down.
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("Order");
        }

        protected override bool IsDisabled()
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            // Unlike Attack, no selected unit is needed. With 0 orders remaining, the button is
            // disabled even when a unit is selected.
            return level == null || !level.Enabled || ScreenPlayLevel.GetOrdersRemaining() <= 0;
        }

        private void Press(object sender, EventArgs e)
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            // The level is read again when the button is released, and it must also allow input.
            if (level != null && level.AllowInput())
                level.PlayerAction_Tertiary();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
