/*
 * Draws up to eight overlay actors at once as one full-screen quad, with each overlay bound to its
 * own texture stage of a multi-texture effect. Add puts an overlay in a free slot, moves this
 * shared actor to that overlay's layer, and creates the clear texture, the four-vertex buffer and
 * the six-index buffer on first use. Render loads the effect and its parameters on first call,
 * then rewrites the corner positions and each slot's texture coordinates every frame before one
 * indexed draw. Slots that are empty or have no camera get the clear texture. Remove empties slots
 * and takes this actor out of the world once all eight are free.
 */
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA.Actors
{
    public class OverlayMunger : Actor
    {
        /// <summary>
        /// Created eagerly and shared by all overlays; Add only calls UpdateLayer, so world
        /// membership is handled elsewhere except for the removal in Remove.
        /// </summary>
        private static OverlayMunger s_instance = new OverlayMunger();
        public static OverlayMunger Instance
        {
            get
            {
                return s_instance;
            }
        }
        /// <summary>
        /// Must match the eight ColorN/gImageTexN effect parameters and the eight texture
        /// coordinates in the vertex; changing it means changing both.
        /// </summary>
        public const int MAX_OVERLAYS = 8;

        // Textured vertex with 8 2-d texture coordinates
        [System.Serializable]
        public struct VertexPositionColorTexture8 : IVertexType
        {
            public Vector3 Position;
            public Color Color;
            public Vector2 TextureCoordinate1, TextureCoordinate2, TextureCoordinate3, TextureCoordinate4;
            public Vector2 TextureCoordinate5, TextureCoordinate6, TextureCoordinate7, TextureCoordinate8;
            /// <summary>
            /// Maps slot i (0 to 7) to its coordinate field so Render can write per-overlay
            /// coordinates in a loop; any other index throws ArgumentOutOfRangeException.
            /// </summary>
            public Vector2 this[int i] {
                get {
                    switch (i) {
                        case 0:
                            return TextureCoordinate1;
                        case 1:
                            return TextureCoordinate2;
                        case 2:
                            return TextureCoordinate3;
                        case 3:
                            return TextureCoordinate4;
                        case 4:
                            return TextureCoordinate5;
                        case 5:
                            return TextureCoordinate6;
                        case 6:
                            return TextureCoordinate7;
                        case 7:
                            return TextureCoordinate8;
                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }
                }
                set {
                    switch (i) {
                        case 0:
                            TextureCoordinate1 = value;
                            break;
                        case 1:
                            TextureCoordinate2 = value;
                            break;
                        case 2:
                            TextureCoordinate3 = value;
                            break;
                        case 3:
                            TextureCoordinate4 = value;
                            break;
                        case 4:
                            TextureCoordinate5 = value;
                            break;
                        case 5:
                            TextureCoordinate6 = value;
                            break;
                        case 6:
                            TextureCoordinate7 = value;
                            break;
                        case 7:
                            TextureCoordinate8 = value;
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }
                }
            }

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return VertexDeclaration; }
            }

            /// <summary>
            /// All eight coordinates start at zero; Render overwrites only the slots that have an
            /// overlay with a camera.
            /// </summary>
            public VertexPositionColorTexture8(Vector3 position, Color color)
            {
                this.Position = position;
                this.Color = color;
                TextureCoordinate1 = new Vector2();
                TextureCoordinate2 = new Vector2();
                TextureCoordinate3 = new Vector2();
                TextureCoordinate4 = new Vector2();
                TextureCoordinate5 = new Vector2();
                TextureCoordinate6 = new Vector2();
                TextureCoordinate7 = new Vector2();
                TextureCoordinate8 = new Vector2();
            }

            /// <summary>
            /// Offsets follow the field order: Position is a 12-byte Vector3 and the packed Color
            /// is 4 bytes, so the first coordinate starts at 16. Each Vector2 then adds 8 bytes,
            /// with usage indices 0 to 7, giving an 80-byte stride; reordering the struct fields
            /// would break this layout.
            /// </summary>
            public static VertexDeclaration VertexDeclaration = new VertexDeclaration
            (
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Color, VertexElementUsage.Color, 0),
                new VertexElement(16, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1),
                new VertexElement(32, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 2),
                new VertexElement(40, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 3),
                new VertexElement(48, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 4),
                new VertexElement(56, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 5),
                new VertexElement(64, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 6),
                new VertexElement(72, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 7)
            );
        }

        private Effect m_effect;
        private Texture2D m_clearTex;
        /// <summary>
        /// A null entry is a free slot, and the slot index is also the sampler stage and effect
        /// parameter index used for that overlay.
        /// </summary>
        private OverlayActor[] m_overlays = new OverlayActor[MAX_OVERLAYS];
        /// <summary>
        /// Positions keep Z at zero; only X and Y are rewritten each frame.
        /// </summary>
        private VertexPositionColorTexture8[] m_verts;
        private short[] m_indices;
        private EffectParameter m_matrixParam;
        private EffectParameter[] m_texParam;
        private EffectParameter[] m_colorParam;
        protected DynamicVertexBuffer m_vertexBuffer;
        protected DynamicIndexBuffer m_indexBuffer;

        /// <summary>
        /// Takes the first null slot; if all eight are full the actor is not stored. Adding the
        /// same actor twice fills two slots. Every successful add moves this munger to the new
        /// actor's draw order, so the most recently added overlay decides the layer.
        /// </summary>
        public void Add(OverlayActor actor)
        {
            for (int i = 0; i < MAX_OVERLAYS; ++i)
            {
                if (null == m_overlays[i])
                {
                    World.Instance.UpdateLayer(this, actor.Layer.DrawOrder);
                    m_overlays[i] = actor;
                    if (null == m_clearTex)
                        m_clearTex = World.Instance.LoadContent<Texture2D>("clearpixel");
                    if (null == m_verts)
                    {
                        m_verts = new VertexPositionColorTexture8[4];
                        m_verts[0] = new VertexPositionColorTexture8(Vector3.Zero, Color.White);
                        m_verts[1] = new VertexPositionColorTexture8(Vector3.Zero, Color.White);
                        m_verts[2] = new VertexPositionColorTexture8(Vector3.Zero, Color.White);
                        m_verts[3] = new VertexPositionColorTexture8(Vector3.Zero, Color.White);
                        m_vertexBuffer = new DynamicVertexBuffer(World.Instance.GraphicsDevice, VertexPositionColorTexture8.VertexDeclaration, 4, BufferUsage.WriteOnly);
                    }
                    if (null == m_indices)
                    {
                        // Indices 0,1,3 and 1,2,3 split the quad into two triangles sharing the
                        // 1–3 diagonal, with corners ordered top-left, bottom-left, bottom-right,
                        // top-right as Render fills them.
                        m_indices = new short[6];
                        m_indexBuffer = new DynamicIndexBuffer(World.Instance.GraphicsDevice, IndexElementSize.SixteenBits, 6, BufferUsage.WriteOnly);
                        // Fill the index buffer - a simple list
                        m_indices[0] = 0;
                        m_indices[1] = 1;
                        m_indices[2] = 3;
                        m_indices[3] = 1;
                        m_indices[4] = 2;
                        m_indices[5] = 3;
                        m_indexBuffer.SetData(m_indices);
                    }
                    break;
                }
            }
        }

        public override void Render(Infrastructure.Camera aCamera, GraphicsDevice aDevice)
        {
            // When the flag is off nothing is drawn, but the effect is not loaded either.
            if (!OverlayActor.s_useMunger)
                return;
            // Effect and parameter lookups happen once; m_texParam and m_colorParam exist only
            // after this block has run, which RemovedFromWorld relies on.
            if (null == m_effect)
            {
                m_effect = World.Instance.LoadContent<Effect>("Shaders/MultiTexture");
                m_matrixParam = m_effect.Parameters["gWvpXf"];

                m_colorParam = new EffectParameter[MAX_OVERLAYS];
                m_colorParam[0] = m_effect.Parameters["Color1"];
                m_colorParam[1] = m_effect.Parameters["Color2"];
                m_colorParam[2] = m_effect.Parameters["Color3"];
                m_colorParam[3] = m_effect.Parameters["Color4"];
                m_colorParam[4] = m_effect.Parameters["Color5"];
                m_colorParam[5] = m_effect.Parameters["Color6"];
                m_colorParam[6] = m_effect.Parameters["Color7"];
                m_colorParam[7] = m_effect.Parameters["Color8"];
                m_texParam = new EffectParameter[MAX_OVERLAYS];
                m_texParam[0] = m_effect.Parameters["gImageTex1"];
                m_texParam[1] = m_effect.Parameters["gImageTex2"];
                m_texParam[2] = m_effect.Parameters["gImageTex3"];
                m_texParam[3] = m_effect.Parameters["gImageTex4"];
                m_texParam[4] = m_effect.Parameters["gImageTex5"];
                m_texParam[5] = m_effect.Parameters["gImageTex6"];
                m_texParam[6] = m_effect.Parameters["gImageTex7"];
                m_texParam[7] = m_effect.Parameters["gImageTex8"];
            }
            // Returns early until the first Add has created the vertices and buffers.
            if (null == m_effect || null == m_verts)
                return;

            // Dynamic buffers can lose their contents; the indices never change, so they are
            // re-uploaded only then, while the vertices are uploaded every frame below.
            if (m_indexBuffer.IsContentLost)
                m_indexBuffer.SetData(m_indices);

            // Flushes pending state held by the render-state manager before this method sets
            // device states directly.
            World.Instance.RenderStateManager.FlushState();

            // The screen corners mapped into world space, so the quad covers exactly the viewport
            // for this camera.
            Vector2 tlv = aCamera.ScreenToWorld(0, 0),
                brv = aCamera.ScreenToWorld(aDevice.Viewport.Width, aDevice.Viewport.Height);
            m_verts[0].Position.X = tlv.X;
            m_verts[0].Position.Y = tlv.Y;
            m_verts[1].Position.X = tlv.X;
            m_verts[1].Position.Y = brv.Y;
            m_verts[2].Position.X = brv.X;
            m_verts[2].Position.Y = brv.Y;
            m_verts[3].Position.X = brv.X;
            m_verts[3].Position.Y = tlv.Y;

            m_matrixParam.SetValue(aCamera.View * aCamera.Projection);
            // The pass is applied after the per-slot parameters are set below.
            for (int i = 0; i < MAX_OVERLAYS; ++i)
            {
                // Tracks whether this slot got a texture, so every stage left unfilled is set to
                // the clear texture.
                bool used = false;
                if (null != m_overlays[i])
                {
                    // Resolves a camera for the overlay's parallax depth; a null result leaves the
                    // slot unused for this frame.
                    Infrastructure.Camera cam = DrawUtil.GetCam(m_overlays[i].ParallaxDepth, aCamera);
                    if (null != cam)
                    {
                        aDevice.SamplerStates[i] = SamplerState.LinearWrap;
                        Color col = m_overlays[i].Color;
                        // Premultiplies the tint by alpha: a color of (255,128,0,128) gives a ≈
                        // 0.502 and a tint of about (0.502, 0.252, 0, 0.502).
                        float a = (float)col.A / 255.0f;
                        Vector4 tint = new Vector4(a * col.R / 255.0f, a * col.G / 255.0f, a * col.B / 255.0f, a);
                        m_colorParam[i].SetValue(tint);
                        m_texParam[i].SetValue(m_overlays[i].GetCurrentSprite());
                        // Texture coordinates are the screen corner minus the overlay center,
                        // divided by the overlay's screen size, times the tile counts, plus the
                        // split offset. With an 800x600 viewport, center (400,300), size
                        // (200,100), one tile and no split, top-left gives (-2,-3) and
                        // bottom-right gives (2,3); LinearWrap repeats the texture once per unit.
                        Vector2 center = cam.WorldToScreen(m_overlays[i].Position),
                            size = cam.WorldSizeToScreenSize(m_overlays[i].Size);
                        Vector2 tiles = new Vector2() { X = m_overlays[i].TileSideX, Y = m_overlays[i].TileSideY };
                        // Shifts the texture origin by TileSide times (1 - split/Size): TileSideX
                        // 2, split X 25 and Size X 100 add 1.5 to every U coordinate. A zero Size
                        // component divides by zero here.
                        Vector2 split = new Vector2()
                        {
                            X = m_overlays[i].TileSideX * (1.0f - m_overlays[i].TextureAnimSplitVal.X/m_overlays[i].Size.X),
                            Y = m_overlays[i].TileSideY * (1.0f - m_overlays[i].TextureAnimSplitVal.Y/m_overlays[i].Size.Y)
                        };
                        m_verts[0][i] = (Vector2.Zero - center) / size * tiles + split;
                        m_verts[1][i] = (new Vector2(0, aDevice.Viewport.Height) - center) / size * tiles + split;
                        m_verts[2][i] = (new Vector2(aDevice.Viewport.Width, aDevice.Viewport.Height) - center) / size * tiles + split;
                        m_verts[3][i] = (new Vector2(aDevice.Viewport.Width, 0) - center) / size * tiles + split;
                        used = true;
                    }
                }
                // Only the texture is reset; the slot's coordinates and color keep their earlier
                // values.
                if (!used)
                {
                    m_texParam[i].SetValue(m_clearTex);
                }
            }
            m_effect.CurrentTechnique.Passes[0].Apply();
            // No culling, so corner winding does not matter; no depth test, and alpha blending so
            // the premultiplied tints composite over the scene.
            aDevice.RasterizerState = RasterizerState.CullNone;
            aDevice.DepthStencilState = DepthStencilState.None;
            aDevice.BlendState = BlendState.AlphaBlend;
            // Uploaded every frame because both corner positions and coordinates follow the
            // camera.
            m_vertexBuffer.SetData(m_verts);
            aDevice.SetVertexBuffer(m_vertexBuffer);
            aDevice.Indices = m_indexBuffer;
            // Draws the two triangles listed in the index buffer, starting at index 0.
            aDevice.DrawIndexedPrimitives(
                PrimitiveType.TriangleList,
                0,
                0,
                6,
                0,
                2
            );
        }

        /// <summary>
        /// Clears every slot holding this actor and counts the empty ones; when all eight are empty
        /// the munger leaves the world. The effect and buffers are kept, so a later Add reuses
        /// them. Passing an actor that is not stored still runs the empty-slot check.
        /// </summary>
        public void Remove(OverlayActor a)
        {
            int unused = 0;
            for (int i = 0; i < MAX_OVERLAYS; ++i)
            {
                if (m_overlays[i] == a)
                {
                    m_overlays[i] = null;
                }
                if (null == m_overlays[i])
                    ++unused;
            }
            if (unused == MAX_OVERLAYS)
                World.Instance.Remove(this);
        }

        /// <summary>
        /// The setter also tells each stored overlay the inverted value through
        /// OverlayMungerDisabled.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                for (int i = 0; i < MAX_OVERLAYS; ++i)
                {
                    if (m_overlays[i] != null)
                    {
                        m_overlays[i].OverlayMungerDisabled(!value);
                    }
                }
            }
        }
        /// <summary>
        /// Resets every texture parameter to the clear texture so the effect stops referencing
        /// overlay sprites; this is skipped if the effect was never loaded, since the parameter
        /// array would not exist yet.
        /// </summary>
        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            if (null != m_effect)
            {
                for (int i = 0; i < MAX_OVERLAYS; ++i)
                {
                    m_texParam[i].SetValue(m_clearTex);
                }
            }
        }
    }
}
