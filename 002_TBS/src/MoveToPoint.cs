/*
 * Marker actor for placing target points. It is visible, enabled and rendered only when the world
 * is in editor mode, where it shows a crosshair sprite and its name, and it exposes a facing
 * direction setting.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;

namespace TBS
{
    [APTSizable(false)]
    [APTExport()]
    [APTCategory("Script")]
    public class MoveToPoint : Actor
    {
        public MoveToPoint()
        {
            // Sized like a unit's collision ellipse, so the marker matches a unit's footprint.
            Size = Unit.COLLISION_ELLIPSE_SIZE;
            Color = new Color(255, 0, 0, 192);

            if ( World.Instance.IsEditor )
            {
                SetSprite( "Editor\\crosshair");
            }
        }

        public override bool Visible
        {
            get { return World.Instance.IsEditor && base.Visible; }
        }

        public override bool Enabled
        {
            get { return World.Instance.IsEditor && base.Enabled; }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (World.Instance.IsEditor)
            {
                base.Render(aCamera, aDevice);

                World.Instance.RenderStateManager.Begin();
                // The name is drawn twice at half scale, first in black offset by one pixel and
                // then in white on top, which gives a drop shadow.
                World.Instance.RenderStateManager.DrawString(FontCache.Instance["ConsoleSmall"], Name,
                     aCamera.WorldToScreen(this.Position) + Vector2.One, Color.Black, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
                World.Instance.RenderStateManager.DrawString(FontCache.Instance["ConsoleSmall"], Name,
                     aCamera.WorldToScreen(this.Position), Color.White, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);

            }
        }

        public enum FacingDir
        {
            NONE,
            RIGHT,
            LEFT
        }

        /// <summary>
        /// Shown under the MoveToPoint category in property grids; it defaults to NONE.
        /// </summary>
        [CategoryAttribute("MoveToPoint")]
        public FacingDir FacingDirection { get; set; }
    }
}
