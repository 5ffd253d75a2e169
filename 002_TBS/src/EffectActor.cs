/*
 * Draws a shader effect over the actor's area, either as one sprite quad or as a triangle mesh
 * built from polygons edited in the vertex editor. Setting Shader or a texture name stores a path;
 * in the editor the content is preloaded and InitShader reloads everything at once, while in game
 * Render calls InitShader lazily until the effect and color map exist. Update rebuilds the vertex
 * buffer after the shape list is replaced. Render uses the sprite path while no buffer exists and
 * the mesh path otherwise, calling the overridable UpdateParameters before the pass is applied and
 * UpdateTextures after it. WrapParam gives subclasses looping time values for animated shader
 * inputs.
 */
namespace TBS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    using AngelXNA;
    using AngelXNA.Level;
    using AngelXNA.Input;
    using AngelXNA.Actors;
    using AngelXNA.Infrastructure;
    using AngelXNA.Infrastructure.Console;
    using AngelXNA.PlacementTool;
    using AngelXNA.Util;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using FarseerPhysics.Common;

    [APTExport]
    [APTCategory("FX")]
    [APTSizeConstrainProportion(false)]
    public class EffectActor
    : Actor, IUsesVertexEditor
    {
        /// <summary>
        /// Polygons as point lists. Their points go straight into the vertex buffer and are
        /// transformed only by View*Projection, so they act as world-space positions.
        /// </summary>
        protected List<List<Vector2>> m_renderShapes = new List<List<Vector2>>();
        /// <summary>
        /// Set only when VertexEditorShapes is assigned and cleared only when a buffer is built, so
        /// shapes that yield no buffer make Update retry every frame.
        /// </summary>
        protected bool m_bVertsDirty = false;
        /// <summary>
        /// Null selects the sprite path in Render.
        /// </summary>
        protected VertexBuffer m_vertexBuffer = null;

        protected string m_shaderName = null;
        protected Effect m_Effect = null;

        protected EffectParameter m_WVPparameter = null;

        /// <summary>
        /// Applied to sampler slot 0 on both render paths; subclasses may replace it before
        /// rendering.
        /// </summary>
        protected SamplerState m_baseSamplerState = SamplerState.LinearClamp;

        private String m_lookupTextureName = null;
        private String m_colorTextureName = null;

        private Texture2D m_lookupMap = null;
        private Texture2D m_colorMap = null;

        [XmlIgnore]
        [Browsable(false)]
        [Polenter.Serialization.ExcludeFromSerialization]
        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                // Writes are ignored in the editor, so the actor keeps its base enabled state
                // there.
                if (!World.Instance.IsEditor) base.Enabled = value;
            }
        }

        [Category("Effect"), APTFileName]
        public string Shader
        {
            get { return m_shaderName; }
            set
            {
                // Starts as the given value so that outside the editor the path is used unchanged.
                String processedPath = value;
                // for the editor case, use asset pipeline to process and load the file... this
                // does the work of iOS tool...
                if (World.Instance.IsEditor && !World.Instance.EditorPreLoadContent(this, value, EditorContentType.Shader, out processedPath))
                {
                    // A failed editor preload keeps the previous shader name.
                    return;
                }

                // Replace is case-sensitive, then the whole path is lowercased, e.g.
                // "Shaders\\Ocean2D" becomes "shadersios\\ocean2d".
                m_shaderName = processedPath.Replace("Shaders\\", "shadersios\\");
                m_shaderName = m_shaderName.ToLower();

                // Only the editor reloads at once; in game loading waits for Render.
                if (World.Instance.IsEditor) InitShader();
            }
        }
 
        [APTFileName]
        [Browsable(false)]
		[Category("Effect")]
        public string MaskTexture
        {
            // Reads always return null and writes are discarded, so no state is kept.
            get { return null; }
            set { }
        }

        [Category("Effect"), APTFileName]
        public string LookupTexture
        {
            get { return m_lookupTextureName; }
            set { this.InternalSetTextureName(ref m_lookupTextureName, value); }
        }

        [Category("Effect"), APTFileName]
        public string ColorTexture
        {
            get { return m_colorTextureName; }
            set { this.InternalSetTextureName(ref m_colorTextureName, value); }
        }

        [Browsable(false)]
        public List<List<Vector2>> VertexEditorShapes
        {
            get { return m_renderShapes; }
            // Only replacing the list marks it dirty; changing the existing list in place does not
            // trigger a rebuild.
            set { m_renderShapes = value; m_bVertsDirty = true; }
        }

        /// <summary>
        /// Takes the field by ref so subclasses can route their own texture fields through the same
        /// preload logic. Unlike Shader, no path rewriting or lowercasing is applied.
        /// </summary>
        protected void InternalSetTextureName(ref String textureName, String newValue)
        {
            String processedPath = newValue;
            // for the editor case, use asset pipeline to process and load the file... this
            // does the work of iOS tool...
            if (World.Instance.IsEditor && !World.Instance.EditorPreLoadContent(this, newValue, EditorContentType.Texture, out processedPath))
            {
                // A failed editor preload leaves the field unchanged.
                return;
            }

            textureName = processedPath;

            if (World.Instance.IsEditor) InitShader();
        }

        /// <summary>
        /// Console command that creates an effect covering the current map page and passes 1000 as
        /// the second argument to World.Add.
        /// </summary>
        [ConsoleMethod]
        public static void DOIT()
        {
            EffectActor newEffect = new EffectActor();
            newEffect.Position = Map.Instance.CurrentPage.Position;
            newEffect.Size = Map.Instance.CurrentPage.Size;

            World.Instance.Add(newEffect, 1000);
        }

        public EffectActor() { }

        /// <summary>
        /// Does nothing until a shader name is set, so textures load only together with a shader.
        /// Caches the WorldViewProj handle, which stays null if the effect lacks that parameter.
        /// </summary>
        public virtual void InitShader()
        {
            if (m_shaderName == null) return;

            m_Effect = World.Instance.LoadContent<Effect>(m_shaderName);

            if (m_lookupTextureName != null)
            {
                m_lookupMap = World.Instance.LoadContent<Texture2D>(m_lookupTextureName);
            }

            if (m_colorTextureName != null)
            {
                m_colorMap = World.Instance.LoadContent<Texture2D>(m_colorTextureName);
            }

            if (m_Effect != null)
            {
                m_WVPparameter = m_Effect.Parameters["WorldViewProj"];
            }
        }

        protected void InitVertexBuffer()
        {
            // The old buffer is disposed before any new one is built, so a failed build leaves
            // none and Render falls back to the sprite path.
            if (m_vertexBuffer != null && !m_vertexBuffer.IsDisposed)
            {
                m_vertexBuffer.Dispose();
                m_vertexBuffer = null;
            }

            if (m_renderShapes != null && m_renderShapes.Count > 0)
            {
                // Converts the shapes, cleans them, and splits them into convex pieces, each of
                // which can then be fan-triangulated.
                List<Vertices> shapes = PhysicsUtil.GenericToFarseer(m_renderShapes);
                List<int> bodyStarts = null;

                PhysicsUtil.CleanupShapes(ref shapes);
                PhysicsUtil.ConvexPartition(ref shapes, ref bodyStarts);

                // The array is sized from the authored shapes as 3*(n-2) vertices, e.g. one quad
                // gives n=4, so 2 triangles and 6 vertices.
                int vertCount = GetAuthoredVertexCount();
                if (vertCount >= 3)
                {
                    // Running write index across all pieces.
                    int j = 0;
                    VertexPositionColorTexture[] vertexPosTexDataArray = new VertexPositionColorTexture[3 * (vertCount - 2)];
                    for (int i = 0; i < shapes.Count; ++i)
                    {
                        // Fan triangles (0,k,k+1) for k = 1..Count-2, e.g. a pentagon gives
                        // (0,1,2), (0,2,3) and (0,3,4).
                        for (int k = 1; k < shapes[i].Count - 1; ++k)
                        {
                            vertexPosTexDataArray[j].Position.X = shapes[i][0].X;
                            vertexPosTexDataArray[j].Position.Y = shapes[i][0].Y;
                            vertexPosTexDataArray[j].Position.Z = 0;
                            // u = 0.5 + (x - Position.X)/Size.X maps the actor's width to 0..1,
                            // e.g. with Position.X=10 and Size.X=4, x=8 gives 0 and x=12 gives 1.
                            vertexPosTexDataArray[j].TextureCoordinate.X = 0.5f + (shapes[i][0].X - Position.X) / Size.X;
                            // v simplifies to 0.5 - (y - Position.Y)/Size.Y, so the top edge (y =
                            // Position.Y + Size.Y/2) maps to 0 and the bottom edge to 1, flipping
                            // world Y into texture Y.
                            vertexPosTexDataArray[j].TextureCoordinate.Y = -0.5f + (Size.Y - ((shapes[i][0].Y - Position.Y))) / Size.Y;
                            // Color is baked in at build time, so later Color changes show only
                            // after a rebuild.
                            vertexPosTexDataArray[j].Color = this.Color;
                            ++j;

                            vertexPosTexDataArray[j].Position.X = shapes[i][k].X;
                            vertexPosTexDataArray[j].Position.Y = shapes[i][k].Y;
                            vertexPosTexDataArray[j].Position.Z = 0;
                            vertexPosTexDataArray[j].TextureCoordinate.X = 0.5f + (shapes[i][k].X - Position.X) / Size.X;
                            vertexPosTexDataArray[j].TextureCoordinate.Y = -0.5f + (Size.Y - ((shapes[i][k].Y - Position.Y))) / Size.Y;
                            vertexPosTexDataArray[j].Color = this.Color;
                            ++j;

                            vertexPosTexDataArray[j].Position.X = shapes[i][k + 1].X;
                            vertexPosTexDataArray[j].Position.Y = shapes[i][k + 1].Y;
                            vertexPosTexDataArray[j].Position.Z = 0;
                            vertexPosTexDataArray[j].TextureCoordinate.X = 0.5f + (shapes[i][k + 1].X - Position.X) / Size.X;
                            vertexPosTexDataArray[j].TextureCoordinate.Y = -0.5f + (Size.Y - ((shapes[i][k + 1].Y - Position.Y))) / Size.Y;
                            vertexPosTexDataArray[j].Color = this.Color;
                            ++j;
                        }
                    }
                    m_vertexBuffer = new VertexBuffer(World.Instance.GraphicsDevice, typeof(VertexPositionColorTexture), vertexPosTexDataArray.Length, BufferUsage.WriteOnly);
                    m_vertexBuffer.SetData(vertexPosTexDataArray);

                    // The dirty flag is cleared only after a buffer is actually created.
                    this.m_bVertsDirty = false;
                }
            }
        }

        /// <summary>
        /// Subclasses call this first and then set their own parameters. No world matrix is used
        /// because the mesh vertices are already in world space.
        /// </summary>
        protected virtual void UpdateParameters(Camera aCamera, float dt, GraphicsDevice aDevice)
        {
            System.Diagnostics.Debug.Assert(m_Effect != null);
            if (m_Effect == null) 
            {
                // Reached only in builds without the assert; it retries the load.
                InitShader();
            }
            if (m_WVPparameter != null)
            {
                m_WVPparameter.SetValue(aCamera.View * aCamera.Projection);
            }
        }

        /// <summary>
        /// The slot index is passed by ref, so a subclass's textures follow these two (color at 0,
        /// lookup at 1).
        /// </summary>
        protected virtual void UpdateTextures(GraphicsDevice aDevice, ref int slot)
        {
            aDevice.Textures[slot++] = m_colorMap;
            aDevice.Textures[slot++] = m_lookupMap;
        }


        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            // The rebuild runs in Update, not Render, so shape edits appear one update later.
            if (m_bVertsDirty)
            {
                InitVertexBuffer();
            }
        }

        /// <summary>
        /// get the number of sides on the object - used for optimizing the rendering.
        /// </summary>
        public int GetAuthoredVertexCount()
        {
            // Shapes with fewer than three points are skipped, e.g. shapes of 4, 2 and 3 points
            // give 7.
            int vertCount = 0;
            for (int i = 0; i < m_renderShapes.Count; ++i)
            {
                if (m_renderShapes[i].Count >= 3)
                {
                    vertCount += m_renderShapes[i].Count;
                }
            }
            return vertCount;
        }

        #region IRenderable Members

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            BoundingBox2D worldBox = BoundingBox;
            // Culled frames return before UpdateParameters, so animated parameters do not advance
            // while off screen.
            if (aCamera.ShouldCull(ref worldBox))
            {
                return;
            }

            // Both the effect and the color map are needed. Until they exist nothing is drawn in
            // game, and in the editor the plain actor is drawn instead.
            if (m_Effect == null || m_colorMap == null)
            {
                InitShader();
                if (World.Instance.IsEditor)
                {
                    // worst case overdraw - better than nothing...
                    base.Render(aCamera, aDevice);
                }
                return;
            }

            // Passes the world delta time as a float to advance subclass animation once per drawn
            // frame.
            UpdateParameters(aCamera, (float)World.Instance.GetDT(), aDevice);

            if (m_vertexBuffer == null)
            {
                // Immediate mode makes the sprite draw right away, while the pass applied next is
                // still active.
                World.Instance.RenderStateManager.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, m_baseSamplerState, DepthStencilState.None, RasterizerState.CullNone);
                m_Effect.CurrentTechnique.Passes[0].Apply();
                int textureSlot = 0;
                UpdateTextures(aDevice, ref textureSlot);

                // The origin is the image center and the scale is Size/imageSize with Y negated to
                // flip into world up, e.g. a 256x128 image with Size (8,4) gives scale (0.03125,
                // -0.03125).
                Vector2 imageSize = new Vector2(m_colorMap.Width, m_colorMap.Height);
                World.Instance.RenderStateManager.Draw(
                    m_colorMap,
                    Position,
                    null,
                    Color,
                    MathHelper.ToRadians(Rotation),
                    0.5f * imageSize,
                    new Vector2(Size.X, -Size.Y) / imageSize,
                    SpriteEffects.None,
                    0);
            }
            else
            {
                // Pending sprite work is flushed before the device state is changed directly.
                World.Instance.RenderStateManager.FlushState();
                
                aDevice.RasterizerState = RasterizerState.CullNone;
                aDevice.DepthStencilState = DepthStencilState.None;
                aDevice.BlendState = BlendState.AlphaBlend;
                aDevice.SamplerStates[0] = m_baseSamplerState;

                aDevice.SetVertexBuffer(m_vertexBuffer);
                
                EffectPass pass = m_Effect.CurrentTechnique.Passes[0];
                pass.Apply();
                int textureSlot = 0;
                UpdateTextures(aDevice, ref textureSlot);
                // The triangle count is the vertex count divided by three, matching the three
                // vertices written per fan triangle.
                aDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, m_vertexBuffer.VertexCount / 3);
            }

            // Sanity clear the textures our effects may have set
            aDevice.Textures[0] = null;
            aDevice.Textures[1] = null;
            aDevice.Textures[2] = null;
        }

        public override bool PickByPixel(int x, int y)
        {
            // Picking tests the bounding box only, not the drawn pixels.
            Vector2 worldPos = World.Instance.Camera.ScreenToWorld(x, y);

            return BoundingBox.Contains(worldPos);

        }


        #endregion

        #region ISynchronizable Members

        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();

            // Frees the GPU buffer when the actor leaves the world.
            if (m_vertexBuffer != null && !m_vertexBuffer.IsDisposed)
            {
                m_vertexBuffer.Dispose();
                m_vertexBuffer = null;
            }
        }


        #endregion

        /// <summary>
        /// Accumulates speed*dt into a value that loops within 0..wrap. Because it is a struct, it
        /// must be stored in a field and updated in place, or progress is lost on a copy.
        /// </summary>
        public struct WrapParam
        {
            private float m_speed;
            private float m_wrap;
            private float m_current;

            public WrapParam(float speed, float wrap)
            {
                m_speed = speed;
                // The wrap takes the sign of speed; a speed of zero keeps it positive.
                m_wrap = speed < 0.0f ? -Math.Abs(wrap) : Math.Abs(wrap);

                // Nonzero magnitudes below 1 are raised to 1, e.g. wrap 0.5 becomes 1.0 (or -1.0
                // for a negative speed). A wrap of 0 is left as it is.
                if (m_wrap < 0.0f && m_wrap > -1.0f)
                {
                    m_wrap = -1.0f;
                }
                else if (m_wrap > 0.0f && m_wrap < 1.0f)
                {
                    m_wrap = 1.0f;
                }

                m_current = 0.0f;
            }

            public float UpdateAndGet(float dt)
            {
                // A speed of zero matches neither branch below, so the value stays put.
                m_current += m_speed * dt;
                if (m_speed > 0.0f)
                {
                    if (m_current > m_wrap)
                    {
                        // Subtracts one period per call, e.g. speed 0.1, wrap 1 and current 0.95
                        // step to 1.05 and then to 0.05.
                        m_current -= m_wrap;
                    }
                }
                else if (m_speed < 0.0f)
                {
                    if (m_current < m_wrap)
                    {
                        // Here m_wrap is negative, so subtracting it adds, e.g. -0.95 steps to
                        // -1.05 and then to -0.05 with speed -0.1 and wrap -1.
                        m_current -= m_wrap;
                    }
                }

                return m_current;
            }
        }
    }
}
