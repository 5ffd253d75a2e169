// Stands in for Farseer Physics' FarseerPhysics.Common (Vertices, PolygonTools, Transform, MathUtils,
// FixedArray2): the polygon helpers and small math types the game's physics code calls. Written from
// the callers; not Farseer's code.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    /// <summary>
    /// A polygon outline, one point per corner, counter-clockwise for a valid shape.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(int capacity) : base(capacity)
        {
        }

        public Vertices(IEnumerable<Vector2> points) : base(points)
        {
        }

        /// <summary>
        /// Multiplies every point by value, axis by axis.
        /// </summary>
        public void Scale(ref Vector2 value)
        {
            for (int i = 0; i < Count; ++i)
            {
                this[i] = this[i] * value;
            }
        }

        /// <summary>
        /// Twice the enclosed area, positive when the points run counter-clockwise.
        /// </summary>
        internal float GetSignedArea()
        {
            float area = 0;
            for (int i = 0; i < Count; ++i)
            {
                Vector2 a = this[i];
                Vector2 b = this[(i + 1) % Count];
                area += a.X * b.Y - a.Y * b.X;
            }
            return area * 0.5f;
        }

        internal bool IsConvex()
        {
            if (Count < 3)
            {
                return false;
            }
            float sign = 0;
            for (int i = 0; i < Count; ++i)
            {
                Vector2 a = this[i];
                Vector2 b = this[(i + 1) % Count];
                Vector2 c = this[(i + 2) % Count];
                float cross = (b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X);
                if (Math.Abs(cross) < 1e-7f)
                {
                    continue;
                }
                if (sign == 0)
                {
                    sign = Math.Sign(cross);
                }
                else if (Math.Sign(cross) != sign)
                {
                    return false;
                }
            }
            return sign != 0;
        }

        /// <summary>
        /// Reports a problem with the outline: true when it has fewer than three points, repeats a
        /// point, encloses no area or is not convex. False means the polygon is usable as a shape.
        /// </summary>
        public bool CheckPolygon()
        {
            if (Count < 3)
            {
                return true;
            }
            for (int i = 0; i < Count; ++i)
            {
                for (int j = i + 1; j < Count; ++j)
                {
                    if (Vector2.DistanceSquared(this[i], this[j]) < 1e-10f)
                    {
                        return true;
                    }
                }
            }
            if (Math.Abs(GetSignedArea()) < 1e-7f)
            {
                return true;
            }
            return !IsConvex();
        }
    }

    /// <summary>
    /// Builders for the outlines the game uses.
    /// </summary>
    public static class PolygonTools
    {
        /// <summary>
        /// A box of half-width hx and half-height hy around center, turned by angle radians.
        /// </summary>
        public static Vertices CreateRectangle(float hx, float hy, Vector2 center, float angle)
        {
            Vertices v = new Vertices(4);
            v.Add(new Vector2(-hx, -hy));
            v.Add(new Vector2(hx, -hy));
            v.Add(new Vector2(hx, hy));
            v.Add(new Vector2(-hx, hy));
            Transform xf = new Transform(center, angle);
            for (int i = 0; i < v.Count; ++i)
            {
                v[i] = MathUtils.Multiply(ref xf, v[i]);
            }
            return v;
        }

        /// <summary>
        /// An ellipse around the origin approximated by numEdges corners, counter-clockwise.
        /// </summary>
        public static Vertices CreateEllipse(float xRadius, float yRadius, int numEdges)
        {
            Vertices v = new Vertices(numEdges);
            float step = MathHelper.TwoPi / numEdges;
            for (int i = 0; i < numEdges; ++i)
            {
                float a = i * step;
                v.Add(new Vector2(xRadius * (float)Math.Cos(a), yRadius * (float)Math.Sin(a)));
            }
            return v;
        }
    }

    /// <summary>
    /// A body's placement: position plus rotation.
    /// </summary>
    public struct Transform
    {
        public Vector2 Position;
        public float Angle;

        public Transform(Vector2 position, float angle)
        {
            Position = position;
            Angle = angle;
        }
    }

    public static class MathUtils
    {
        /// <summary>
        /// Maps a point from the transform's local frame to world space.
        /// </summary>
        public static Vector2 Multiply(ref Transform xf, Vector2 v)
        {
            float c = (float)Math.Cos(xf.Angle);
            float s = (float)Math.Sin(xf.Angle);
            return new Vector2(c * v.X - s * v.Y + xf.Position.X, s * v.X + c * v.Y + xf.Position.Y);
        }

        /// <summary>
        /// Maps a world point into the transform's local frame.
        /// </summary>
        internal static Vector2 MultiplyT(ref Transform xf, Vector2 v)
        {
            float c = (float)Math.Cos(xf.Angle);
            float s = (float)Math.Sin(xf.Angle);
            float x = v.X - xf.Position.X;
            float y = v.Y - xf.Position.Y;
            return new Vector2(c * x + s * y, -s * x + c * y);
        }

        internal static Vector2 RotateT(ref Transform xf, Vector2 v)
        {
            float c = (float)Math.Cos(xf.Angle);
            float s = (float)Math.Sin(xf.Angle);
            return new Vector2(c * v.X + s * v.Y, -s * v.X + c * v.Y);
        }
    }

    /// <summary>
    /// Two values held inline, read by index 0 or 1.
    /// </summary>
    public struct FixedArray2<T>
    {
        private T m_value0;
        private T m_value1;

        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m_value0;
                    case 1: return m_value1;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m_value0 = value; break;
                    case 1: m_value1 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }
    }
}
