/*
 * Adds one left-edge button whose release turns the selected unit's purchase name on or off as its
 * label. Update rewrites the label every frame from that flag and the current selection. The name
 * therefore follows selection changes and clears when nothing is selected.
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
    /// Shows the name of the selected unit in its label while pressed on.
    /// </summary>
    public class MobileButton_SelectionInfoBubble : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_SelectionInfoBubble s_instance;

        public static MobileButton_SelectionInfoBubble Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_SelectionInfoBubble();
                return s_instance;
            }
        }

        private MobileButton_SelectionInfoBubble()
        {
            m_clientDockOrientRight = ClientDockType.MiddleLeft;
            m_clientDockOrientLeft = ClientDockType.MiddleRight;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.TopOfLeftEdge(BTN_COL_SELECTIONINFOBUBBLE);
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("SelectionInfo");
        }

        /// <summary>
        /// Flipped by each release; it stays set across selection changes and while the button is
        /// hidden.
        /// </summary>
        private bool m_bShowInfo;

        protected override bool IsHidden()
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            // The base hiding rules apply, and the button is also hidden without a level or a
            // selected unit.
            return base.IsHidden() || level == null || level.GetSelectedUnit() == null;
        }

        public override void Update(GameTime aTime)
        {
            UpdateState(aTime);
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            Unit u = level != null ? level.GetSelectedUnit() : null;
            // For example, with the flag on and a selected unit that has an archetype, the label
            // is its purchase name. With the flag off, no unit, or no archetype, the label is
            // null.
            LabelText = (m_bShowInfo && u != null && u.GetArchetype() != null) ? u.GetArchetype().m_purchaseName : null;
        }

        private void Press(object sender, EventArgs e)
        {
            // Changes nothing on screen by itself; the next Update applies it.
            m_bShowInfo = !m_bShowInfo;
        }

        private void UpdateState(GameTime aTime)
        {
            base.Update(aTime);
            if (IsHidden())
            {
                // A hidden button still in the Released state keeps its visibility for now.
                if (State != StateType.Released)
                    Visible = false;
                return;
            }
            Visible = true;
            // Pressed and Released are left as they are; every other state follows IsDisabled.
            if (State != StateType.Pressed && State != StateType.Released)
                State = IsDisabled() ? StateType.Disabled : StateType.Enabled;
        }
    }
}
