/*
 * Adds the confirm button inside an end-turn bubble; releasing it hides the bubble and marks that
 * the local player wants to end the turn. Unlike the singleton buttons, each bubble builds its
 * own, docked top-left with its position scaled by X. Its Update sets visibility and state itself,
 * and orientation changes leave it in place.
 */
using System;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;

namespace TBS
{
    /// <summary>
    /// The confirm button of the end turn bubble: ends the turn of the local player.
    /// </summary>
    public class MobileButton_ConfirmEndTurn : MobileButton
    {
        /// <summary>
        /// The bubble that owns this button; it is hidden once the end of turn is confirmed.
        /// </summary>
        private ConfirmBubble m_parentBubble;

        public MobileButton_ConfirmEndTurn(ConfirmBubble parentBubble)
        {
            m_parentBubble = parentBubble;
            BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
            ClientDock = UIWidget.ClientDockType.TopLeft;
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("Confirm");
        }

        /// <summary>
        /// The bubble places the button; turning the device does not move it.
        /// </summary>
        public override void OrientationChanged(object sender, EventArgs e)
        {
        }

        protected override bool IsDisabled()
        {
            ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            // Disabled unless the current screen is an enabled play level.
            return !(screen != null && screen.Enabled);
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            if (IsHidden() || player == null)
            {
                // A button still in the Released state keeps its visibility; otherwise it is
                // hidden.
                if (State != StateType.Released)
                {
                    Visible = false;
                }
                return;
            }
            // Pressed and Released are left as they are; every other state becomes Enabled.
            if (State != StateType.Pressed && State != StateType.Released)
            {
                State = StateType.Enabled;
            }
        }

        private void Press(object sender, EventArgs e)
        {
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            // Only a local human player can end the turn here; AI and remote players are ignored.
            if ((player == null) || (player is UnitOwner_AI) || player.IsRemote)
            {
                return;
            }
            // A release on a hidden button neither hides the bubble nor ends the turn.
            if (Visible)
            {
                m_parentBubble.Visible = false;
                player.SetWantsEndTurn();
            }
        }
    }
}
