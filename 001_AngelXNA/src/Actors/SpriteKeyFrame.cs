/*
 * Three small key-frame records, each pairing a FrameIndex with one value: a Vector2, a float or a
 * Color.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace AngelXNA.Actors
{
	public class SpriteKeyFrameVector
	{
		public Vector2 Value;
		public int FrameIndex;

		public SpriteKeyFrameVector()
		{
		}

		public SpriteKeyFrameVector(int i, Vector2 v)
		{
            Value = v;
            FrameIndex = i;
		}
	}

    public class SpriteKeyFrameFloat
    {
        public float Value;
        public int FrameIndex;

        public SpriteKeyFrameFloat()
        {
        }

        public SpriteKeyFrameFloat(int i, float f)
        {
            Value = f;
            FrameIndex = i;
        }
    }

    public class SpriteKeyFrameColor
    {
        public int FrameIndex;
        /// <summary>
        /// With the parameterless constructor, FrameIndex is 0 and the color starts white, whereas
        /// the vector and float records start at zero.
        /// </summary>
        public Color Value = Color.White;

        public SpriteKeyFrameColor()
        {
        }

        public SpriteKeyFrameColor(int i, Color c)
        {
            Value = c;
            FrameIndex = i;
        }
    }
}
