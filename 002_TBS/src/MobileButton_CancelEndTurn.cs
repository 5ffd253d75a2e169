/*
 * Builds an end-turn confirmation speech bubble that owns a confirm button and a cancel button.
 * The bubble adds and removes both buttons with itself on its own layer, sizes them from its
 * label's bounce scale, and places them each frame to the right of its text. Setting the bubble's
 * Visible also sets both buttons; showing it starts a two-second minimum and sets Duration to -1.
 * While visible, the bubble hides itself when a dialog is open, the round mode is not ROUND_PLAY,
 * its target button is disabled, or the mouse moves too far away once the timer has run out. The
 * cancel button hides the bubble on release and plays a prompt animation when the local human
 * player has no orders left.
 */
using System;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TBS {
    public class MobileButton_CancelEndTurn : MobileButton {
        /// <summary>
        /// The handler is attached to OnRelease, so the bubble closes when the button is let go,
        /// not when it is first pressed. The "released" and "valid" animations return to "idle",
        /// while "pressed" and "invalid" hold.
        /// </summary>
        public MobileButton_CancelEndTurn (ConfirmBubble parentBubble) {
            m_parentBubble = parentBubble;
            BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
            ClientDock = UIWidget.ClientDockType.TopLeft;
            OnRelease += new EventHandler<EventArgs>(Press);
            m_animSM.AddDefaultState("idle", new AnimState_PlayCustom("Undo_Idle"));
            m_animSM.AddState("pressed", new AnimState_PlayCustomHold("Undo_Pressed"));
            m_animSM.AddState("released", new AnimState_PlayCustom("Undo_Released") { NextStateName = "idle" });
            m_animSM.AddState("invalid", new AnimState_PlayCustomHold("Undo_Invalid"));
	        m_animSM.AddState("valid", new AnimState_PlayCustom("Undo_Valid") { NextStateName = "idle" });
            m_animSM.AddState("prompt", new AnimState_PlayCustom("Undo_Prompt"));
        }
        /// <summary>
        /// The button also counts as disabled when there is no current screen or the current screen
        /// is not a ScreenPlayLevel.
        /// </summary>
        protected override bool IsDisabled () {
            ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            return !(screen != null && screen.Enabled);
        }
        public override void Update (GameTime aTime) {
            base.Update(aTime);
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            // The button is hidden here in every state except Released, so it stays visible while
            // in that state.
            if (IsHidden() || player == null) {
                if (State != StateType.Released) {
                    Visible = false;
                }
                return;
            }
            // Pressed and Released are left alone; every other state is reset to Enabled on each
            // frame.
            if (State != StateType.Pressed && State != StateType.Released) {
                State = StateType.Enabled;
            }
            // The prompt is only entered from "idle", for a local UnitOwner_Player with zero or
            // fewer orders remaining, and not while the selected unit is choosing a target.
            if ((m_animSM.IsInState("idle")) && (player is UnitOwner_Player) && (!player.IsRemote) && (ScreenPlayLevel.GetOrdersRemaining() <= 0)) {
                Unit aUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
                if ((aUnit == null) || (aUnit.GetMode() != Unit.Modes.TARGET_SELECT)) {
                    m_animSM.GoToState("prompt");
                }
            }
        }
        /// <summary>
        /// Does nothing when there is no player or the player is AI. Otherwise it hides the parent
        /// bubble, and the bubble's Visible setter hides both buttons as well.
        /// </summary>
        private void Press (object sender, EventArgs e) {
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            if ((player == null) || (player is UnitOwner_AI)) {
                return;
            }
            if (Visible) {
                m_parentBubble.Visible = false;
            }
        }
        private ConfirmBubble m_parentBubble;
    }

    public class ConfirmBubble : TBS.ScriptCommands.SpeechBubbleActor {
        public ConfirmBubble (Actor speaker) : base(speaker, Properties.AllResources.DLG_ENDTURN, false, TBS.ScriptCommands.SpeechBubble.BubbleType.ENVIRO_HINT, false, TBS.ScriptCommands.SpeechBubbleActor.TailDir.UP) {
            m_confirmButton = new MobileButton_ConfirmEndTurn(this);
            m_cancelButton = new MobileButton_CancelEndTurn(this);
            m_confirmButton.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
            m_cancelButton.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
            m_textLabel.HorizontalAlignment = TextActor.Alignment.Left;
            m_textLabel.ScreenSizePadding = new Vector2(40, 10);
            m_buttonSize = m_confirmButton.ScreenSize;
        }
        /// <summary>
        /// Visibility goes from the bubble to both of its buttons, so they always show and hide
        /// together.
        /// </summary>
        public override bool Visible {
            get {
                return base.Visible;
            }
            set {
                base.Visible = value;
                m_confirmButton.Visible = value;
                m_cancelButton.Visible = value;
                if (value) {
                    // show button for 2 seconds at min and make persistent
                    m_timer = 2;
                    Duration = -1;
                }
            }
        }
        public override void AddedToWorld () {
            base.AddedToWorld();
            World.Instance.Add(m_confirmButton, LayerName);
            World.Instance.Add(m_cancelButton, LayerName);
        }
        public override void RemovedFromWorld () {
            base.RemovedFromWorld();
            World.Instance.Remove(m_confirmButton);
            World.Instance.Remove(m_cancelButton);
        }
        public override void UpdateSize () {
            // Scaling starts from m_buttonSize each time, so repeated calls do not compound the
            // scale. For example, a 200-wide label with 40x40 buttons gives a bubble 292 wide and
            // 50 tall.
            m_confirmButton.ScreenSize = new Vector2(m_buttonSize.X * m_textLabel.BounceScale.X, m_buttonSize.Y * m_textLabel.BounceScale.Y);
            m_cancelButton.ScreenSize = m_confirmButton.ScreenSize;
            m_bubble.ScreenSize = new Vector2(m_textLabel.ScreenSize.X + 2.3f * m_confirmButton.ScreenSize.X, m_confirmButton.ScreenSize.Y + 10);
            m_tail.ScreenSize = new Vector2(32, 32);
        }
        public override void Update(GameTime aTime) {
            base.Update(aTime);

            // Converts a 15-pixel inset at base resolution to the current viewport. A viewport
            // twice the base width gives an inset of 30.
            float xInset = 15 * World.Instance.GraphicsDevice.Viewport.Width / UIWidget.BaseWindowWidth;
            float yOffset = m_bubble.ScreenPosition.Y + m_bubble.ScreenSize.Y / 2;

            m_textLabel.ScreenPosition = new Vector2(m_bubble.ScreenPosition.X + xInset, yOffset );
            m_confirmButton.ScreenPosition = new Vector2(m_textLabel.ScreenPosition.X + m_textLabel.ScreenSize.X - xInset, yOffset);
            // The cancel button sits 1.3 button widths to the right of the confirm button.
            m_cancelButton.ScreenPosition = new Vector2(m_textLabel.ScreenPosition.X + m_textLabel.ScreenSize.X + 1.3f * m_cancelButton.ScreenSize.X - xInset, yOffset);

            if (Visible) {

                if (World.Instance.GameManager.GetCurrentDialog() != null || ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_PLAY) {
                    Visible = false;
                    return;
                }
                m_timer -= (float)aTime.ElapsedGameTime.TotalSeconds;
                MobileButton button = TargetActor as MobileButton;
                if ((button != null) && (button.State == TBSButtonAnimated.StateType.Disabled)) {
                    Visible = false;
                }
                Microsoft.Xna.Framework.Graphics.Viewport viewPort = World.Instance.GraphicsDevice.Viewport;
                Vector2 ratio = new Vector2((float)viewPort.Width / UIWidget.BaseWindowWidth, (float)World.Instance.GraphicsDevice.Viewport.Height / UIWidget.BaseWindowHeight);
                Vector2 diff = InputManager.Instance.GetMousePosition() - m_bubble.ScreenPosition;
                // Squared lengths are compared, which avoids a square root. The threshold scales
                // MAX_DISTANCE by the horizontal ratio only, so at twice the base width the mouse
                // must be more than 600 pixels from the bubble.
                if ((diff.LengthSquared() > ratio.X * ratio.X * MAX_DISTANCE * MAX_DISTANCE) && m_timer <= 0) {
                    Visible = false;
                }
            }
        }

        /// <summary>
        /// Distance in base-resolution pixels.
        /// </summary>
        private const float MAX_DISTANCE = 300;

        private MobileButton_ConfirmEndTurn m_confirmButton;
        private MobileButton_CancelEndTurn m_cancelButton;
        /// <summary>
        /// Unscaled size of the confirm button, captured at construction and used by UpdateSize as
        /// the base for scaling.
        /// </summary>
        private Vector2 m_buttonSize;
        // timer needed to make sure we don't undo the bubble show before we get a mouse down
        private float m_timer = 0;
    }
}
