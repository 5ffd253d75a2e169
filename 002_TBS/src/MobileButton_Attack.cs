/*
 * Adds one bottom-row touch button that runs the level's primary player action when released. It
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
    /// Attacks with the selected unit (the attack key).
    /// </summary>
    public class MobileButton_Attack : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_Attack s_instance;

        public static MobileButton_Attack Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_Attack();
                return s_instance;
            }
        }

        private MobileButton_Attack()
        {
            m_clientDockOrientRight = ClientDockType.BottomRight;
            m_clientDockOrientLeft = ClientDockType.BottomLeft;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.Bottom(BTN_ROW_ATTACK, BTN_COL_ATTACK);
            // The action fires on release, not on touch down.
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("Attack");
        }

        protected override bool IsDisabled()
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            // Any one failing disables it. For example, with an enabled level but no selected
            // unit, it returns true.
            return level == null || !level.Enabled || level.GetSelectedUnit() == null;
        }

        private void Press(object sender, EventArgs e)
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            // The level is read again when the button is released, and it must also allow input.
            if (level != null && level.AllowInput())
                level.PlayerAction_Primary();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
