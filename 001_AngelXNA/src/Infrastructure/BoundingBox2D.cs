using System;
using Microsoft.Xna.Framework;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// An axis-aligned box in the 2d world, given by its lowest (Min) and highest (Max) corner.
    /// Empty has Min above Max on both axes, so merging anything into it gives that other box.
    /// </summary>
    public struct BoundingBox2D
    {
        public enum ContainmentType
        {
            Disjoint,
            Contains,
            Intersects
        }

        public Vector2 Min;
        public Vector2 Max;

        public static readonly BoundingBox2D Empty = new BoundingBox2D(new Vector2(float.MaxValue), new Vector2(float.MinValue));

        public BoundingBox2D(Vector2 min, Vector2 max)
        {
            Min = min;
            Max = max;
        }

        public float Width
        {
            get { return Max.X - Min.X; }
        }

        public float Height
        {
            get { return Max.Y - Min.Y; }
        }

        public Vector2 Centroid()
        {
            return (Min + Max) * 0.5f;
        }

        /// <summary>
        /// The smallest box holding both boxes.
        /// </summary>
        public static BoundingBox2D CreateMerged(BoundingBox2D original, BoundingBox2D additional)
        {
            return new BoundingBox2D(Vector2.Min(original.Min, additional.Min), Vector2.Max(original.Max, additional.Max));
        }

        /// <summary>
        /// The smallest axis-aligned box holding the four corners of the oriented box.
        /// </summary>
        public static BoundingBox2D CreateFromOBB(OrientedBoundingBox2D obb)
        {
            Vector2 c0 = obb.Corner0;
            Vector2 c1 = obb.Corner1;
            Vector2 c2 = obb.Corner2;
            Vector2 c3 = obb.Corner3;
            Vector2 min = Vector2.Min(Vector2.Min(c0, c1), Vector2.Min(c2, c3));
            Vector2 max = Vector2.Max(Vector2.Max(c0, c1), Vector2.Max(c2, c3));
            return new BoundingBox2D(min, max);
        }

        /// <summary>
        /// Contains when the other box lies wholly inside this one (edges may touch), Disjoint
        /// when they share no point, else Intersects.
        /// </summary>
        public ContainmentType Contains(BoundingBox2D box)
        {
            if (box.Max.X < Min.X || box.Min.X > Max.X || box.Max.Y < Min.Y || box.Min.Y > Max.Y)
                return ContainmentType.Disjoint;

            if (box.Min.X >= Min.X && box.Max.X <= Max.X && box.Min.Y >= Min.Y && box.Max.Y <= Max.Y)
                return ContainmentType.Contains;

            return ContainmentType.Intersects;
        }

        /// <summary>
        /// True when the point lies inside the box or on its edge.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            return point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y;
        }

        /// <summary>
        /// True when the point lies inside the box widened by margin on every side (a touch's radius).
        /// </summary>
        public bool Contains(Vector2 point, float margin)
        {
            return point.X >= Min.X - margin && point.X <= Max.X + margin && point.Y >= Min.Y - margin && point.Y <= Max.Y + margin;
        }

        /// <summary>
        /// The area the two boxes share; 0 when they only touch or do not meet.
        /// </summary>
        public float CalculateOverlap(ref BoundingBox2D box)
        {
            float overlapX = Math.Min(Max.X, box.Max.X) - Math.Max(Min.X, box.Min.X);
            float overlapY = Math.Min(Max.Y, box.Max.Y) - Math.Max(Min.Y, box.Min.Y);
            if (overlapX <= 0 || overlapY <= 0)
                return 0;

            return overlapX * overlapY;
        }
    }
}
