/*
 * Makes a text label behave as a clickable button driven by mouse and touch input. It listens only
 * while it is in the world. A press moves the label by PressOffset in Y and raises OnPress. A
 * release inside the bounds moves it back and raises OnRelease. Dragging out while pressed moves
 * it back without an event. The IsPressed checks in these helpers make the offset apply and undo
 * once per press. An optional tooltip label appears after the cursor hovers for TOOLTIP_TIME
 * seconds and is kept inside the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;

namespace AngelXNA.UI
{
    public class UIButton : UILabel, ITouchListener, IMouseListener
    {
        public bool IsPressed;
        private UILabel m_toolTipLabel;
        /// <summary>
        /// Seconds the cursor has hovered while the tooltip is hidden. It is reset when the cursor
        /// leaves or the button is hidden.
        /// </summary>
        private float m_toolTipTimer;

        #region Events
        //Events
        public event EventHandler<EventArgs> OnPress;
        public event EventHandler<EventArgs> OnRelease;
        #endregion
        /// <summary>
        /// Static, so the delay is shared by all buttons.
        /// </summary>
        public static float TOOLTIP_TIME = 0.75f;

        public string ToolTipText
        {
            set
            {
                // The tooltip label is built on the first set. If the button is already in the
                // world it is added at once; otherwise AddedToWorld adds it later.
                if (m_toolTipLabel == null)
                {
                    m_toolTipLabel = new UILabel();
                    m_toolTipLabel.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.None;
                    m_toolTipLabel.HorizontalAlignment = Actors.TextActor.Alignment.Left;
                    m_toolTipLabel.VerticalAlignment = AngelXNA.UI.UILabel.VerticalAlignmentType.Center;
                    m_toolTipLabel.Visible = false;
                    m_toolTipLabel.BackgroundColor = Microsoft.Xna.Framework.Color.White;
                    m_toolTipLabel.Color = Microsoft.Xna.Framework.Color.Black;

                    if (this.IsAddedToWorld)
                        Infrastructure.World.Instance.Add(m_toolTipLabel, "TutorialTip");
                }
                // Each set replaces the previous text.
                m_toolTipLabel.Clear();
                m_toolTipLabel.AddText(value);
            }
        }

        //Colors
        public Color TextColor_Highlight = Color.White;
        public Color TextColor_Normal = Color.White;
        public Color TextColor_Disabled = Color.White;

        public Color DropShadow_Highlight = Color.Transparent;
        public Color DropShadow_Normal = Color.Transparent;

        //Clicking
        protected int PressOffset = 3;
        UIPositionEventArgs m_eventArgs = new UIPositionEventArgs();

        /// <summary>
        /// Only read in AddedToWorld, so a change takes effect when the button is next added.
        /// </summary>
        public bool HasFrame = true;

        public UIButton()
            : base()
        {
            this.FrameColor = Color.Black;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            if (m_toolTipLabel != null)
            {
                Vector2 mousePos = Input.InputManager.Instance.GetMousePosition();
                if (this.Visible)
                {
                    if (this.ResolutionAdjustedScreenBoundingBox.Contains(mousePos))
                    {
                        if (!m_toolTipLabel.Visible)
                        {
                            // The timer accumulates only while the tooltip is hidden, so once
                            // shown it stays up until the cursor leaves.
                            m_toolTipTimer += (float)aTime.ElapsedGameTime.TotalSeconds;
                            if (m_toolTipTimer > TOOLTIP_TIME)
                            {
                                m_toolTipLabel.Visible = true;
                                
                                Vector2 ttPosition = mousePos;
                                // Clamps X so the label's width fits inside the window: for a
                                // 1280-wide window and a 200-wide label, a cursor at X 1200 gives
                                // 1080. Y keeps half the label height from each edge.
                                ttPosition.X = Util.MathUtil.Clamp(ttPosition.X, 0, AngelXNA.Infrastructure.World.Instance.Camera.WindowWidth - m_toolTipLabel.ResolutionAdjustedScreenSize.X);
                                ttPosition.Y = Util.MathUtil.Clamp(ttPosition.Y, m_toolTipLabel.ResolutionAdjustedScreenSize.Y * 0.5f, AngelXNA.Infrastructure.World.Instance.Camera.WindowHeight - m_toolTipLabel.ResolutionAdjustedScreenSize.Y * 0.5f);

                                m_toolTipLabel.ScreenPosition = ttPosition;
                            }
                        }
                        // Skips the reset below while the cursor remains over the button.
                        return;
                    }
                }
                
                // Reached when the button is hidden or the cursor is outside it.
                m_toolTipTimer = 0.0f;
        		m_toolTipLabel.Visible = false;
            }
        }

        #region Input Handling
        public void TouchReset() { }
        public virtual bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            // Hidden or disabled buttons ignore input and never consume it.
            if (!this.Visible || !this.Enabled)
                return false;
            if (this.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                this.Press();
                return true;
            }
            return false;
        }
        public virtual bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (!this.Visible || !this.Enabled)
                return false;
            // The event is consumed inside the bounds even if no press was active, in which case
            // Release does nothing.
            if (this.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                this.Release();
                return true;
            }
            return false;
        }
        public virtual bool TouchMotionEvent(int id, Vector2 screenCoordinates) { return false; }
        public virtual bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2) { return false; }

        public virtual bool MouseDownEvent(Vector2 screenCoordinates, Input.InputManager.MouseButton button)
        {
            if (!this.Visible || !this.Enabled)
                return false;
            // Only the left button presses.
            if (this.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) &&
                button == InputManager.MouseButton.Left)
            {
                this.Press();
                return true;
            }
            return false;
        }
        public virtual bool MouseUpEvent(Vector2 screenCoordinates, Input.InputManager.MouseButton button)
        {
            if (!this.Visible || !this.Enabled)
                return false;
            // A press dragged outside has already been cancelled by MouseMotionEvent, so only a
            // release inside raises OnRelease.
            if (this.IsPressed)
            {   
                if (this.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    Release();
                    return true;
                }
            }
            return false;
        }
        public virtual bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            if (!this.Visible || !this.Enabled)
                return false;

            // Motion is never consumed, so other listeners still see it.
            if (this.IsPressed)
            {
                BoundingBox2D thisBounds = this.ResolutionAdjustedScreenBoundingBox;
                if (!thisBounds.Contains(screenCoordinates))
                    CancelPress();
            }
            else
                //else this button is not being pressed

                //if mousedown event
                if (InputManager.Instance.IsMouseButtonDown(InputManager.MouseButton.Left))
                    //mouse motion with left button down -> pressed
                    if (this.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                        //feedback
                        this.Press();
            return false;
        }
        public virtual bool MouseWheelEvent(int scrollValue, int delta) { return false; }
        public virtual bool MouseDoubleClickEvent(Vector2 screenCoordinates, Input.InputManager.MouseButton button) { return false; }
        #endregion
        #region Rendering
        public override void AddedToWorld()
        {
            base.AddedToWorld();
            // Input is registered here and unregistered in RemovedFromWorld, so the button only
            // receives input while in the world.
            InputManager.Instance.RegisterMouseListener(this);
            InputManager.Instance.RegisterTouchListener(this);

            this.UseFrame(this.HasFrame);
            if (m_toolTipLabel != null)
                Infrastructure.World.Instance.Add(m_toolTipLabel, "TutorialTip");
        }
        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            InputManager.Instance.UnregisterMouseListener(this);
            InputManager.Instance.UnregisterTouchListener(this);

            if (m_toolTipLabel != null)
                Infrastructure.World.Instance.Remove(m_toolTipLabel);
        }
        #endregion
        #region Helpers
        //On/Off

        private void Press()
        {
            if (this.IsPressed)
                return;

            IsPressed = true;
            // Shifts the label so the press is visible.
            this.ScreenPosition = ScreenPosition + new Vector2(0, PressOffset);

            if (this.OnPress != null)
                this.OnPress(this, EventArgs.Empty);
        }

        private void Release()
        {
            if (!this.IsPressed) return;
            IsPressed = false;
            this.ScreenPosition = ScreenPosition - new Vector2(0, PressOffset);

            if (this.OnRelease != null)
                this.OnRelease(this, EventArgs.Empty);
        }

        /// <summary>
        /// Undoes the press offset without raising OnRelease.
        /// </summary>
        private void CancelPress()
        {
            if (this.IsPressed)
            {
                this.IsPressed = false;
                this.ScreenPosition = this.ScreenPosition - new Vector2(0, PressOffset);
            }
        }
        #endregion
    }
}
