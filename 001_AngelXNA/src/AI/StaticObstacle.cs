using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;

namespace AngelXNA.Actors
{
    /// <summary>
    /// A sprite actor that stands fixed in a level, such as a building. FlipImage records whether
    /// its art is mirrored; subclasses apply the mirroring to their size and offsets.
    /// </summary>
    public class StaticObstacle : SpriteActor
    {
        public StaticObstacle()
        {
        }

        public StaticObstacle(AnimStateMachine animSM) : base(animSM)
        {
        }

        public virtual bool FlipImage { get; set; }

        /// <summary>
        /// True when the actor's position lies within this obstacle's bounding box.
        /// </summary>
        public virtual bool IsInside(Actor a)
        {
            BoundingBox2D box = BoundingBox;
            Vector2 pos = a.Position;
            return pos.X >= box.Min.X && pos.X <= box.Max.X && pos.Y >= box.Min.Y && pos.Y <= box.Max.Y;
        }
    }
}
