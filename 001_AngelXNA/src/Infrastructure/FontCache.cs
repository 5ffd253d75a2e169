using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// Fonts by name, loaded from Content/Fonts on first use and kept.
    /// </summary>
    public class FontCache
    {
        private static FontCache s_instance;

        /// <summary>
        /// Size of one cell of the generated glyph sheet; the glyph itself is a box inside it.
        /// </summary>
        private const int GLYPH_WIDTH = 12;
        private const int GLYPH_HEIGHT = 20;
        private const int SHEET_COLUMNS = 16;
        private const char FIRST_CHAR = ' ';
        private const char LAST_CHAR = '~';

        private Dictionary<string, SpriteFont> m_fonts = new Dictionary<string, SpriteFont>();

        public static FontCache Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new FontCache();
                return s_instance;
            }
        }

        /// <summary>
        /// The named font, or null when it cannot be loaded.
        /// </summary>
        public SpriteFont this[string fontName]
        {
            get
            {
                if (string.IsNullOrEmpty(fontName))
                    return null;
                SpriteFont font;
                lock (m_fonts)
                {
                    if (m_fonts.TryGetValue(fontName, out font))
                        return font;
                }
                font = World.Instance.LoadContent<SpriteFont>("Fonts/" + fontName);
                if (font != null)
                {
                    lock (m_fonts)
                    {
                        m_fonts[fontName] = font;
                    }
                }
                return font;
            }
        }

        /// <summary>
        /// Scale the font is drawn at; fonts here draw at the size they load at.
        /// </summary>
        public float GetScale(string fontName)
        {
            return 1.0f;
        }

        /// <summary>
        /// Share of a line's height text is raised by where the font sits low; none here.
        /// </summary>
        public float GetYPosAdjustScale(string fontName)
        {
            return 0.0f;
        }

        /// <summary>
        /// Size in pixels of the text drawn in the font at its scale.
        /// </summary>
        public Vector2 GetTextExtents(string text, string fontName)
        {
            SpriteFont font = this[fontName];
            if (font == null || text == null)
                return Vector2.Zero;
            return font.MeasureString(text) * GetScale(fontName);
        }

        /// <summary>
        /// Builds a font with no content pipeline: every printable ASCII character is a hollow
        /// box in a fixed-size cell, and any other character draws as '?'.
        /// </summary>
        public static SpriteFont GenerateFont(GraphicsDevice aDevice)
        {
            int count = LAST_CHAR - FIRST_CHAR + 1;
            int rows = (count + SHEET_COLUMNS - 1) / SHEET_COLUMNS;
            int texWidth = SHEET_COLUMNS * GLYPH_WIDTH;
            int texHeight = rows * GLYPH_HEIGHT;
            Color[] pixels = new Color[texWidth * texHeight];

            List<Rectangle> glyphBounds = new List<Rectangle>(count);
            List<Rectangle> cropping = new List<Rectangle>(count);
            List<char> characters = new List<char>(count);
            List<Vector3> kerning = new List<Vector3>(count);

            for (int i = 0; i < count; ++i)
            {
                char c = (char)(FIRST_CHAR + i);
                int cellX = (i % SHEET_COLUMNS) * GLYPH_WIDTH;
                int cellY = (i / SHEET_COLUMNS) * GLYPH_HEIGHT;

                if (c != ' ')
                {
                    // A box from 2 to width-3 across and 4 to height-3 down, one pixel thick.
                    for (int y = 4; y <= GLYPH_HEIGHT - 3; ++y)
                    {
                        for (int x = 2; x <= GLYPH_WIDTH - 3; ++x)
                        {
                            bool edge = y == 4 || y == GLYPH_HEIGHT - 3 || x == 2 || x == GLYPH_WIDTH - 3;
                            if (edge)
                                pixels[(cellY + y) * texWidth + cellX + x] = Color.White;
                        }
                    }
                }

                glyphBounds.Add(new Rectangle(cellX, cellY, GLYPH_WIDTH, GLYPH_HEIGHT));
                cropping.Add(new Rectangle(0, 0, GLYPH_WIDTH, GLYPH_HEIGHT));
                characters.Add(c);
                kerning.Add(new Vector3(0, GLYPH_WIDTH, 0));
            }

            Texture2D texture = new Texture2D(aDevice, texWidth, texHeight);
            texture.SetData(pixels);
            return new SpriteFont(texture, glyphBounds, cropping, characters, GLYPH_HEIGHT + 2, 0.0f, kerning, '?');
        }
    }
}
