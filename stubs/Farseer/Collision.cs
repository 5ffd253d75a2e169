// Stands in for Farseer Physics' FarseerPhysics.Collision and FarseerPhysics.Collision.Shapes (AABB,
// Manifold, Shape, PolygonShape): boxes, contact data and convex polygon shapes with the point and
// overlap tests the stand-in world needs. Written from the callers; not Farseer's code.
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

namespace FarseerPhysics.Collision
{
    /// <summary>
    /// An axis-aligned box from LowerBound (smallest x and y) to UpperBound.
    /// </summary>
    public struct AABB
    {
        public Vector2 LowerBound;
        public Vector2 UpperBound;

        public AABB(Vector2 min, Vector2 max)
        {
            LowerBound = min;
            UpperBound = max;
        }

        /// <summary>
        /// A width by height box whose lower corner is at position.
        /// </summary>
        public AABB(float width, float height, Vector2 position)
        {
            LowerBound = position;
            UpperBound = position + new Vector2(width, height);
        }

        public static bool TestOverlap(ref AABB a, ref AABB b)
        {
            if (b.LowerBound.X > a.UpperBound.X || b.LowerBound.Y > a.UpperBound.Y)
            {
                return false;
            }
            if (a.LowerBound.X > b.UpperBound.X || a.LowerBound.Y > b.UpperBound.Y)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Where two fixtures touch, in the frame of the first fixture's body: LocalNormal points from
    /// the first fixture toward the second, LocalPoint is the deepest point of contact.
    /// </summary>
    public struct Manifold
    {
        public Vector2 LocalNormal;
        public Vector2 LocalPoint;
        public int PointCount;
    }
}

namespace FarseerPhysics.Collision.Shapes
{
    public abstract class Shape
    {
        protected float m_density;

        public float Density
        {
            get { return m_density; }
        }

        internal abstract Shape Clone();
        internal abstract float GetArea();
        internal abstract Vertices GetWorldVertices(ref Transform xf);
    }

    /// <summary>
    /// A convex polygon in its body's frame.
    /// </summary>
    public class PolygonShape : Shape
    {
        private Vertices m_vertices;

        public PolygonShape(Vertices vertices, float density)
        {
            m_density = density;
            m_vertices = new Vertices(vertices);
            // Shapes are kept counter-clockwise so edge normals point outward.
            if (m_vertices.Count >= 3 && m_vertices.GetSignedArea() < 0)
            {
                m_vertices.Reverse();
            }
        }

        public Vertices Vertices
        {
            get { return m_vertices; }
        }

        internal override Shape Clone()
        {
            return new PolygonShape(m_vertices, m_density);
        }

        internal override float GetArea()
        {
            return Math.Abs(m_vertices.GetSignedArea());
        }

        internal override Vertices GetWorldVertices(ref Transform xf)
        {
            Vertices world = new Vertices(m_vertices.Count);
            for (int i = 0; i < m_vertices.Count; ++i)
            {
                world.Add(MathUtils.Multiply(ref xf, m_vertices[i]));
            }
            return world;
        }
    }
}
