/*
 * Queues targets each frame and draws a gleam over them, split into hittable and missable sets.
 * Callers report each target through RenderGleamFor, which drops the whole queue while the
 * player's unit is acting, falling or picking a target, outside round play, during a dialog, or
 * when the map script forbids battle. RenderGleams then draws everything queued and empties both
 * lists, so the queue lasts one frame. When the single-shader requirement holds, each target's
 * sprite is redrawn with a pulsing tint. Otherwise the target shapes are stamped into the stencil
 * buffer (1 for hittable, 2 for missable), and a scrolling gleam texture is drawn over each set's
 * bounding box, visible only where the stencil matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;

namespace TBS
{
    /// <summary>
    /// Register ITargetables with the Util, have it render gleams for them
    /// </summary>
    class UnitGleamUtil
    {
        static UnitGleamUtil s_Instance = new UnitGleamUtil();
        public static UnitGleamUtil Instance
        {
            get { return s_Instance; }
        }

        public UnitGleamUtil()
        {
            // In the editor all render states stay null and the colors keep their defaults.
            if (World.Instance.IsEditor)  // No gleams for editor
            {
                return;
            }

            // Alpha 25 of 255 is about 0.1, a faint white.
            m_normalGleamColorMin = new Color(255, 255, 255, 25);
            // DarkOrange's byte channels with alpha 25, divided by 255 to bring all four into the
            // 0 to 1 range that a Vector4 color uses.
            m_missGleamColorMin = new Color(new Vector4(Color.DarkOrange.R, Color.DarkOrange.G, Color.DarkOrange.B, 25) / 255);
            m_normalGleamColorFull = Color.White;
            // Three quarters of DarkOrange's channels with alpha 80 of 255, roughly 0.31 opacity.
            m_missGleamColorFull = new Color(new Vector4(0.75f * Color.DarkOrange.R, 0.75f * Color.DarkOrange.G, 0.75f * Color.DarkOrange.B, 80) / 255);

            if (m_attackGleamTex == null)
            {
                m_attackGleamTex = World.Instance.LoadContent<Texture2D>("FX\\gleam_ENEMIES");
            }

            if (m_writeStencil == null)
            {
                // Always passes and replaces the stencil with the reference on both triangle
                // windings, so every drawn pixel of a hittable shape is marked 1 whatever its
                // facing; depth is off, so shapes mark the stencil whatever lies in front.
                m_writeStencil = new DepthStencilState();
                m_writeStencil.StencilEnable = true;
                m_writeStencil.StencilFunction = CompareFunction.Always;
                m_writeStencil.StencilPass = StencilOperation.Replace;
                m_writeStencil.CounterClockwiseStencilFunction = CompareFunction.Always;
                m_writeStencil.CounterClockwiseStencilPass = StencilOperation.Replace;
                m_writeStencil.ReferenceStencil = (int)1;

                m_writeStencil.DepthBufferEnable = false;

            }
            if (m_writeStencilMiss == null)
            {
                // Same as the hittable state but marks pixels with 2, which keeps missable shapes
                // distinguishable in the same buffer.
                m_writeStencilMiss = new DepthStencilState();
                m_writeStencilMiss.StencilEnable = true;
                m_writeStencilMiss.StencilFunction = CompareFunction.Always;
                m_writeStencilMiss.StencilPass = StencilOperation.Replace;
                m_writeStencilMiss.CounterClockwiseStencilFunction = CompareFunction.Always;
                m_writeStencilMiss.CounterClockwiseStencilPass = StencilOperation.Replace;
                m_writeStencilMiss.ReferenceStencil = (int)2;

                m_writeStencilMiss.DepthBufferEnable = false;
            }


            if (m_clearStencil == null)
            {
                // Writes reference 0 wherever something is drawn.
                m_clearStencil = new DepthStencilState();
                m_clearStencil.StencilEnable = true;
                m_clearStencil.StencilFunction = CompareFunction.Always;
                m_clearStencil.StencilPass = StencilOperation.Replace;
                m_clearStencil.CounterClockwiseStencilFunction = CompareFunction.Always;
                m_clearStencil.CounterClockwiseStencilPass = StencilOperation.Replace;
                m_clearStencil.ReferenceStencil = (int)0;

                m_clearStencil.DepthBufferEnable = false;

            }

            if (m_useStencil == null)
            {

                // The Equal test against 1 lets through only pixels marked by hittable shapes.
                m_useStencil = new DepthStencilState();
                m_useStencil.StencilEnable = true;
                m_useStencil.StencilFunction = CompareFunction.Equal;
                m_useStencil.CounterClockwiseStencilFunction = CompareFunction.Equal;
                m_useStencil.ReferenceStencil = (int)1;
                m_useStencil.DepthBufferEnable = false;
            }
            if (m_useStencilMiss == null)
            {

                // The Equal test against 2 is used for the orange missable gleam.
                m_useStencilMiss = new DepthStencilState();
                m_useStencilMiss.StencilEnable = true;
                m_useStencilMiss.StencilFunction = CompareFunction.Equal;
                m_useStencilMiss.CounterClockwiseStencilFunction = CompareFunction.Equal;
                m_useStencilMiss.ReferenceStencil = (int)2;
                m_useStencilMiss.DepthBufferEnable = false;
            }

            if (m_noColor == null)
            {
                // Disables writes to every color channel of all four render targets.
                m_noColor = new BlendState();
                m_noColor.ColorWriteChannels = ColorWriteChannels.None;
                m_noColor.ColorWriteChannels1 = ColorWriteChannels.None;
                m_noColor.ColorWriteChannels2 = ColorWriteChannels.None;
                m_noColor.ColorWriteChannels3 = ColorWriteChannels.None;
            }
        }


        DepthStencilState m_writeStencil;
        DepthStencilState m_writeStencilMiss;
        DepthStencilState m_clearStencil;
        DepthStencilState m_useStencil;
        DepthStencilState m_useStencilMiss;
        BlendState m_noColor;
        /// <summary>
        /// Static, and separate from the field of the same name in UnitGleamManager, though both
        /// load the same asset.
        /// </summary>
        static Texture2D m_attackGleamTex;

        Color m_normalGleamColorMin;
        Color m_normalGleamColorFull;
        Color m_missGleamColorMin;
        Color m_missGleamColorFull;

        /// <summary>
        /// Render a gleam around an actor to show it is a target
        /// </summary>
        /// <param name="target"></param>
        /// <param name="aCamera"></param>
        /// <param name="aDevice"></param>
        public void RenderGleamFor(ITargetable target, bool bMissable, Camera aCamera, GraphicsDevice aDevice)
        {
            // Each of these exits clears both lists, discarding targets queued earlier in the
            // frame, not just this one.
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u != null)
            {
                Unit.Modes currentMode = u.GetMode();
                if ( currentMode == Unit.Modes.ACTION || currentMode == Unit.Modes.FALLING || currentMode == Unit.Modes.TARGET_SELECT )
                {
                    m_missableTargets.Clear();
                    m_hittableTargets.Clear();
                    return;
                }                
            }
            
            if (ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_PLAY ||
                World.Instance.GameManager.GetCurrentDialog() != null ||
                (ScreenPlayLevel.MapScript != null && !ScreenPlayLevel.MapScript.AllowBattle))
            {
                m_missableTargets.Clear();
                m_hittableTargets.Clear();
                return;
            }
            // RenderGleams sets this field while stamping shapes into the stencil, so nothing is
            // queued during that window.
            if (SpriteAnim.s_customDepthStencilState != null) // no gleams while a custom stencil state is active
            {
                return;
            }
            // There is no duplicate check, so a target reported twice is drawn twice.
            if (bMissable)
            {
                m_missableTargets.Add(target);
            }
            else
            {
                m_hittableTargets.Add(target);
            }
        }

        /// <summary>
        /// Actually do rendering of gleams
        /// </summary>
        /// <param name="aCamera"></param>
        /// <param name="aDevice"></param>
        public void RenderGleams(Camera aCamera, GraphicsDevice aDevice)
        {
            // Nothing queued means nothing to draw and nothing to clear.
            if (m_hittableTargets.Count == 0 && m_missableTargets.Count == 0)
            {
                return;
            }
            // Outline Shader Technique
            if (PerformanceManager.Instance.Requires( RenderReqs.SINGLE_SHADER ))
            {
                // A factor of 7 makes the pulse repeat roughly every 0.9 seconds (2π / 7).
                float sinTime = 7 * World.Instance.GetElapsedSeconds();
                Color c1 = m_normalGleamColorMin;
                Vector4 v = c1.ToVector4();
                Vector4 v2 = new Vector4(0, 0, 0, 0);

                for (int i = 0; i < m_hittableTargets.Count; i++)
                {
                    // Targets that are not sprite actors are skipped entirely in this path.
                    SpriteActor actor = (m_hittableTargets[i] as SpriteActor);
                    if (actor == null)
                    {
                        continue;
                    }
                    // The phase is offset by height so targets at different Y pulse out of step,
                    // one radian per ten world units.
                    float sinVal = (float)Math.Sin(sinTime - actor.Position.Y / 10.0f);
                    v2.W = 0.30f - 0.30f * sinVal;
                    // The tint is saved and restored around the hint draw so the pulse does not
                    // stay in the actor's own color.
                    Color oldTint = actor.SpriteObject.Color;

                    // Brightness and opacity move in opposite directions: with the faint white
                    // base, sin 1 gives color 1.1 and alpha about 0.11, while sin -1 gives color
                    // 0.1 and alpha about 0.61.
                    actor.SpriteObject.ColorVec = (0.6f + 0.5f * sinVal) * v + v2;
                    m_hittableTargets[i].RenderShapeForHint(aCamera, aDevice);

                    actor.SpriteObject.Color = oldTint;
                }
                // The same pulse, using the faint orange base for missable targets.
                c1 = m_missGleamColorMin;
                v = c1.ToVector4();
                for (int i = 0; i < m_missableTargets.Count; i++)
                {
                    SpriteActor actor = (m_missableTargets[i] as SpriteActor);
                    if (actor == null)
                    {
                        continue;
                    }
                    float sinVal = (float)Math.Sin(sinTime - actor.Position.Y / 10.0f);
                    v2.W = 0.30f - 0.30f * sinVal;
                    Color oldTint = actor.SpriteObject.Color;

                    actor.SpriteObject.ColorVec = (0.6f + 0.5f * sinVal) * v + v2;
                    m_missableTargets[i].RenderShapeForHint(aCamera, aDevice);

                    actor.SpriteObject.Color = oldTint;
                }
            }
            // Stencil Render Technique
            else
            {
                if (m_hittableTargets.Count > 0 || m_missableTargets.Count > 0)
                {
                    // The whole stencil buffer starts at 0, so only this frame's shapes carry
                    // marks.
                    World.Instance.RenderStateManager.ClearStencil(0);
                }
                // Hint shapes drawn while this shared state is set write 1 into the stencil, and
                // the next state switch makes missable shapes write 2.
                SpriteAnim.s_customDepthStencilState = m_writeStencil;
                for (int i = 0; i < m_hittableTargets.Count; i++)
                {
                    m_hittableTargets[i].RenderShapeForHint(aCamera, aDevice);
                }
                SpriteAnim.s_customDepthStencilState = m_writeStencilMiss;

                for (int i = 0; i < m_missableTargets.Count; i++)
                {
                    m_missableTargets[i].RenderShapeForHint(aCamera, aDevice);
                }
                // Setting this back to null also lets RenderGleamFor queue targets again.
                SpriteAnim.s_customDepthStencilState = null;

                // Defaults to the whole window and is replaced by a set's screen box when that set
                // is drawn.
                Rectangle maskArea = new Rectangle(0, 0, aCamera.WindowWidth, aCamera.WindowHeight);

                // World-space size of the texture's pixel height; the source rectangle's Y
                // advances by twice the window height per second, and the LinearWrap sampler wraps
                // it, so the texture scrolls.
                Vector2 vColdPixelWorldSize = aCamera.ScreenSizeToWorldSize(0, m_attackGleamTex.Height);
                // draw scrolling texture
                Rectangle srcRect = new Rectangle(0, (int)(2 * aCamera.WindowHeight * World.Instance.GetElapsedSeconds()),
                    m_attackGleamTex.Width, (int)(15 * vColdPixelWorldSize.Y));

                if (m_hittableTargets.Count > 0)
                {
                    // The union of all hittable targets' bounding boxes is what the gleam covers.
                    BoundingBox2D bb = ((Actor)m_hittableTargets[0]).BoundingBox;
                    for (int i = 1; i < m_hittableTargets.Count; i++)
                    {
                        bb = BoundingBox2D.CreateMerged(bb, ((Actor)m_hittableTargets[i]).BoundingBox);
                    }

                    // Screen-pixel size of the merged box; boxes under one pixel tall are skipped.
                    Vector2 vWorldSizeAll = aCamera.WorldSizeToScreenSize(bb.Max - bb.Min);
                    if (vWorldSizeAll.Y >= 1)
                    {
                        // The source height shrinks by the window height over the box height: a
                        // 720-pixel window and a 180-pixel box divide by 4, so a height of 60
                        // becomes 15.
                        srcRect.Height = (int)(srcRect.Height / (aCamera.WindowHeight / vWorldSizeAll.Y));

                        Vector2 vCentroidScreen = aCamera.WorldToScreen(bb.Centroid());

                        // The mask area is the box's screen rectangle, centered on its centroid.
                        maskArea.X = (int)(vCentroidScreen.X - 0.5f * vWorldSizeAll.X);
                        maskArea.Y = (int)(vCentroidScreen.Y - 0.5f * vWorldSizeAll.Y);
                        maskArea.Width = (int)vWorldSizeAll.X;
                        maskArea.Height = (int)vWorldSizeAll.Y;
                        // Immediate mode with the equal-to-1 stencil test, so the stretched
                        // texture shows only on pixels that hittable shapes marked, in full white.
                        World.Instance.RenderStateManager.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearWrap, m_useStencil, RasterizerState.CullNone);
                        World.Instance.RenderStateManager.Draw(m_attackGleamTex, maskArea, srcRect, m_normalGleamColorFull, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                    }
                }

                if (m_missableTargets.Count > 0)
                {
                    BoundingBox2D bb = ((Actor)m_missableTargets[0]).BoundingBox;
                    for (int i = 1; i < m_missableTargets.Count; i++)
                    {
                        bb = BoundingBox2D.CreateMerged(bb, ((Actor)m_missableTargets[i]).BoundingBox);
                    }

                    Vector2 vWorldSizeAll = aCamera.WorldSizeToScreenSize(bb.Max - bb.Min);
                    if (vWorldSizeAll.Y >= 1)
                    {
                        srcRect.Height = (int)(srcRect.Height / (aCamera.WindowHeight / vWorldSizeAll.Y));

                        Vector2 vCentroidScreen = aCamera.WorldToScreen(bb.Centroid());

                        maskArea.X = (int)(vCentroidScreen.X - 0.5f * vWorldSizeAll.X);
                        maskArea.Y = (int)(vCentroidScreen.Y - 0.5f * vWorldSizeAll.Y);
                        maskArea.Width = (int)vWorldSizeAll.X;
                        maskArea.Height = (int)vWorldSizeAll.Y;
                        // The same draw for missable targets, tested against stencil value 2 and
                        // tinted with the deeper orange.
                        World.Instance.RenderStateManager.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearWrap, m_useStencilMiss, RasterizerState.CullNone);
                        World.Instance.RenderStateManager.Draw(m_attackGleamTex, maskArea, srcRect, m_missGleamColorFull, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                    }
                }
            }
            // Emptying both lists ends this frame's queue; RenderGleamFor must fill them again
            // before the next call.
            m_hittableTargets.Clear();
            m_missableTargets.Clear();
        }

        /// <summary>
        /// Filled by RenderGleamFor and emptied by RenderGleams or by the exits in RenderGleamFor;
        /// the capacity of 10 is only an initial size.
        /// </summary>
        List<ITargetable> m_missableTargets = new List<ITargetable>(10);
        List<ITargetable> m_hittableTargets = new List<ITargetable>(10);
    }
}
