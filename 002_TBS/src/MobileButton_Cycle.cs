/*
 * Adds one bottom-row touch button that moves the selection to the next unit in the Right
 * direction. It is disabled without an enabled level, or while the selected unit is executing an
 * order.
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
    /// Selects the next unit of the player.
    /// </summary>
    public class MobileButton_Cycle : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_Cycle s_instance;

        public static MobileButton_Cycle Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_Cycle();
                return s_instance;
            }
        }

        private MobileButton_Cycle()
        {
            m_clientDockOrientRight = ClientDockType.BottomRight;
            m_clientDockOrientLeft = ClientDockType.BottomLeft;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.Bottom(BTN_ROW_CYCLE, BTN_COL_CYCLE);
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("Cycle");
        }

        protected override bool IsDisabled()
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            if (level == null || !level.Enabled)
                return true;
            Unit u = level.GetSelectedUnit();
            // With no unit selected this returns false, so the button stays enabled and can pick a
            // unit. A unit in the middle of an order disables it.
            return u != null && u.IsExecutingOrder;
        }

        private void Press(object sender, EventArgs e)
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            // The level is read again when the button is released, and it must also allow input.
            if (level != null && level.AllowInput())
                level.ChangeUnit(ScreenPlayLevel.CycleDirection.Right, false);
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
