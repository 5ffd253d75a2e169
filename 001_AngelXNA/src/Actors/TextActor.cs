/*
 * Draws a string at the actor's world position. Render maps that position to the screen through
 * the camera and shifts it left by all or half of the text's measured width for right or centre
 * alignment. It then draws the text with the cached font and scale, beginning a screen-space batch
 * itself when none is active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;

namespace AngelXNA.Actors
{
    /// <summary>
    /// A line of text drawn at a world position in a font from the FontCache, aligned to the
    /// left, centre or right of that position.
    /// </summary>
    public class TextActor : Actor
    {
        /// <summary>
        /// Alignment only moves the text along X; vertical placement is never adjusted.
        /// </summary>
        public enum Alignment
        {
            Left,
            Center,
            Right
        }

        private string m_fontName = "";
        private string m_displayString = "";
        private Alignment m_alignment = Alignment.Left;

        public TextActor()
        {
        }

        public TextActor(string fontName, string displayString)
        {
            m_fontName = fontName;
            m_displayString = displayString;
        }

        public TextActor(string fontName, string displayString, Alignment align)
            : this(fontName, displayString)
        {
            m_alignment = align;
        }

        /// <summary>
        /// Name of the font in the FontCache.
        /// </summary>
        public string Font
        {
            get { return m_fontName; }
            set { m_fontName = value; }
        }

        public string DisplayString
        {
            get { return m_displayString; }
            set { m_displayString = value; }
        }

        public Alignment TextAlignment
        {
            get { return m_alignment; }
            set { m_alignment = value; }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // Nothing is drawn for an empty text or font name, or when the cache gives null for
            // the name.
            if (string.IsNullOrEmpty(m_displayString) || string.IsNullOrEmpty(m_fontName))
                return;

            SpriteFont font = FontCache.Instance[m_fontName];
            if (font == null)
                return;

            float scale = FontCache.Instance.GetScale(m_fontName);
            Vector2 extents = FontCache.Instance.GetTextExtents(m_displayString, m_fontName);
            Vector2 screenPos = aCamera.WorldToScreen(Position);
            // Example: text 120 units wide at screen x 400 starts at 340 when centred and 280 when
            // right-aligned; Left keeps 400.
            if (m_alignment == Alignment.Center)
                screenPos.X -= extents.X * 0.5f;
            else if (m_alignment == Alignment.Right)
                screenPos.X -= extents.X;

            // A screen-space batch is begun here only when the world reports none active, so an
            // open batch is reused.
            if (!World.Instance.IsRenderBatchActive)
                World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);
            // The scale comes from the font cache, and rotation and depth are both 0.
            World.Instance.RenderStateManager.DrawString(font, m_displayString, screenPos, Color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
        }
    }
}
