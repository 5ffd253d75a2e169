using System;
using Microsoft.Xna.Framework;

namespace AngelXNA.Util
{
    /// <summary>
    /// Small maths helpers and the engine's shared random numbers.
    /// </summary>
    public static class MathUtil
    {
        private static Random s_random = new Random();

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        /// <summary>
        /// Rounds to the nearest whole number; halves round away from zero (2.5 gives 3).
        /// </summary>
        public static int Round(float value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A random whole number from min up to but not including max; min when max is not above
        /// min.
        /// </summary>
        public static int RandomInt(int min, int max)
        {
            if (max <= min)
                return min;
            lock (s_random)
            {
                return s_random.Next(min, max);
            }
        }

        /// <summary>
        /// A random number from 0 up to max.
        /// </summary>
        public static float RandomFloat(float max)
        {
            lock (s_random)
            {
                return (float)s_random.NextDouble() * max;
            }
        }

        /// <summary>
        /// A random number from min up to max.
        /// </summary>
        public static float RandomFloatInRange(float min, float max)
        {
            return min + RandomFloat(max - min);
        }

        /// <summary>
        /// A random number within error of value, either side.
        /// </summary>
        public static float RandomFloatWithError(float value, float error)
        {
            return RandomFloatInRange(value - error, value + error);
        }

        /// <summary>
        /// Normalizes the vector in place; a zero vector is left as it is instead of becoming NaN.
        /// </summary>
        public static void NormalizeSafe(ref Vector2 v)
        {
            float length = v.Length();
            if (length > 0)
                v /= length;
        }

        /// <summary>
        /// Casts a ray from start along dir and finds where it first meets the edge of the circle
        /// (a point inside the circle meets it on the way out). False, with intersection left at
        /// Vector2.Zero, when the ray misses or dir is zero.
        /// </summary>
        public static bool IntersectLineSegCircle(Vector2 start, Vector2 dir, Vector2 center, float radius, out Vector2 intersection)
        {
            intersection = Vector2.Zero;

            Vector2 f = start - center;
            float a = Vector2.Dot(dir, dir);
            if (a == 0)
                return false;
            float b = 2 * Vector2.Dot(f, dir);
            float c = Vector2.Dot(f, f) - radius * radius;

            float discriminant = b * b - 4 * a * c;
            if (discriminant < 0)
                return false;

            float root = (float)Math.Sqrt(discriminant);
            float t1 = (-b - root) / (2 * a);
            float t2 = (-b + root) / (2 * a);
            float t;
            if (t1 >= 0)
                t = t1;
            else if (t2 >= 0)
                t = t2;
            else
                return false;

            intersection = start + dir * t;
            return true;
        }
    }
}
