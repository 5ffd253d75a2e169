using System;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;

namespace AngelXNA.Actors
{
    /// <summary>
    /// The camera of an animated scene: a part with no image that a camera track moves and
    /// scales. Its world box (position and scale) is the view the game camera is set to.
    /// </summary>
    public class SpriteCamera : SpritePart
    {
        /// <summary>
        /// Moves the world camera to frame this part's box: centred on it, at the distance where
        /// the box height fills the view. Positions are taken relative to the sprite's actor.
        /// </summary>
        public void UpdateGameCamera()
        {
            Camera camera = World.Instance.Camera;
            if (camera == null)
                return;

            Vector2 center = Position;
            if (Sprite != null && Sprite.Actor != null)
                center += Sprite.Actor.Position;

            float halfHeight = Math.Abs(Scale.Y) * 0.5f;
            float tanHalfAperture = (float)Math.Tan(camera.Aperture * 0.5f);
            if (tanHalfAperture <= 0.0f)
                return;

            camera.Position = new Vector3(center.X, center.Y, halfHeight / tanHalfAperture);
        }
    }
}
