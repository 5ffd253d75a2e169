using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

namespace AngelXNA.Actors
{
    /// <summary>
    /// Collision outline of a sprite animation: a list of polygons in sprite space, each with a
    /// flag value that the game passes on to the physics bodies it builds from them.
    /// </summary>
    public class SpriteCollision
    {
        private List<Vertices> m_shapes = new List<Vertices>();
        private List<int> m_flags = new List<int>();

        public List<Vertices> Shapes
        {
            get { return m_shapes; }
        }

        /// <summary>
        /// One flag per shape, in the order of Shapes.
        /// </summary>
        public List<int> Flags
        {
            get { return m_flags; }
        }

        /// <summary>
        /// Layout: shape count, then per shape its flag, its vertex count and each vertex as two
        /// floats. Must match Read.
        /// </summary>
        public void Write(BinaryWriter b)
        {
            b.Write(m_shapes.Count);
            for (int i = 0; i < m_shapes.Count; ++i)
            {
                b.Write(i < m_flags.Count ? m_flags[i] : 0);
                Vertices verts = m_shapes[i];
                b.Write(verts.Count);
                for (int v = 0; v < verts.Count; ++v)
                {
                    b.Write(verts[v].X);
                    b.Write(verts[v].Y);
                }
            }
        }

        /// <summary>
        /// Replaces the current shapes with the ones in the stream.
        /// </summary>
        public void Read(BinaryReader b)
        {
            m_shapes.Clear();
            m_flags.Clear();
            int numShapes = b.ReadInt32();
            for (int i = 0; i < numShapes; ++i)
            {
                m_flags.Add(b.ReadInt32());
                int numVerts = b.ReadInt32();
                Vertices verts = new Vertices();
                for (int v = 0; v < numVerts; ++v)
                {
                    float x = b.ReadSingle();
                    float y = b.ReadSingle();
                    verts.Add(new Vector2(x, y));
                }
                m_shapes.Add(verts);
            }
        }

        public SpriteCollision Clone()
        {
            SpriteCollision c = new SpriteCollision();
            for (int i = 0; i < m_shapes.Count; ++i)
            {
                Vertices verts = new Vertices();
                verts.AddRange(m_shapes[i]);
                c.m_shapes.Add(verts);
            }
            c.m_flags.AddRange(m_flags);
            return c;
        }
    }
}
