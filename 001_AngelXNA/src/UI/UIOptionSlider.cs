/*
 * Keeps an integer value inside its range on every path in: the range setters, Value,
 * NormalizedValue and Scroll all pass through Clamp. Both the held-direction steps in Update and
 * the pointer hits through ScrollToPoint go to Scroll, the only place that raises OnScroll and
 * plays the sound. The bar's position is worked out again from the label's current screen box each
 * time it is hit-tested or drawn. The widget registers as a mouse and touch listener while it is
 * in the world.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;

namespace AngelXNA.UI
{
    /// <summary>
    /// A labelled setting with a whole-number value between MinValue and MaxValue, shown as a bar
    /// after the label. While it has the focus, left and right step the value by one (repeating
    /// every SLIDER_DELAY seconds while held); a click or touch on the bar sets the value under the
    /// point. Every change plays SoundCue_Scroll and raises OnScroll, whose handler may cancel it.
    /// </summary>
    public class UIOptionSlider : UIWidget, IMouseListener, ITouchListener
    {
        /// <summary>
        /// After each step, input is ignored for this long. Holding a direction for one second
        /// gives steps at about 0, 0.3, 0.6 and 0.9 s, depending on frame timing.
        /// </summary>
        const float SLIDER_DELAY = 0.3f;
        /// <summary>
        /// Size of the bar, and the space between the label and the bar, in base-resolution pixels.
        /// </summary>
        const float BAR_WIDTH = 200.0f;
        const float BAR_HEIGHT = 16.0f;
        const float BAR_SPACING = 20.0f;
        /// <summary>
        /// The track is drawn at this fraction of Color; the filled part is drawn at full strength.
        /// </summary>
        const float TRACK_ALPHA = 0.35f;

        protected UILabel m_label = new UILabel();
        private int m_minValue;
        /// <summary>
        /// The default range is 0 to 1, which has two values.
        /// </summary>
        private int m_maxValue = 1;
        private int m_value;
        /// <summary>
        /// Seconds left before the next held-direction step; zero or less allows a step.
        /// </summary>
        private float m_inputDelay;

        public PlayerIndex PlayerIndex { get; set; }

        public string SoundCue_Scroll { get; set; }

        public event UICancelEventHandler OnScroll;

        public int MinValue
        {
            get { return m_minValue; }
            // Re-clamps the current value without raising OnScroll. Example: with value 8, setting
            // MinValue to 10 makes the value 10.
            set { m_minValue = value; m_value = Clamp(m_value); }
        }

        public int MaxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; m_value = Clamp(m_value); }
        }

        /// <summary>
        /// Setting the value directly raises no event and plays no sound.
        /// </summary>
        public int Value
        {
            get { return m_value; }
            set { m_value = Clamp(value); }
        }

        /// <summary>
        /// The value as a fraction of the range: 0 at MinValue, 1 at MaxValue.
        /// </summary>
        public float NormalizedValue
        {
            get
            {
                // When the range is empty (min equals max), this reports 0 instead of dividing by
                // zero.
                if (m_maxValue == m_minValue)
                    return 0.0f;
                // Example: with range 0 to 10 and value 3, this gives 3 / 10 = 0.3.
                return (float)(m_value - m_minValue) / (m_maxValue - m_minValue);
            }
            set
            {
                // Input is clamped to 0..1 first. Example: with range 0 to 10, 0.46 rounds 4.6 to
                // 5. Math.Round rounds halves to even, so 0.25 gives 2, not 3.
                Value = m_minValue + (int)Math.Round(MathHelper.Clamp(value, 0.0f, 1.0f) * (m_maxValue - m_minValue));
            }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                m_label.Clear();
                m_label.AddText(value);
            }
        }

        public override string FontName
        {
            get { return base.FontName; }
            set
            {
                base.FontName = value;
                m_label.FontName = value;
            }
        }

        public override Color Color
        {
            get { return base.Color; }
            set
            {
                base.Color = value;
                m_label.Color = value;
            }
        }

        public override Color DropShadowColor
        {
            get { return m_label.DropShadowColor; }
            set { m_label.DropShadowColor = value; }
        }

        public UIOptionSlider()
        {
            m_label.HorizontalAlignment = TextActor.Alignment.Left;
            m_label.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
            AddChild(m_label);
            // This texture is stretched to draw both the track and the filled part; Render draws
            // nothing without it.
            SetSpriteTexture(Actor.GetDefaultTexture());
            // Left and right are read from this controller unless PlayerIndex is set.
            PlayerIndex = Screen.GetFirstController();
        }

        private int Clamp(int value)
        {
            // Max is applied after Min, so if MinValue is above MaxValue the result is MinValue.
            return Math.Max(m_minValue, Math.Min(m_maxValue, value));
        }

        /// <summary>
        /// Moves to the value, unless the OnScroll handler cancels; returns whether it moved.
        /// </summary>
        protected bool Scroll(int newValue)
        {
            // Clamping first turns a step past either end into no move. At MaxValue, +1 clamps
            // back to the same value and returns false without a sound.
            newValue = Clamp(newValue);
            if (newValue == m_value)
                return false;

            int oldValue = m_value;
            // The value is set before the event so the handler sees the new Value; it is put back
            // if the handler cancels.
            m_value = newValue;
            if (OnScroll != null)
            {
                // The shared args are reset before each raise, so one veto does not carry over.
                CancelEventArgs.Cancel = false;
                OnScroll(this, CancelEventArgs);
                if (CancelEventArgs.Cancel)
                {
                    m_value = oldValue;
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(SoundCue_Scroll))
                World.Instance.SoundManager.PlayInGameSound(SoundCue_Scroll, this);
            return true;
        }

        /// <summary>
        /// The bar, in window pixels: after the label, centred on it vertically.
        /// </summary>
        protected BoundingBox2D GetBarBoundingBox()
        {
            BoundingBox2D label = m_label.ResolutionAdjustedScreenBoundingBox;
            // Scales the base-resolution constants to window pixels. Example: at scale 1.5 the bar
            // is 300 by 24 and starts 30 pixels after the label.
            float scale = m_label.GetBaseResolutionScaleFactor();
            // Centres the bar on the label's middle. Example: for a label spanning y 100 to 140
            // and a bar 16 high, top = (240 - 16) / 2 = 112, so the bar spans 112 to 128 around
            // the middle at 120.
            float top = (label.Min.Y + label.Max.Y - BAR_HEIGHT * scale) * 0.5f;
            Vector2 min = new Vector2(label.Max.X + BAR_SPACING * scale, top);
            return new BoundingBox2D(min, min + new Vector2(BAR_WIDTH, BAR_HEIGHT) * scale);
        }

        public override BoundingBox2D ResolutionAdjustedScreenBoundingBox
        {
            get { return BoundingBox2D.CreateMerged(m_label.ResolutionAdjustedScreenBoundingBox, GetBarBoundingBox()); }
        }

        private bool ScrollToPoint(Vector2 screenCoordinates)
        {
            BoundingBox2D bar = GetBarBoundingBox();
            if (screenCoordinates.X < bar.Min.X || screenCoordinates.X > bar.Max.X ||
                screenCoordinates.Y < bar.Min.Y || screenCoordinates.Y > bar.Max.Y)
            {
                return false;
            }

            // Math.Max keeps the divisor at 1 or more for a zero-width bar. Example: a 200-pixel
            // bar clicked 50 pixels in, with range 0 to 10, gives t = 0.25, which rounds 2.5 to 2.
            float t = (screenCoordinates.X - bar.Min.X) / Math.Max(1.0f, bar.Max.X - bar.Min.X);
            Scroll(m_minValue + (int)Math.Round(t * (m_maxValue - m_minValue)));
            // Returns true whenever the point is on the bar, even if Scroll did not move or was
            // cancelled, so the event counts as used.
            return true;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            // The countdown still runs while the slider lacks focus, so a step can come at once
            // after focus arrives.
            if (m_inputDelay > 0)
                m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;

            if (HasFocus && Enabled && m_inputDelay <= 0)
            {
                // Left is checked first, so holding both directions steps left.
                if (Screen.IsPressingLeft(PlayerIndex))
                {
                    Scroll(m_value - 1);
                    // The delay restarts even when Scroll did not move, so holding against an end
                    // retries every 0.3 s.
                    m_inputDelay = SLIDER_DELAY;
                }
                else if (Screen.IsPressingRight(PlayerIndex))
                {
                    Scroll(m_value + 1);
                    m_inputDelay = SLIDER_DELAY;
                }
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            Texture2D tex = GetSpriteTexture();
            if (tex == null)
                return;

            // Opens a screen-space batch only when none is active; this method does not end it.
            if (!World.Instance.IsRenderBatchActive)
            {
                World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);
            }

            BoundingBox2D bar = GetBarBoundingBox();
            Vector2 size = bar.Max - bar.Min;
            // The track covers the whole bar: dividing the bar size by the texture size stretches
            // the texture to fit.
            World.Instance.RenderStateManager.Draw(tex, bar.Min, null, Color * TRACK_ALPHA, 0.0f, Vector2.Zero,
                new Vector2(size.X / tex.Width, size.Y / tex.Height), SpriteEffects.None, 0);
            // The fill starts at the left and is NormalizedValue of the bar wide. Example: a
            // 200-pixel bar at 0.3 gets a 60-pixel fill.
            World.Instance.RenderStateManager.Draw(tex, bar.Min, null, Color, 0.0f, Vector2.Zero,
                new Vector2(size.X * NormalizedValue / tex.Width, size.Y / tex.Height), SpriteEffects.None, 0);
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();
            // Registered only while in the world; RemovedFromWorld undoes both registrations
            // before the base runs.
            InputManager.Instance.RegisterMouseListener(this);
            InputManager.Instance.RegisterTouchListener(this);
        }

        public override void RemovedFromWorld()
        {
            InputManager.Instance.UnregisterMouseListener(this);
            InputManager.Instance.UnregisterTouchListener(this);
            base.RemovedFromWorld();
        }

        #region IMouseListener, ITouchListener

        public bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // A hidden or disabled slider ignores the pointer, and so does any button but the
            // left.
            return Enabled && Visible && button == InputManager.MouseButton.Left && ScrollToPoint(screenCoordinates);
        }

        public bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        /// <summary>
        /// Dragging with the left button held moves the value along.
        /// </summary>
        public bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            // Dragging changes the value only while the left button is down and the pointer is on
            // the bar. Leaving the bar stops changing the value without ending the drag.
            return Enabled && Visible && InputManager.Instance.IsMouseButtonDown(InputManager.MouseButton.Left) && ScrollToPoint(screenCoordinates);
        }

        public bool MouseWheelEvent(int scrollValue, int delta)
        {
            return false;
        }

        public bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        public bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            // Any touch id counts; a touch landing on the bar sets the value at once.
            return Enabled && Visible && ScrollToPoint(screenCoordinates);
        }

        public bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        public bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            // A finger moving on the bar keeps setting the value, as the mouse drag does.
            return Enabled && Visible && ScrollToPoint(screenCoordinates);
        }

        public bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            return false;
        }

        public void TouchReset()
        {
        }

        #endregion IMouseListener, ITouchListener
    }
}
