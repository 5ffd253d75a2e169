/*
 * Holds rendering state shared by every instance in static fields, created lazily by the first
 * constructor. That state covers three depth-stencil states (write 1 everywhere, pass where the
 * stencil is not 3, zero everything), a blend state that writes no color, and the
 * "shadersios/colorize" effect with its override-color and WVP parameters. RenderOutline draws a
 * target sprite through that effect, slightly enlarged and filled with the instance's Color, to
 * produce an outline. The stencil methods refresh the effect's WVP matrix at most once per
 * elapsed-time value, and the debug methods draw tinted boxes and offset copies instead. At least
 * one instance must be constructed before those methods touch the static effect parameters.
 */
using System;
using System.Collections.Generic;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    public class OutlineStencilUtil
    {
        /// <summary>
        /// Starts below any elapsed time of zero or more so the first call always uploads the
        /// matrix.
        /// </summary>
        static float s_lastTimeUpdate = -1.0f;

        /// <summary>
        /// Override color that RenderOutline sends to the effect for every outline this instance
        /// draws.
        /// </summary>
        public Color Color { get; set; }
        /// <summary>
        /// Always passes and replaces the stencil with 1 on both winding orders, with depth off.
        /// </summary>
        static DepthStencilState s_createStencil;
        /// <summary>
        /// Passes only where the stencil differs from 3 and leaves the stencil unchanged.
        /// </summary>
        static DepthStencilState s_useStencil;
        /// <summary>
        /// Always passes and zeroes the stencil wherever drawn.
        /// </summary>
        static DepthStencilState s_clearStencil;
        /// <summary>
        /// Disables writes on all four color channel sets.
        /// </summary>
        static BlendState s_noColor;
        static Effect s_outlineEffect;
        static EffectParameter s_outlineColor, s_outlineWidth, s_outlineTime, s_outlineWVP;
        static bool s_debugStencil = false;
        static bool s_debugOutline = false;

        public OutlineStencilUtil( int renderTargetIndex )
        {
            // Each null check builds a static object only once; later instances reuse them.
            if (s_createStencil == null)
            {
                s_createStencil = new DepthStencilState();
                s_createStencil.StencilEnable = true;
                s_createStencil.StencilFunction = CompareFunction.Always;
                s_createStencil.StencilPass = StencilOperation.Replace;
                s_createStencil.CounterClockwiseStencilFunction = CompareFunction.Always;
                s_createStencil.CounterClockwiseStencilPass = StencilOperation.Replace;
                s_createStencil.ReferenceStencil = 1;
                s_createStencil.DepthBufferEnable = false;
            }

            if (s_useStencil == null)
            {
                s_useStencil = new DepthStencilState();
                s_useStencil.StencilEnable = true;
                s_useStencil.StencilFunction = CompareFunction.NotEqual;
                s_useStencil.StencilPass = StencilOperation.Keep;
                s_useStencil.CounterClockwiseStencilFunction = CompareFunction.NotEqual;
                s_useStencil.CounterClockwiseStencilPass = StencilOperation.Keep;
                s_useStencil.ReferenceStencil = 3;
                s_useStencil.DepthBufferEnable = false;
            }

            if (s_clearStencil == null)
            {
                s_clearStencil = new DepthStencilState();
                s_clearStencil.StencilEnable = true;
                s_clearStencil.StencilFunction = CompareFunction.Always;
                s_clearStencil.StencilPass = StencilOperation.Zero;
                s_clearStencil.CounterClockwiseStencilFunction = CompareFunction.Always;
                s_clearStencil.CounterClockwiseStencilPass = StencilOperation.Zero;
                s_clearStencil.ReferenceStencil = 255;
                s_clearStencil.DepthBufferEnable = false;
            }

            if (s_noColor == null)
            {
                s_noColor = new BlendState();
                s_noColor.ColorWriteChannels = ColorWriteChannels.None;
                s_noColor.ColorWriteChannels1 = ColorWriteChannels.None;
                s_noColor.ColorWriteChannels2 = ColorWriteChannels.None;
                s_noColor.ColorWriteChannels3 = ColorWriteChannels.None;
            }
            if (s_outlineEffect == null)
            {
                // The device object serves as the lock while the effect loads and its two
                // parameters are looked up.
                lock (World.Instance.GraphicsDevice)
                {
                    s_outlineEffect = World.Instance.LoadContent<Effect>("shadersios/colorize");
                    if (s_outlineColor == null)
                    {
                        s_outlineColor = s_outlineEffect.Parameters["vOverrideColor"];
                    }
                    if (s_outlineWVP == null)
                    {
                        s_outlineWVP = s_outlineEffect.Parameters["WVP"];
                    }
                }
            }
        }

        public void SetData( Unit curUnit, List<ITargetable> targets, UnitAction.Types actionType )
        {
        }

        public void RenderToStencil( float outlineSize, ITargetable target, Camera aCamera, GraphicsDevice aDevice,
            ref Rectangle screenRect, bool bAvoidFastHack )
        {
            // Strictly greater keeps repeated calls at the same elapsed time from uploading again;
            // the matrix comes from the world's main camera, not aCamera.
            float curTime = World.Instance.GetElapsedSeconds();
            if (curTime > s_lastTimeUpdate)
            {
                s_lastTimeUpdate = curTime;
                s_outlineWVP.SetValue( World.Instance.Camera.View * World.Instance.Camera.Projection );
            }
        }

        public void RenderToStencilPart( float outlineSize, ITargetable target,
            Camera aCamera, GraphicsDevice aDevice, ref Rectangle screenRect, int partIndex )
        {
            // Same once-per-time WVP refresh as RenderToStencil, sharing s_lastTimeUpdate, so a
            // call from either method satisfies both.
            float curTime = World.Instance.GetElapsedSeconds();
            if (curTime > s_lastTimeUpdate)
            {
                s_lastTimeUpdate = curTime;
                s_outlineWVP.SetValue( World.Instance.Camera.View * World.Instance.Camera.Projection );
            }
        }

        public void DebugRenderToStencil( float outlineSize, ITargetable target, Camera aCamera, GraphicsDevice aDevice, ref Rectangle screenRect )
        {
            // Non-sprite targets are ignored.
            SpriteActor targetSprite = target as SpriteActor;
            if (targetSprite == null)
            {
                return;
            }
            Texture2D cBox = Actor.GetDefaultTexture();
            World.Instance.RenderStateManager.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone );
            // Covers the whole viewport with a translucent dark red so the debug view stands out.
            World.Instance.RenderStateManager.Draw( cBox, aDevice.Viewport.Bounds, null,
                new Color( 128, 0, 0, 128 ),
                0.0f, Vector2.Zero, SpriteEffects.None, 0.0f );
            aDevice.DepthStencilState = DepthStencilState.None;

            Color origColor = targetSprite.SpriteObject.Color;

            targetSprite.SpriteObject.Color = Color.Cyan;

            targetSprite.SpriteObject.GetCurrentAnim().StartBatch( aCamera );
            // Draws cyan copies shifted right, left, up and down by outlineSize; with 0.1 that is
            // the position plus (±0.1, 0) and (0, ±0.1). The sprite's own color is restored
            // afterwards.
            targetSprite.SpriteObject.Render( aCamera, aDevice, targetSprite.Position + new Vector2( outlineSize, 0.0f ) );
            targetSprite.SpriteObject.Render( aCamera, aDevice, targetSprite.Position + new Vector2( -outlineSize, 0.0f ) );
            targetSprite.SpriteObject.Render( aCamera, aDevice, targetSprite.Position + new Vector2( 0.0f, outlineSize ) );
            targetSprite.SpriteObject.Render( aCamera, aDevice, targetSprite.Position + new Vector2( 0.0f, -outlineSize ) );

            targetSprite.SpriteObject.Color = origColor;
        }

        public void RenderOutline( ITargetable target, Camera aCamera, GraphicsDevice aDevice, ref Rectangle screenRect )
        {
            // When the static debug flag is on, the debug box replaces the real outline.
            if (s_debugOutline)
            {
                DebugRenderOutline( target, aCamera, aDevice, ref screenRect );
                return;
            }

            SpriteActor targetSprite = target as SpriteActor;
            if (targetSprite == null)
            {
                return;
            }

            // The effect is loaded by the constructor; without it no outline is drawn.
            if (s_outlineEffect != null)
            {
                s_outlineColor.SetValue( Color.ToVector4() );
                // The flag stays true only while this outline draw is in progress.
                World.Instance.IsRenderBatchActive = true;
                World.Instance.RenderStateManager.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend,
                    SpriteAnim.s_mipFilterSamplerState, DepthStencilState.None, RasterizerState.CullNone, s_outlineEffect );

                // Width in pixels uses the absolute value, so mirrored sprites with negative width
                // scale the same way.
                Vector2 pixelSize = aCamera.WorldSizeToScreenSize( Math.Abs( targetSprite.Size.X ), targetSprite.Size.Y );
                float scaleFactor = 1.05f;
                // Above one pixel the scale adds 1.5 pixels to the width, e.g. 100 px gives (100 +
                // 1.5) / 100 = 1.015; at one pixel or less a flat 1.05 is used.
                if (pixelSize.X > 1.0f)
                {
                    scaleFactor = (pixelSize.X + 1.5f) / (pixelSize.X);
                }

                // Only the width sets the factor, and it is applied to both axes, so the enlarged
                // copy keeps its proportions.
                targetSprite.SpriteObject.Render( aCamera, aDevice, targetSprite.Position, new Vector2(scaleFactor, scaleFactor) );

                World.Instance.IsRenderBatchActive = false;
            }
        }

        public void DebugRenderOutline( ITargetable target, Camera aCamera, GraphicsDevice aDevice, ref Rectangle screenRect )
        {
            Texture2D cBox = Actor.GetDefaultTexture();
            if (cBox != null)
            {
                // Fills screenRect with a green that has zero alpha; no box is drawn if the
                // default texture is missing.
                Color clearColor = new Color( 0, 128, 0, 0 );
                World.Instance.RenderStateManager.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone );
                World.Instance.RenderStateManager.Draw( cBox, screenRect, null,
                    clearColor,
                    0.0f, Vector2.Zero, SpriteEffects.None, 0.0f );
            }
            // The device's depth-stencil state is set back to none even when no box was drawn.
            aDevice.DepthStencilState = DepthStencilState.None;
        }
    }
}
