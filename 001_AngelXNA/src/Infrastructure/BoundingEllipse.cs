using System;
using Microsoft.Xna.Framework;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// An axis-aligned ellipse in the 2d world, given by its centre and its two radii (half
    /// axes) along X and Y.
    /// </summary>
    public struct BoundingEllipse
    {
        private Vector2 m_center;
        private float m_radiusX;
        private float m_radiusY;

        public BoundingEllipse(Vector2 center, float radiusX, float radiusY)
        {
            m_center = center;
            m_radiusX = radiusX;
            m_radiusY = radiusY;
        }

        /// <summary>
        /// True when the segment from start to end touches the ellipse (crosses its edge or lies
        /// inside it). intersect1 and intersect2 are where the segment's line crosses the edge,
        /// the one nearer start first; they may lie beyond the segment's ends. On false both are
        /// Vector2.Zero.
        /// </summary>
        public bool LineIntersect(Vector2 start, Vector2 end, out Vector2 intersect1, out Vector2 intersect2)
        {
            intersect1 = Vector2.Zero;
            intersect2 = Vector2.Zero;
            if (m_radiusX == 0 || m_radiusY == 0)
                return false;

            // Scale space so the ellipse becomes the unit circle, then solve |p + t*d|^2 = 1.
            Vector2 p = new Vector2((start.X - m_center.X) / m_radiusX, (start.Y - m_center.Y) / m_radiusY);
            Vector2 d = new Vector2((end.X - start.X) / m_radiusX, (end.Y - start.Y) / m_radiusY);

            float a = Vector2.Dot(d, d);
            float b = 2 * Vector2.Dot(p, d);
            float c = Vector2.Dot(p, p) - 1;

            if (a == 0)
            {
                // The segment is a single point.
                if (c > 0)
                    return false;
                intersect1 = start;
                intersect2 = start;
                return true;
            }

            float discriminant = b * b - 4 * a * c;
            if (discriminant < 0)
                return false;

            float root = (float)Math.Sqrt(discriminant);
            float t1 = (-b - root) / (2 * a);
            float t2 = (-b + root) / (2 * a);
            if (t2 < 0 || t1 > 1)
                return false;

            intersect1 = start + (end - start) * t1;
            intersect2 = start + (end - start) * t2;
            return true;
        }
    }
}
