using System;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;

namespace AngelXNA
{
    /// <summary>
    /// The game component that runs the engine: it sets the World up on the game's graphics
    /// device, then updates and draws it every frame and passes device resets on.
    /// </summary>
    public class AngelComponent : DrawableGameComponent
    {
        private GraphicsDeviceManager m_graphics;

        public AngelComponent(GraphicsDeviceManager graphics, AngelGame game)
            : base(game)
        {
            m_graphics = graphics;
            World.Instance.Initialize(game, game.GraphicsDevice);
            m_graphics.DeviceReset += OnDeviceReset;
            game.Window.ClientSizeChanged += OnDeviceReset;
        }

        /// <summary>
        /// A device reset and a window resize both change the back buffer the camera maps to.
        /// </summary>
        private void OnDeviceReset(object sender, EventArgs e)
        {
            World.Instance.OnGraphicsDeviceReset();
        }

        public override void Update(GameTime gameTime)
        {
            World.Instance.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            World.Instance.Render();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_graphics.DeviceReset -= OnDeviceReset;
                Game.Window.ClientSizeChanged -= OnDeviceReset;
            }
            base.Dispose(disposing);
        }
    }
}
