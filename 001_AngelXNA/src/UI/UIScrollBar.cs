using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace AngelXNA.UI
{
    /// <summary>
    /// Vertical bar showing where Value lies between MinValue and MaxValue: a faint track the
    /// widget's size with a thumb one step tall at the value's place. Clicking or touching the
    /// track moves the value to the step under the point.
    /// </summary>
    public class UIScrollBar : UIWidget
    {
        /// <summary>
        /// The track is drawn in the bar's colour at this opacity, the thumb at full opacity.
        /// </summary>
        private static readonly float TRACK_ALPHA = 0.35f;

        private int m_minValue;
        private int m_maxValue;
        private int m_value;

        public int MinValue
        {
            get { return m_minValue; }
            set { m_minValue = value; Value = m_value; }
        }

        public int MaxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; Value = m_value; }
        }

        /// <summary>
        /// Kept within MinValue and MaxValue.
        /// </summary>
        public int Value
        {
            get { return m_value; }
            set { m_value = Math.Max(m_minValue, Math.Min(m_maxValue, value)); }
        }

        private int StepCount
        {
            get { return Math.Max(1, m_maxValue - m_minValue + 1); }
        }

        public UIScrollBar()
        {
            SetSpriteTexture(Actor.GetDefaultTexture());
        }

        /// <summary>
        /// When the point is on the bar, moves the value to the step under it and returns true.
        /// </summary>
        public bool ClickBar(Vector2 screenCoordinates)
        {
            BoundingBox2D bar = ResolutionAdjustedScreenBoundingBox;
            if (screenCoordinates.X < bar.Min.X || screenCoordinates.X > bar.Max.X ||
                screenCoordinates.Y < bar.Min.Y || screenCoordinates.Y > bar.Max.Y)
            {
                return false;
            }

            float height = bar.Max.Y - bar.Min.Y;
            float t = height > 0 ? (screenCoordinates.Y - bar.Min.Y) / height : 0.0f;
            Value = m_minValue + (int)Math.Min(StepCount - 1, Math.Floor(t * StepCount));
            return true;
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            Texture2D tex = GetSpriteTexture();
            if (tex == null)
            {
                return;
            }

            if (!World.Instance.IsRenderBatchActive)
            {
                World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);
            }

            Vector2 pos = m_screenPosAdjustRes;
            Vector2 size = new Vector2(Math.Abs(m_screenSizeAdjustRes.X), Math.Abs(m_screenSizeAdjustRes.Y));

            Color track = Color * TRACK_ALPHA;
            World.Instance.RenderStateManager.Draw(tex, pos, null, track, 0.0f, Vector2.Zero,
                new Vector2(size.X / tex.Width, size.Y / tex.Height), SpriteEffects.None, 0);

            float thumbHeight = size.Y / StepCount;
            Vector2 thumbPos = new Vector2(pos.X, pos.Y + thumbHeight * (m_value - m_minValue));
            World.Instance.RenderStateManager.Draw(tex, thumbPos, null, Color, 0.0f, Vector2.Zero,
                new Vector2(size.X / tex.Width, thumbHeight / tex.Height), SpriteEffects.None, 0);
        }
    }
}
