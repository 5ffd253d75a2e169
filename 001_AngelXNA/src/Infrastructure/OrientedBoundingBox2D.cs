using System;
using Microsoft.Xna.Framework;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// A box in the 2d world turned by an angle (radians) about its centre. Width and height are
    /// the full side lengths; a negative one mirrors the box, which swaps which corner lies where.
    /// In the box's own axes the corners are: Corner0 (-w/2, -h/2), Corner1 (+w/2, -h/2),
    /// Corner2 (+w/2, +h/2), Corner3 (-w/2, +h/2).
    /// </summary>
    public struct OrientedBoundingBox2D
    {
        private Vector2 m_center;
        private Vector2 m_halfExtents;
        private float m_angle;

        public OrientedBoundingBox2D(Vector2 center, float width, float height, float angle)
        {
            m_center = center;
            m_halfExtents = new Vector2(width * 0.5f, height * 0.5f);
            m_angle = angle;
        }

        public Vector2 Corner0
        {
            get { return ToWorld(-m_halfExtents.X, -m_halfExtents.Y); }
        }

        public Vector2 Corner1
        {
            get { return ToWorld(m_halfExtents.X, -m_halfExtents.Y); }
        }

        public Vector2 Corner2
        {
            get { return ToWorld(m_halfExtents.X, m_halfExtents.Y); }
        }

        public Vector2 Corner3
        {
            get { return ToWorld(-m_halfExtents.X, m_halfExtents.Y); }
        }

        /// <summary>
        /// True when the point lies inside the box or on its edge.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            float cos = (float)Math.Cos(m_angle);
            float sin = (float)Math.Sin(m_angle);
            Vector2 d = point - m_center;
            // Rotate by minus the angle into the box's own axes.
            float localX = d.X * cos + d.Y * sin;
            float localY = -d.X * sin + d.Y * cos;
            return Math.Abs(localX) <= Math.Abs(m_halfExtents.X) && Math.Abs(localY) <= Math.Abs(m_halfExtents.Y);
        }

        private Vector2 ToWorld(float localX, float localY)
        {
            float cos = (float)Math.Cos(m_angle);
            float sin = (float)Math.Sin(m_angle);
            return new Vector2(m_center.X + localX * cos - localY * sin, m_center.Y + localX * sin + localY * cos);
        }
    }
}
