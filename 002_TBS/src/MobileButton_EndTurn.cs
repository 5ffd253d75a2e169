/*
 * Adds one top-row button for ending the local player's turn. It owns a ConfirmBubble, which is
 * added to and removed from the world together with the button. When released, it ends the turn at
 * once if no unit can act; otherwise it shows the bubble, so the player confirms through it.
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
    /// Ends the player's turn; while units can still act, a bubble asks to confirm first.
    /// </summary>
    public class MobileButton_EndTurn : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_EndTurn s_instance;

        public static MobileButton_EndTurn Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_EndTurn();
                return s_instance;
            }
        }

        private MobileButton_EndTurn()
        {
            m_clientDockOrientRight = ClientDockType.TopRight;
            m_clientDockOrientLeft = ClientDockType.TopLeft;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.Top(BTN_COL_ENDTURN);
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("EndTurn");
        }

        /// <summary>
        /// Built on the first AddedToWorld and reused afterwards; it starts hidden.
        /// </summary>
        private ConfirmBubble m_confirmBubble;

        protected override bool IsDisabled()
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            return level == null || !level.Enabled;
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();
            // The bubble is created only once, but it is added to the world again each time the
            // button is added.
            if (m_confirmBubble == null)
            {
                m_confirmBubble = new ConfirmBubble(this);
                m_confirmBubble.Visible = false;
            }
            // The bubble goes on the button's own layer.
            World.Instance.Add(m_confirmBubble, LayerName);
        }

        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            // Removing the button also removes its bubble.
            if (m_confirmBubble != null)
                World.Instance.Remove(m_confirmBubble);
        }

        private void Press(object sender, EventArgs e)
        {
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            // The turn of an AI or remote player can't be ended from this button.
            if (player == null || player is UnitOwner_AI || player.IsRemote)
                return;
            // For example, if one unit can still move, the bubble appears and the turn goes on
            // until Confirm is pressed. If no unit can act, the turn end is requested right away.
            if (ScreenPlayLevel.CanAnyUnitAct())
                m_confirmBubble.Visible = true;
            else
                player.SetWantsEndTurn();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
