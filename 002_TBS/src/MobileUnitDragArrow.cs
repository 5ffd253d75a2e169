using System;
using Microsoft.Xna.Framework;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    /// <summary>
    /// Arrow from the selected unit while the player drags it by touch: it points the way the
    /// unit walks and grows with the drag.
    /// </summary>
    public class MobileUnitDragArrow : SpriteActor
    {
        private static MobileUnitDragArrow s_instance;

        public static MobileUnitDragArrow Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileUnitDragArrow();
                return s_instance;
            }
        }

        /// <summary>
        /// Length in world units of a full-strength drag.
        /// </summary>
        public const float MAX_LENGTH = 4.0f;
        public const float ARROW_WIDTH = 1.0f;

        private MobileUnitDragArrow()
        {
            LoadASEFile("Anims\\Units\\Progression_arrow.ase", true);
            PlayAnim(0, true);
            Visible = false;
        }

        /// <summary>
        /// The drag (a screen direction whose length is the strength, up to about 1) in world
        /// units.
        /// </summary>
        public static Vector2 DragToWorld(Vector2 screenStart, Vector2 screenDir)
        {
            Vector2 from = World.Instance.Camera.ScreenToWorld(screenStart);
            Vector2 to = World.Instance.Camera.ScreenToWorld(screenStart + screenDir * 100.0f);
            Vector2 dir = to - from;
            float len = dir.Length();
            if (len <= 0.0f)
                return Vector2.Zero;
            return dir / len * Math.Min(screenDir.Length(), 1.0f) * MAX_LENGTH;
        }

        public override void Update(GameTime aTime)
        {
            Unit unit = ScreenPlayLevel.IsInDragUnitMove ? ScreenPlayLevel.GetPlayerSelectedUnit() : null;
            Vector2 drag = unit != null ? DragToWorld(ScreenPlayLevel.DragUnitMoveStart, ScreenPlayLevel.DragUnitMoveDir) : Vector2.Zero;
            if (drag.LengthSquared() <= 0.0f)
            {
                Visible = false;
                return;
            }

            Visible = true;
            Position = unit.Position + drag * 0.5f;
            Size = new Vector2(drag.Length(), ARROW_WIDTH);
            Rotation = MathHelper.ToDegrees((float)Math.Atan2(drag.Y, drag.X));

            base.Update(aTime);
        }
    }
}
