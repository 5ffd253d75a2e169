using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA.Actors
{
    /// <summary>
    /// The file data of one sprite part: its texture, hierarchy index, pivot and sprite sheet
    /// placement. Clones of a sprite share one instance per part.
    /// </summary>
    public class SpritePartData
    {
        private Rectangle m_spriteSheetRect;
        private bool m_bSpriteSheetEnable = true;
        /// <summary>
        /// Centre of the sheet rectangle, used as the draw origin so sheet parts rotate about
        /// their centre like loose textures do.
        /// </summary>
        public Vector2 m_spriteSheetRectOrigin;

        public SpritePartData()
        {
            FileName = "";
            ParentIndex = -1;
            SpriteIndex = -1;
            ParentBaseScale = Vector2.One;
            PivotOffset = Vector2.Zero;
            PivotSpace = SpritePart.PivotSpaceType.Local;
            ToolGroupColor = Color.White;
            ColorBlend = SpritePart.ColorBlendMode.Multiply;
        }

        public string FileName { get; set; }
        [Browsable(false)]
        public Texture2D Texture { get; set; }
        [Browsable(false)]
        public int ParentIndex { get; set; }
        [Browsable(false)]
        public int SpriteIndex { get; set; }
        public Vector2 ParentBaseScale { get; set; }
        public Vector2 PivotOffset { get; set; }
        public SpritePart.PivotSpaceType PivotSpace { get; set; }
        public bool ToolLocked { get; set; }
        public Color ToolGroupColor { get; set; }
        public SpritePart.ColorBlendMode ColorBlend { get; set; }

        /// <summary>
        /// True when the part is packed into the sprite's sheet.
        /// </summary>
        public bool SpriteSheetInclude { get; set; }
        /// <summary>
        /// True when the part draws from the sheet rather than its own texture. A part that is
        /// not packed into the sheet never draws from it.
        /// </summary>
        public bool SpriteSheetEnable
        {
            get { return m_bSpriteSheetEnable && SpriteSheetInclude; }
            set { m_bSpriteSheetEnable = value; }
        }
        public Rectangle SpriteSheetRectangle
        {
            get { return m_spriteSheetRect; }
            set
            {
                m_spriteSheetRect = value;
                m_spriteSheetRectOrigin = new Vector2(value.Width * 0.5f, value.Height * 0.5f);
            }
        }
    }
}
