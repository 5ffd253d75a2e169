// Part of the stand-in for Farseer Physics (FarseerPhysics.*): the convex polygon tests (overlap,
// point inside, ray entry) the stand-in world uses for contacts and queries. Written for this
// stand-in; not Farseer's code.
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

namespace FarseerPhysics.Collision
{
    internal static class Geometry
    {
        /// <summary>
        /// Separating-axis test of two convex counter-clockwise polygons. On overlap, normal points
        /// from a toward b and depth is the smallest push that separates them.
        /// </summary>
        internal static bool PolygonOverlap(Vertices a, Vertices b, out Vector2 normal, out float depth)
        {
            normal = Vector2.Zero;
            depth = float.MaxValue;
            if (a.Count < 3 || b.Count < 3)
            {
                return false;
            }
            if (!TestAxes(a, a, b, ref normal, ref depth) || !TestAxes(b, a, b, ref normal, ref depth))
            {
                return false;
            }
            if (Vector2.Dot(Centroid(b) - Centroid(a), normal) < 0)
            {
                normal = -normal;
            }
            return true;
        }

        private static bool TestAxes(Vertices edges, Vertices a, Vertices b, ref Vector2 normal, ref float depth)
        {
            for (int i = 0; i < edges.Count; ++i)
            {
                Vector2 e = edges[(i + 1) % edges.Count] - edges[i];
                Vector2 axis = new Vector2(e.Y, -e.X);
                float len = axis.Length();
                if (len < 1e-9f)
                {
                    continue;
                }
                axis /= len;
                float minA, maxA, minB, maxB;
                Project(a, axis, out minA, out maxA);
                Project(b, axis, out minB, out maxB);
                float overlap = Math.Min(maxA, maxB) - Math.Max(minA, minB);
                if (overlap <= 0)
                {
                    return false;
                }
                if (overlap < depth)
                {
                    depth = overlap;
                    normal = axis;
                }
            }
            return true;
        }

        private static void Project(Vertices v, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < v.Count; ++i)
            {
                float p = Vector2.Dot(v[i], axis);
                min = Math.Min(min, p);
                max = Math.Max(max, p);
            }
        }

        /// <summary>
        /// The corner of v that reaches furthest along dir.
        /// </summary>
        internal static Vector2 Support(Vertices v, Vector2 dir)
        {
            Vector2 best = v[0];
            float bestDot = Vector2.Dot(best, dir);
            for (int i = 1; i < v.Count; ++i)
            {
                float d = Vector2.Dot(v[i], dir);
                if (d > bestDot)
                {
                    bestDot = d;
                    best = v[i];
                }
            }
            return best;
        }

        internal static Vector2 Centroid(Vertices v)
        {
            Vector2 c = Vector2.Zero;
            for (int i = 0; i < v.Count; ++i)
            {
                c += v[i];
            }
            return v.Count > 0 ? c / v.Count : c;
        }

        /// <summary>
        /// True when p lies inside or on the edge of the convex counter-clockwise polygon v.
        /// </summary>
        internal static bool PointInPolygon(Vertices v, Vector2 p)
        {
            if (v.Count < 3)
            {
                return false;
            }
            for (int i = 0; i < v.Count; ++i)
            {
                Vector2 a = v[i];
                Vector2 b = v[(i + 1) % v.Count];
                float cross = (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
                if (cross < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Where the segment p1 to p2 enters the convex polygon v, as a fraction of the segment no
        /// greater than maxFraction. A segment starting inside the polygon does not hit it.
        /// </summary>
        internal static bool RayCast(Vertices v, Vector2 p1, Vector2 p2, float maxFraction, out float fraction, out Vector2 normal)
        {
            fraction = 0;
            normal = Vector2.Zero;
            if (v.Count < 3)
            {
                return false;
            }
            Vector2 d = p2 - p1;
            float tEnter = 0;
            float tExit = maxFraction;
            bool bEntered = false;
            for (int i = 0; i < v.Count; ++i)
            {
                Vector2 e = v[(i + 1) % v.Count] - v[i];
                Vector2 n = new Vector2(e.Y, -e.X);
                float numer = Vector2.Dot(n, v[i] - p1);
                float denom = Vector2.Dot(n, d);
                if (denom == 0)
                {
                    if (numer < 0)
                    {
                        return false;
                    }
                    continue;
                }
                float t = numer / denom;
                if (denom < 0)
                {
                    if (t >= tEnter)
                    {
                        tEnter = t;
                        normal = n;
                        bEntered = true;
                    }
                }
                else if (t < tExit)
                {
                    tExit = t;
                }
                if (tExit < tEnter)
                {
                    return false;
                }
            }
            if (!bEntered || tEnter <= 0 || tEnter > maxFraction)
            {
                return false;
            }
            fraction = tEnter;
            normal.Normalize();
            return true;
        }
    }
}
