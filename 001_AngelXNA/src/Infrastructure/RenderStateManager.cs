/*
 * Keeps the parameters of the open sprite batch so that a Begin with equal parameters returns at
 * once and the sprites keep going into the same batch. A draw pass runs as Begin (screen space,
 * world space or explicit states), any number of Draw and DrawString calls that go straight to the
 * shared SpriteBatch, then FlushState. The recorded fields and m_bActive are the only shared
 * state, and they change together in the long Begin overload. The Draw and DrawString overloads
 * never open a batch themselves, so a Begin must come first.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// Owns the one SpriteBatch everything draws through. Begin only restarts the batch when the
    /// requested state differs from the open one, so renderables that want the same state share a
    /// batch; FlushState ends whatever is open.
    /// </summary>
    public class RenderStateManager
    {
        /// <summary>
        /// Kept to create the world-space effect and to clear the stencil buffer.
        /// </summary>
        private GraphicsDevice m_device;
        private SpriteBatch m_spriteBatch;
        /// <summary>
        /// Created at the first world-space Begin and reused after that. Because the same instance
        /// is passed each time, back-to-back world-space Begins compare equal and share one batch.
        /// </summary>
        private BasicEffect m_worldEffect;
        /// <summary>
        /// True from SpriteBatch.Begin until FlushState calls End, so End runs once for each Begin.
        /// </summary>
        private bool m_bActive;

        /// <summary>
        /// The parameters the open batch was begun with; Begin compares against them only while
        /// m_bActive is true.
        /// </summary>
        private SpriteSortMode m_sortMode;
        private BlendState m_blendState;
        private SamplerState m_samplerState;
        private DepthStencilState m_depthStencilState;
        private RasterizerState m_rasterizerState;
        private Effect m_effect;
        /// <summary>
        /// Null means the batch was begun with no transform matrix; the nullable == compares both
        /// presence and matrix values.
        /// </summary>
        private Matrix? m_transform;

        public RenderStateManager(GraphicsDevice aDevice)
        {
            m_device = aDevice;
            m_spriteBatch = new SpriteBatch(aDevice);
        }

        public SpriteBatch SpriteBatch
        {
            get { return m_spriteBatch; }
        }

        public bool IsActive
        {
            get { return m_bActive; }
        }

        /// <summary>
        /// Screen space: positions are window pixels.
        /// </summary>
        public void Begin()
        {
            // The parameterless form is the same as asking for screen space.
            Begin(ObjectSpace.SCREEN_SPACE);
        }

        /// <summary>
        /// Screen space draws in window pixels. World space draws in world units through the
        /// current camera's view and projection.
        /// </summary>
        public void Begin(ObjectSpace space)
        {
            if (space == ObjectSpace.WORLD_SPACE)
            {
                // The effect needs texturing and vertex colour switched on so sprite textures and
                // tints show through it.
                if (m_worldEffect == null)
                {
                    m_worldEffect = new BasicEffect(m_device);
                    m_worldEffect.TextureEnabled = true;
                    m_worldEffect.VertexColorEnabled = true;
                }
                // With no camera, View and Projection keep what they were last set to, or the
                // BasicEffect defaults the first time.
                Camera cam = World.Instance.Camera;
                m_worldEffect.World = Matrix.Identity;
                if (cam != null)
                {
                    m_worldEffect.View = cam.View;
                    m_worldEffect.Projection = cam.Projection;
                }
                // The effect is passed as the batch's custom effect, so sprites are drawn with the
                // camera's view and projection instead of pixel coordinates.
                Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, m_worldEffect);
            }
            else
            {
                // No effect and no transform, so SpriteBatch uses its default projection, which
                // maps positions to window pixels.
                Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
            }
        }

        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState)
        {
            Begin(sortMode, blendState, samplerState, depthStencilState, rasterizerState, null, null);
        }

        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect)
        {
            Begin(sortMode, blendState, samplerState, depthStencilState, rasterizerState, effect, null);
        }

        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect, Matrix? transform)
        {
            // Immediate mode applies state at each Draw, so it is always restarted.
            if (m_bActive && sortMode != SpriteSortMode.Immediate && m_sortMode == sortMode && m_blendState == blendState
                && m_samplerState == samplerState && m_depthStencilState == depthStencilState
                && m_rasterizerState == rasterizerState && m_effect == effect && m_transform == transform)
                return;

            // SpriteBatch refuses a second Begin while one is open, so any open batch is ended
            // (drawing its sprites) before the new state is recorded.
            FlushState();

            m_sortMode = sortMode;
            m_blendState = blendState;
            m_samplerState = samplerState;
            m_depthStencilState = depthStencilState;
            m_rasterizerState = rasterizerState;
            m_effect = effect;
            m_transform = transform;

            // m_bActive is set only after SpriteBatch.Begin returns, so a Begin that throws leaves
            // the manager marked as having no open batch.
            m_spriteBatch.Begin(sortMode, blendState, samplerState, depthStencilState, rasterizerState, effect, transform);
            m_bActive = true;
        }

        /// <summary>
        /// Ends the open batch, drawing what it holds.
        /// </summary>
        public void FlushState()
        {
            // With no open batch this returns at once, so callers may flush any number of times.
            if (!m_bActive)
                return;
            // The flag is cleared before End, so if End throws, a later FlushState does not call
            // End again.
            m_bActive = false;
            m_spriteBatch.End();
        }

        public void ClearStencil(int stencil)
        {
            // Sprites still queued in a deferred batch are drawn only at End, so the batch is
            // flushed first; otherwise they would be drawn after the clear and test against the
            // cleared stencil.
            FlushState();
            // Only the stencil is cleared; the colour and depth arguments are ignored for this
            // option.
            m_device.Clear(ClearOptions.Stencil, Color.Transparent, 0.0f, stencil);
        }

        /// <summary>
        /// Each Draw overload forwards to the shared SpriteBatch with its arguments unchanged and
        /// checks nothing, so a batch must already be open.
        /// </summary>
        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            m_spriteBatch.Draw(texture, position, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            m_spriteBatch.Draw(texture, destinationRectangle, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            m_spriteBatch.Draw(texture, position, sourceRectangle, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            m_spriteBatch.Draw(texture, destinationRectangle, sourceRectangle, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0.0f)
        {
            m_spriteBatch.Draw(texture, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0.0f)
        {
            m_spriteBatch.Draw(texture, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            m_spriteBatch.Draw(texture, destinationRectangle, sourceRectangle, color, rotation, origin, effects, layerDepth);
        }

        /// <summary>
        /// Text goes through the same open batch as the sprites, so it takes on whatever state the
        /// last Begin set.
        /// </summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            m_spriteBatch.DrawString(spriteFont, text, position, color);
        }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color)
        {
            m_spriteBatch.DrawString(spriteFont, text, position, color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            m_spriteBatch.DrawString(spriteFont, text, position, color, rotation, origin, scale, effects, layerDepth);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            m_spriteBatch.DrawString(spriteFont, text, position, color, rotation, origin, scale, effects, layerDepth);
        }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            m_spriteBatch.DrawString(spriteFont, text, position, color, rotation, origin, scale, effects, layerDepth);
        }
    }
}
