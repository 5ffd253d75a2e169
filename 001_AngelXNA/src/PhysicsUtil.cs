/*
 * Converts authored point lists into Farseer outlines and then into collision fixtures.
 * CleanupShapes and RotateAndScaleShapes only edit or copy outlines in place, so index i of a
 * shape list keeps matching index i of its flag list. ConvexPartition is the one step that changes
 * the shape count, and it rebuilds the flag list in step with it. GenerateBody reads
 * Physics.World, so Physics.Init must have run before it is called. GenerateVertices is a separate
 * route that derives a single box outline from a texture's alpha channel.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

namespace AngelXNA
{
    /// <summary>
    /// Turns authored collision outlines into physics bodies: cleaning, turning, scaling and
    /// splitting them into convex pieces. Flag lists run parallel to shape lists, one collision
    /// category mask per shape.
    /// </summary>
    public static class PhysicsUtil
    {
        /// <summary>
        /// Both tests square this value, so points closer than 1e-5 count as repeated and corners
        /// with an absolute cross product below 1e-10 count as in line.
        /// </summary>
        private const float POINT_EPSILON = 1e-5f;
        /// <summary>
        /// A pixel with alpha 128 or more is treated as solid; a pixel with alpha 127 is not.
        /// </summary>
        private const byte OPAQUE_ALPHA = 128;

        /// <summary>
        /// Builds one Vertices per inner list in the same order, so each result index still lines
        /// up with CollisionFlags.
        /// </summary>
        public static List<Vertices> GenericToFarseer(List<List<Vector2>> shapes)
        {
            List<Vertices> result = new List<Vertices>(shapes.Count);
            for (int i = 0; i < shapes.Count; ++i)
            {
                result.Add(new Vertices(shapes[i]));
            }
            return result;
        }

        /// <summary>
        /// Removes repeated and in-line points and turns every outline counter-clockwise. Shapes
        /// stay in place, even when too few points remain, so parallel flag lists stay in step.
        /// </summary>
        public static void CleanupShapes(ref List<Vertices> shapes)
        {
            if (shapes == null)
            {
                return;
            }
            for (int s = 0; s < shapes.Count; ++s)
            {
                Vertices v = shapes[s];
                // Each removal shifts the indexes and changes the neighbours of nearby points, so
                // the scan starts over after every removal and stops once fewer than three points
                // remain.
                bool bChanged = true;
                while (bChanged && v.Count >= 3)
                {
                    bChanged = false;
                    for (int i = 0; i < v.Count; ++i)
                    {
                        // The indexes wrap around, so for i = 0 the previous point is the last
                        // point.
                        Vector2 prev = v[(i + v.Count - 1) % v.Count];
                        Vector2 cur = v[i];
                        Vector2 next = v[(i + 1) % v.Count];
                        // The cross product of prev→cur and cur→next is zero for a straight run;
                        // for (0,0),(1,0),(2,0) it gives 1·0 − 0·1 = 0, so the middle point is
                        // removed.
                        float cross = (cur.X - prev.X) * (next.Y - cur.Y) - (cur.Y - prev.Y) * (next.X - cur.X);
                        if (Vector2.DistanceSquared(prev, cur) < POINT_EPSILON * POINT_EPSILON || Math.Abs(cross) < POINT_EPSILON * POINT_EPSILON)
                        {
                            v.RemoveAt(i);
                            bChanged = true;
                            break;
                        }
                    }
                }
                // A negative shoelace area means the outline runs clockwise in y-up space; for
                // (0,0),(1,0),(1,1) the area is +0.5, so that outline is kept as it is.
                if (v.Count >= 3 && SignedArea(v) < 0)
                {
                    v.Reverse();
                }
            }
        }

        /// <summary>
        /// Splits every concave outline into triangles; convex outlines stay whole and outlines of
        /// fewer than three points are dropped. Each piece keeps its outline's flag.
        /// </summary>
        public static void ConvexPartition(ref List<Vertices> shapes, ref List<int> flags)
        {
            if (shapes == null)
            {
                return;
            }
            List<Vertices> newShapes = new List<Vertices>(shapes.Count);
            // If no flag list is given, the result flag list is null as well.
            List<int> newFlags = flags != null ? new List<int>(shapes.Count) : null;
            for (int s = 0; s < shapes.Count; ++s)
            {
                Vertices v = shapes[s];
                // Dropped outlines add no flag, but every piece that is kept still reads its flag
                // through its original index s.
                if (v == null || v.Count < 3)
                {
                    continue;
                }
                // Works on a copy, so the caller's outline keeps its own winding.
                Vertices ccw = new Vertices(v);
                if (SignedArea(ccw) < 0)
                {
                    ccw.Reverse();
                }
                List<Vertices> pieces = IsConvex(ccw) ? new List<Vertices> { ccw } : Triangulate(ccw);
                for (int p = 0; p < pieces.Count; ++p)
                {
                    newShapes.Add(pieces[p]);
                    if (newFlags != null)
                    {
                        // A shape with no flag gets 0, which GenerateBody leaves at the fixture's
                        // default categories.
                        newFlags.Add(s < flags.Count ? flags[s] : 0);
                    }
                }
            }
            shapes = newShapes;
            flags = newFlags;
        }

        public static List<Vertices> RotateShapes(List<Vertices> shapes, float radians)
        {
            return RotateAndScaleShapes(shapes, radians, Vector2.One);
        }

        /// <summary>
        /// Copies of the shapes scaled axis by axis about the origin, then turned by radians.
        /// </summary>
        public static List<Vertices> RotateAndScaleShapes(List<Vertices> shapes, float radians, Vector2 scale)
        {
            // Each point is scaled before it is rotated; (1,0) with scale (2,1) and radians π/2
            // becomes (2,0) and then (0,2).
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            List<Vertices> result = new List<Vertices>(shapes.Count);
            for (int i = 0; i < shapes.Count; ++i)
            {
                Vertices v = new Vertices(shapes[i].Count);
                for (int j = 0; j < shapes[i].Count; ++j)
                {
                    Vector2 p = shapes[i][j] * scale;
                    v.Add(new Vector2(c * p.X - s * p.Y, s * p.X + c * p.Y));
                }
                // A negative scale on one axis mirrors the outline and reverses its winding; with
                // scale (−1,1) this reversal turns it back to counter-clockwise.
                if (v.Count >= 3 && SignedArea(v) < 0)
                {
                    v.Reverse();
                }
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// A static body at the origin with one fixture per convex shape; a non-zero flag becomes
        /// that fixture's collision categories.
        /// </summary>
        public static Body GenerateBody(ref List<Vertices> shapes, List<int> flags)
        {
            Body body = BodyFactory.CreateBody(Physics.World);
            for (int i = 0; i < shapes.Count; ++i)
            {
                // Degenerate shapes are skipped rather than removed, so shape i still pairs with
                // flags[i].
                if (shapes[i].Count < 3)
                {
                    continue;
                }
                // Every fixture gets density 1.
                Fixture f = body.CreateFixture(new PolygonShape(shapes[i], 1.0f));
                if (flags != null && i < flags.Count && flags[i] != 0)
                {
                    // The int mask is cast straight to Farseer's Category bits, matching
                    // Physics.CollisionLayer values.
                    f.CollisionFilter.CollisionCategories = (Category)flags[i];
                }
            }
            return body;
        }

        /// <summary>
        /// Outlines the texture's opaque pixels as the box around them, mapped onto size with the
        /// texture's bottom-left corner at the origin and y up. A texture without opaque pixels
        /// adds nothing.
        /// </summary>
        public static void GenerateVertices(Texture2D texture, Vector2 size, ref List<Vertices> vertices)
        {
            if (texture == null)
            {
                return;
            }
            int w = texture.Width;
            int h = texture.Height;
            // GetData fills the array row by row, with row 0 at the top of the texture.
            Color[] data = new Color[w * h];
            texture.GetData(data);

            // The minimums start past the last pixel and the maximums at −1, so the first opaque
            // pixel sets all four, and maxX < 0 afterwards means no pixel was opaque.
            int minX = w, minY = h, maxX = -1, maxY = -1;
            for (int y = 0; y < h; ++y)
            {
                for (int x = 0; x < w; ++x)
                {
                    if (data[y * w + x].A >= OPAQUE_ALPHA)
                    {
                        minX = Math.Min(minX, x);
                        maxX = Math.Max(maxX, x);
                        minY = Math.Min(minY, y);
                        maxY = Math.Max(maxY, y);
                    }
                }
            }
            if (maxX < 0)
            {
                return;
            }

            // The +1 takes in the far edge of the last opaque pixel; with w = 32, size.X = 2, minX
            // = 4 and maxX = 27, this gives left 0.25 and right 1.75.
            float left = minX * size.X / w;
            float right = (maxX + 1) * size.X / w;
            // Texture rows run downward while world y runs upward; with h = 32, size.Y = 2, minY =
            // 0 and maxY = 31, this gives bottom 0 and top 2.
            float bottom = (h - (maxY + 1)) * size.Y / h;
            float top = (h - minY) * size.Y / h;
            // The corners are added counter-clockwise, matching the winding the other methods
            // produce.
            Vertices box = new Vertices(4);
            box.Add(new Vector2(left, bottom));
            box.Add(new Vector2(right, bottom));
            box.Add(new Vector2(right, top));
            box.Add(new Vector2(left, top));
            vertices.Add(box);
        }

        private static float SignedArea(Vertices v)
        {
            // Shoelace formula: the sum of each edge's cross term, halved.
            float area = 0;
            for (int i = 0; i < v.Count; ++i)
            {
                Vector2 a = v[i];
                Vector2 b = v[(i + 1) % v.Count];
                area += a.X * b.Y - a.Y * b.X;
            }
            return area * 0.5f;
        }

        private static float Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            // The z component of (b−a)×(c−a); it is positive when c lies to the left of the line
            // a→b.
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        private static bool IsConvex(Vertices v)
        {
            for (int i = 0; i < v.Count; ++i)
            {
                // Any right turn marks the outline as concave, while straight (zero) corners still
                // pass as convex.
                if (Cross(v[i], v[(i + 1) % v.Count], v[(i + 2) % v.Count]) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Ear clipping of a counter-clockwise simple polygon.
        /// </summary>
        private static List<Vertices> Triangulate(Vertices polygon)
        {
            List<Vertices> triangles = new List<Vertices>();
            List<Vector2> rest = new List<Vector2>(polygon);
            // The guard caps the outer loop at n² passes, with n the starting point count.
            int guard = rest.Count * rest.Count;
            while (rest.Count > 3 && guard-- > 0)
            {
                bool bClipped = false;
                for (int i = 0; i < rest.Count; ++i)
                {
                    Vector2 a = rest[(i + rest.Count - 1) % rest.Count];
                    Vector2 b = rest[i];
                    Vector2 c = rest[(i + 1) % rest.Count];
                    // A reflex or flat corner cannot be an ear.
                    if (Cross(a, b, c) <= 0)
                    {
                        continue;
                    }
                    bool bEar = true;
                    for (int j = 0; j < rest.Count && bEar; ++j)
                    {
                        Vector2 p = rest[j];
                        // Points are skipped by value, so a repeated point equal to a corner does
                        // not block that ear.
                        if (p == a || p == b || p == c)
                        {
                            continue;
                        }
                        // A point inside the triangle or on its edges blocks the ear.
                        if (Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0)
                        {
                            bEar = false;
                        }
                    }
                    if (bEar)
                    {
                        triangles.Add(new Vertices(new Vector2[] { a, b, c }));
                        // Clipping the ear removes only its middle point b; the neighbours a and c
                        // stay in the ring.
                        rest.RemoveAt(i);
                        bClipped = true;
                        break;
                    }
                }
                // When no corner qualifies as an ear, the loop stops and returns the triangles
                // found so far; the remaining points produce no piece.
                if (!bClipped)
                {
                    break;
                }
            }
            // The last three points become a triangle only if they turn left, so a flat remainder
            // is dropped.
            if (rest.Count == 3 && Cross(rest[0], rest[1], rest[2]) > 0)
            {
                triangles.Add(new Vertices(rest));
            }
            return triangles;
        }
    }
}
