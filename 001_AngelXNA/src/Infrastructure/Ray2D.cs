using System;
using Microsoft.Xna.Framework;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// A ray in the 2d world, given by an origin and a direction.
    /// </summary>
    public struct Ray2D
    {
        /// <summary>
        /// Origin of the ray
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// Unit direction vector of the ray
        /// </summary>
        public Vector2 Direction;

        public Ray2D(Vector2 aPosition, Vector2 aDirection)
        {
            Position = aPosition;
            Direction = aDirection;
        }

        public static Ray2D CreateRayFromTo(ref Vector2 vFrom, ref Vector2 vTo)
        {
            // Direction is normalized, so equal points give a zero-length vector, and normalizing
            // that yields NaN components.
            return new Ray2D(vFrom, Vector2.Normalize(vTo - vFrom));
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Ray2D))
            {
                return false;
            }
            return this == (Ray2D)obj;
        }

        /// <summary>
        /// XOR of both hashes, which agrees with == since equal rays hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Position.GetHashCode() ^ Direction.GetHashCode();
        }
   

        /// <summary>
        /// Exact float comparison with no tolerance.
        /// </summary>
        public static bool operator ==(Ray2D LHS, Ray2D RHS)
        {
	        return (LHS.Direction == RHS.Direction) && (LHS.Position == RHS.Position);
        }

	    public static bool operator !=(Ray2D LHS, Ray2D RHS)
	    {
		    return (LHS.Direction != RHS.Direction) || (LHS.Position != RHS.Position);
	    }
    }
}
