/*
 * Draws a textured ring around a point, with an optional second ring at InnerRadius and a
 * translucent textured fill covering the space between the two rings. All three shapes live in one
 * vertex array. UpdateVerts fills that array and uploads it whenever the size, color or inner
 * radius changes. Update runs that rebuild, advances the rotation and builds two world matrices.
 * Render then draws ranges of the buffer as triangle strips through a BasicEffect. Nothing is
 * drawn until Update has run after construction or after the actor is shown again, and one
 * unit-circle table shared by every instance supplies all vertex directions.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    /// <summary>
    /// Size.X acts as the outer ring's diameter: the ring is centered on half of it and spreads
    /// m_halfRingWidth to either side, while InnerRadius is a radius.
    /// </summary>
    public class RadiusActor : Actor
    // displays an inner radius of distance from a unit
    {
        /// <summary>
        /// Number of quads around each ring; s_circleVerts has this many entries, so a section can
        /// hold at most this many vertex pairs.
        /// </summary>
        protected const int m_numRingSections = 64;
        /// <summary>
        /// Extra sections drawn past the ring's seam; they restart at angle zero with U continuing
        /// past the full circle and alpha fading to zero.
        /// </summary>
        protected const int m_ringOverlapSections = 6;
        /// <summary>
        /// Changing this through HalfRingWidth does not mark the vertices dirty, so it shows only
        /// after another change triggers UpdateVerts.
        /// </summary>
        protected float m_halfRingWidth = 0.8f;

        protected Texture2D m_edgeTexture = null;
        protected Texture2D m_fillTexture = null;

        protected float m_innerRadius = 0.0f;
        /// <summary>
        /// Zero draws no inner ring and turns the fill into a full disc, because the fill's inner
        /// vertices then sit at the center.
        /// </summary>
        public float InnerRadius { set 
        {
            if (m_innerRadius != value)
            {
                m_innerRadius = value;
                m_vertsDirty = true;
            }
        } get { return m_innerRadius; } }

        public float HalfRingWidth { set { m_halfRingWidth = value; } get { return m_halfRingWidth; } }

        /// <summary>
        /// Scales the edge rings' opacity and brightness in Render; any value below 1 also makes
        /// Render skip the fill.
        /// </summary>
        public float Alpha { set; get; }

        /// <summary>
        /// Radians per second added to Rotation in Update.
        /// </summary>
        public float RotateSpeed { set; get; }

        /// <summary>
        /// A plain field, so assigning it rebuilds nothing; Render reads its color every frame, but
        /// fill vertices exist only if its alpha was above zero at the last UpdateVerts.
        /// </summary>
        public Color FillColor;

        protected float m_uvScaleX;
        /// <summary>
        /// Seconds since the actor became visible; the fill fades from m_brightenedFillColor to
        /// FillColor over 0.5 s, and this timer stops advancing once past 0.5.
        /// </summary>
        protected float m_fillColorTime;
        protected Color m_brightenedFillColor;

        protected BasicEffect m_effect = null;
        protected VertexBuffer m_vertBuf;

        /// <summary>
        /// World matrix for the rings: rotation about Z from Update, translation from Position; all
        /// vertices are built around the origin.
        /// </summary>
        protected Matrix m_xform = Matrix.Identity;
        /// <summary>
        /// Copy of m_xform with a slower rotation, used only for the fill.
        /// </summary>
        protected Matrix m_fillXform;

        protected int m_texVertBufferSize;
        protected VertexPositionColorTexture[] m_texVerts;
        protected bool m_vertsDirty = true;
        /// <summary>
        /// Stays true until Update runs while the actor is visible; Render draws nothing while it
        /// is set.
        /// </summary>
        protected bool m_bNeedsUpdate = true;
        protected bool m_bRenderWithoutFillOnce = true;

        /// <summary>
        /// Vertex layout: outer ring 0–127 plus overlap 128–139, inner ring 140–267 plus overlap
        /// 268–279, and the fill from 280. Each ring block is 2 × (64 + 6) = 140 entries.
        /// </summary>
        protected const int m_innerEdgeOffsetIdx = 140;
        protected const int m_donutOffsetIdx = 280;
        /// <summary>
        /// The fill samples every (64 / m_numFillSections)-th circle direction, so the default 16
        /// uses entries 0, 4, …, 60.
        /// </summary>
        protected int m_numFillSections = 16;

        public bool DrawInnerEdge = true;

        /// <summary>
        /// Unit directions shared by all instances. Entry i is (sin, cos) of i·2π/64, so entry 0
        /// points along +Y.
        /// </summary>
        protected static Vector2[] s_circleVerts = null;
        private static bool s_render = true;

        /// <summary>
        /// Uses 16 fill sections.
        /// </summary>
        public RadiusActor(Color c, string edgeTexture, string fillTexture, float innerRadius = 0.0f, float uvScaleX = 1.0f) : this(c, edgeTexture, fillTexture, innerRadius, uvScaleX, 16)
        {
        }

        public RadiusActor(Color c, string edgeTexture, string fillTexture, float innerRadius, float uvScaleX, int numFillSections)
        {
            m_numFillSections = numFillSections;

            if (!string.IsNullOrEmpty(edgeTexture))
            {
                m_edgeTexture = World.Instance.LoadContent<Texture2D>(edgeTexture);
            }

            if (!string.IsNullOrEmpty(fillTexture))
            {
                m_fillTexture = World.Instance.LoadContent<Texture2D>(fillTexture);
            }

            Alpha = 1.0f;
            m_uvScaleX = uvScaleX;

            // Radius, Fill
            m_texVertBufferSize = (m_donutOffsetIdx + 2 * m_numFillSections + 2);
            Color = c;
            // The fill defaults to a quarter of every channel of c, alpha included, e.g.
            // (200,100,40,255) becomes (50,25,10,63).
            FillColor = new Color(c.R / 4, c.G / 4, c.B / 4, c.A / 4); 
            m_innerRadius = innerRadius;

            m_xform = Matrix.Identity;
            m_fillXform = m_xform;

            // The BasicEffect is created while holding the lock on the shared GraphicsDevice, so
            // other code that locks the same object cannot use it at the same moment.
            lock (World.Instance.GraphicsDevice)
            {
                m_effect = new BasicEffect(World.Instance.GraphicsDevice);
                m_effect.TextureEnabled = true;
            }

            m_effect.VertexColorEnabled = true;
            m_effect.World = m_xform;

            float angleStep = 2.0f * (float)Math.PI / (m_numRingSections);

            // Only the first instance built fills the static table; later instances reuse it.
            if (s_circleVerts == null)
            {
                s_circleVerts = new Vector2[m_numRingSections];

                for (int i = 0; i < m_numRingSections; ++i)
                {
                    float angle = angleStep * i;

                    s_circleVerts[i].X = (float)System.Math.Sin(angle);
                    s_circleVerts[i].Y = (float)System.Math.Cos(angle);
                }
            }

            // Holds 280 ring entries plus two per fill section and one closing pair, e.g. 280 + 32
            // + 2 = 314 for 16 sections.
            m_texVerts = new VertexPositionColorTexture[m_texVertBufferSize];

            for (int i = 0; i < m_texVertBufferSize; ++i)
            {
                // Z stays zero; UpdateVerts writes X, Y and the texture coordinates later.
                m_texVerts[i].Position.Z = 0.0f;
                m_texVerts[i].Color = c;
            }

            // Sized to the whole array; UpdateVerts replaces its entire contents with SetData.
            m_vertBuf = new VertexBuffer(World.Instance.GraphicsDevice, typeof(VertexPositionColorTexture),
                                            m_texVertBufferSize, BufferUsage.WriteOnly);
        }

        public override Vector2 Size
        {
            set
            {
                // Only an actual change marks the vertices dirty, so assigning the same size every
                // frame causes no rebuild.
                if (base.Size != value)
                {
                    base.Size = value;
                    m_vertsDirty = true;
                }
            }

            get
            {
                return base.Size;
            }
        }

        public override Vector2 Position
        {
            set
            {
                // Movement rewrites only the translation of m_xform and never rebuilds vertices;
                // m_fillXform gets the new translation on the next Update, which copies it from
                // m_xform.
                if (base.Position != value)
                {
                    base.Position = value;

                    Vector3 pos = m_xform.Translation;
                    pos.X = value.X;
                    pos.Y = value.Y;
                    m_xform.Translation = pos;
                }
            }

            get
            {
                return base.Position;
            }
        }

        public override Color Color
        {
            set 
            {
                // Vertex colors come from Color, so a change forces a rebuild.
                if (base.Color != value) 
                {
                    base.Color = value;
                    m_vertsDirty = true;
                }
            }

            get
            {
                return base.Color;
            }
        }

        public override bool Visible
        {
            set
            {
                // Visibility is read before base.Visible is assigned, so the reset runs only on a
                // hidden-to-visible change. Drawing then waits for the next Update, and the fill
                // restarts its flash at triple brightness, with Color.Multiply clamping each
                // channel at 255.
                if (Visible == false)
                {
                    // Just turned on
                    if (value == true)
                    {
                        m_bNeedsUpdate = true;
                        m_bRenderWithoutFillOnce = true;
                        m_brightenedFillColor = Color.Multiply(FillColor, 3);
                        m_fillColorTime = 0.0f;
                    }
                }
                base.Visible = value;
            }

            get
            {
                return base.Visible;
            }
        }

        /// <summary>
        /// Pushes the fade timer far past 0.5 s so Render uses FillColor at once; call it after
        /// showing the actor, since showing resets the timer to zero.
        /// </summary>
        public void SkipColorChange()
        {
            m_fillColorTime = 10000.0f;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            // Hidden actors neither rebuild nor rotate, and m_bNeedsUpdate stays set, so Render
            // keeps skipping them.
            if (!Visible) return;

            m_bNeedsUpdate = false;

            if (m_vertsDirty)
            {
                UpdateVerts();
                m_vertsDirty = false;
            }
                
            // The Right and Up vectors written below form a rotation about Z in m_xform and leave
            // its translation untouched.
            Rotation += RotateSpeed * (float)aTime.ElapsedGameTime.TotalSeconds;
            Vector3 worldRight = m_xform.Right;
            worldRight.X = (float)Math.Cos(Rotation);
            worldRight.Y = (float)Math.Sin(Rotation);
            m_xform.Right = worldRight;

            Vector3 worldUp = m_xform.Up;
            worldUp.X = (float)-Math.Sin(Rotation);
            worldUp.Y = (float)Math.Cos(Rotation);
            m_xform.Up = worldUp;

            // Fill rotates slower than the radius
            m_fillXform = m_xform;
            // e.g. a Rotation of 2.0 rad turns the fill by 0.2 rad, so the rings spin ten times
            // faster than the fill.
            float fillRot = 0.10f * Rotation;
            worldRight = m_fillXform.Right;
            worldRight.X = (float)Math.Cos(fillRot);
            worldRight.Y = (float)Math.Sin(fillRot);
            m_fillXform.Right = worldRight;

            worldUp = m_fillXform.Up;
            worldUp.X = (float)-Math.Sin(fillRot);
            worldUp.Y = (float)Math.Cos(fillRot);
            m_fillXform.Up = worldUp;
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (!s_render) return;

            // Never draw if still early stage
            if (m_bNeedsUpdate)
                return;

            // Size.X is the ring's diameter here, and it is compared with the unit move threshold.
            float radius = Size.X;
            
            // Radius too small? bail out
            if (radius < Unit.PLAYER_MOVE_THRESHOLD)
            {
                return;
            }

            // Pending state is flushed before the device state is set directly below.
            World.Instance.RenderStateManager.FlushState();

            if (m_bRenderWithoutFillOnce)
            {
                m_bRenderWithoutFillOnce = false;
            }

            // Without an edge texture nothing is drawn, the fill included.
            if (m_edgeTexture != null)
            {
                aDevice.RasterizerState = RasterizerState.CullNone;
                aDevice.DepthStencilState = DepthStencilState.None;
                aDevice.BlendState = BlendState.AlphaBlend;   
                aDevice.SetVertexBuffer(m_vertBuf);

                EffectPass pass = m_effect.CurrentTechnique.Passes[0];

                m_effect.View = aCamera.View;
                m_effect.Projection = aCamera.Projection;

                // Wrap addressing lets U run outside 0–1 and tile the texture around the
                // circumference.
                aDevice.SamplerStates[0] = SamplerState.LinearWrap;
                
                if (Alpha >= 1.0f && FillColor.A > 0 && m_fillTexture != null)
                {
                    Color fillColor = FillColor;
                    // At 0.25 s the fill color is halfway between the brightened color and
                    // FillColor; the timer advances by the world's frame delta only while the fill
                    // is drawn.
                    if (m_fillColorTime <= 0.5f)
                    {
                        fillColor = Color.Lerp(m_brightenedFillColor, FillColor, m_fillColorTime / 0.5f);
                        m_fillColorTime += World.Instance.GetDT();
                    }

                    float alpha = (float) fillColor.A / 255;

                    m_effect.Alpha = alpha;
                    // Diffuse is the fill color divided by its alpha, e.g. (50,25,10,63) gives
                    // alpha ≈ 0.247 and diffuse ≈ (0.79, 0.40, 0.16); BasicEffect multiplies this
                    // by the vertex color and the texture.
                    m_effect.DiffuseColor = new Vector3((float)fillColor.R / 255, (float)fillColor.G / 255, (float)fillColor.B / 255) / alpha;
                    m_effect.Texture = m_fillTexture;
                    m_effect.World = m_fillXform;

                    // Reset these so we don't mess with any anisotropic filtering.
                    aDevice.Textures[1] = null;
                    aDevice.Textures[2] = null;
                    aDevice.Textures[3] = null;

                    // Apply pushes the parameters set above to the device; it must follow each
                    // change, which is why the edge pass calls it again.
                    pass.Apply();
                    // For 16 sections, 32 triangles read 34 vertices, 280–313; the last pair
                    // closes the circle at angle zero.
                    aDevice.DrawPrimitives(PrimitiveType.TriangleStrip, m_donutOffsetIdx, 2 * m_numFillSections);
                }

                float fade = Alpha;

                m_effect.Alpha = fade;

                // Alpha scales both brightness and opacity, so at 0.5 the rings are drawn at half
                // of each.
                m_effect.DiffuseColor = new Vector3(fade, fade, fade);
                m_effect.World = m_xform;
                m_effect.Texture = m_edgeTexture;
                
                pass.Apply();

                // 128 triangles read vertices 0–129, and the last pair is the first overlap pair
                // at angle zero, which closes the ring. The next call draws the 12 overlap
                // vertices 128–139 as 10 triangles.
                aDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2 * m_numRingSections);
                aDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 2 * m_numRingSections, 2 * m_ringOverlapSections - 2);
                
                // The inner ring's vertices are valid only if InnerRadius was above zero at the
                // last rebuild.
                if (m_innerRadius > 0.0f && DrawInnerEdge)
                {
                    aDevice.DrawPrimitives(PrimitiveType.TriangleStrip, m_innerEdgeOffsetIdx, 2 * m_numRingSections);
                    aDevice.DrawPrimitives(PrimitiveType.TriangleStrip, m_innerEdgeOffsetIdx + 2 * (m_numRingSections), 2 * m_ringOverlapSections - 2);
                }

                aDevice.SetVertexBuffer(null);
            }
        }

        /// <summary>
        /// Writes num outer/inner vertex pairs starting at startIdx. Pair i sits at
        /// s_circleVerts[i], so each section starts at angle zero. U is uvOffset + i·uvStep, and V
        /// is 1 on the outer vertex and 0 on the inner one. The caller sets colors, and num must
        /// not exceed 64.
        /// </summary>
        protected void UpdateSectionVerts(int startIdx, int num, float innerRadius, float outerRadius, float uvStep, float uvOffset)
        {
            for (int i = 0; i < num; ++i)
            {
                float u = uvOffset + (float)i * uvStep;
                
                //outer
                m_texVerts[startIdx + i * 2].Position.X = outerRadius * s_circleVerts[i].X;
                m_texVerts[startIdx + i * 2].Position.Y = outerRadius * s_circleVerts[i].Y;
                m_texVerts[startIdx + i * 2].TextureCoordinate.X = u;
                m_texVerts[startIdx + i * 2].TextureCoordinate.Y = 1.0f;

                //inner
                m_texVerts[startIdx + i * 2 + 1].TextureCoordinate.X = u;
                m_texVerts[startIdx + i * 2 + 1].TextureCoordinate.Y = 0.0f;
                m_texVerts[startIdx + i * 2 + 1].Position.X = innerRadius * s_circleVerts[i].X;
                m_texVerts[startIdx + i * 2 + 1].Position.Y = innerRadius * s_circleVerts[i].Y;
            }
        }

        /// <summary>
        /// Rebuilds every section from Size, Color, InnerRadius and FillColor, then uploads the
        /// array. Update clears m_vertsDirty after calling this; a direct call leaves the flag as
        /// it is.
        /// </summary>
        public void UpdateVerts()
        {
            Color c = Color;

            // U spans m_uvScaleX · 0.02 · π · Size.X around the ring, centered on zero; with
            // Size.X 100 and scale 1 the step is about 0.098 and U runs from about −3.14 to 3.14.
            float uvStepSize = m_uvScaleX * 2.0f * 0.01f * Size.X * (float)Math.PI / m_numRingSections;
            float uvStart = -0.5f * uvStepSize * m_numRingSections;

            if (m_edgeTexture != null)
            {
                // e.g. Size.X 100 and half width 0.8 give a ring from radius 49.2 to 50.8.
                float outer = (Size.X) * 0.5f + m_halfRingWidth;
                float inner = (Size.X) * 0.5f - m_halfRingWidth;

                UpdateSectionVerts(0, m_numRingSections, inner, outer, uvStepSize, uvStart);

                for (int i = 0; i < m_numRingSections; ++i)
                {
                    m_texVerts[i * 2].Color = c;
                    m_texVerts[i * 2 + 1].Color = c;
                }

                Color changeColor = c;
                // Each overlap pair drops alpha by a fifth of c.A, and RGB is scaled by the same
                // fraction, e.g. c.A 255 gives 255, 204, 153, 102, 51, 0.
                float alphaStep = c.A / 5.0f;

                // U continues where the full circle ended, so the overlap's texture lines up with
                // the seam it covers.
                uvStart = uvStart + (uvStepSize * m_numRingSections);
                int idx = 2 * m_numRingSections;

                UpdateSectionVerts(idx, m_ringOverlapSections, inner, outer, uvStepSize, uvStart);

                for (int i = 0; i < m_ringOverlapSections; ++i)
                {
                    changeColor.A = (byte)(c.A - i * alphaStep);
                    float mul = (float)changeColor.A / (float)c.A;

                    m_texVerts[idx + i * 2].Color = new Color(((float)c.R / 255) * mul, ((float)c.G / 255) * mul, ((float)c.B / 255) * mul, ((float)changeColor.A / 255));
                    m_texVerts[idx + i * 2 + 1].Color = new Color(((float)c.R / 255) * mul, ((float)c.G / 255) * mul, ((float)c.B / 255) * mul, ((float)changeColor.A / 255));
                }

                if (m_innerRadius > 0.0f)
                {
                    outer = m_innerRadius + m_halfRingWidth;
                    inner = m_innerRadius - m_halfRingWidth;

                    // Gives the same U density as the outer ring at m_uvScaleX 1, since 0.04·r
                    // equals 0.02·diameter; m_uvScaleX is not applied here.
                    uvStepSize = 0.04f * m_innerRadius * (float)Math.PI / m_numRingSections;
                    uvStart = -0.5f * uvStepSize * m_numRingSections;

                    idx = m_innerEdgeOffsetIdx;

                    UpdateSectionVerts(idx, m_numRingSections, inner, outer, uvStepSize, uvStart);
                    for (int i = 0; i < m_numRingSections; ++i)
                    {
                        m_texVerts[idx + i * 2].Color = c;
                        m_texVerts[idx + i * 2 + 1].Color = c;
                    }

                    uvStart = uvStart + (uvStepSize * m_numRingSections);
                    idx = m_innerEdgeOffsetIdx + 2 * m_numRingSections;

                    UpdateSectionVerts(idx, m_ringOverlapSections, inner, outer, uvStepSize, uvStart);

                    for (int i = 0; i < m_ringOverlapSections; ++i)
                    {
                        // RGB here is scaled by the faded alpha over 255, not over c.A as in the
                        // outer overlap; the two agree when c.A is 255.
                        changeColor.A = (byte)(c.A - i * alphaStep);
                        float alpha = changeColor.A / 255.0f;
                        m_texVerts[idx + i * 2].Color = new Color(((float)c.R / 255) * alpha, ((float)c.G / 255) * alpha, ((float)c.B / 255) * alpha, ((float)changeColor.A / 255));
                        m_texVerts[idx + i * 2 + 1].Color = new Color(((float)c.R / 255) * alpha, ((float)c.G / 255) * alpha, ((float)c.B / 255) * alpha, ((float)changeColor.A / 255));
                    }
                }
            }

            // Fill vertices are written only if FillColor has alpha and a fill texture exists.
            if (FillColor.A > 0 && m_fillTexture != null)
            {
                // Handle donut separately
                uvStepSize = m_uvScaleX * 2.0f * 0.01f * Size.X * (float)Math.PI / m_numFillSections;
                uvStart = -0.5f * uvStepSize * m_numFillSections;
                float outer = 0.5f * Size.X;
                float inner = m_innerRadius;

                // Modify tex co-ords so that fill texture is displayed 2x bigger, twice
                const float uvScale = 20.0f;
                // Texture coordinates are the circle direction times Size.X/20 on the outer edge
                // and times inner/20 on the inner edge, e.g. Size.X 100 and InnerRadius 10 give UV
                // radii 5 and 0.5.
                float itUVScale = Size.X / uvScale;
                float itUVScaleInner = inner/ uvScale;
                
                int i = 0;
                int idx = 0;
                // Integer step through the 64 circle directions, e.g. 64 / 16 = 4.
                int delta = m_numRingSections / m_numFillSections;
                for (; i < m_numFillSections; ++i, idx++)
                {
                    int j = delta * i; 
                    {
                        int vertIdx = 2 * idx + m_donutOffsetIdx;

                        m_texVerts[vertIdx].Position.X = outer * s_circleVerts[j].X;
                        m_texVerts[vertIdx].Position.Y = outer * s_circleVerts[j].Y;
                        m_texVerts[vertIdx].Color = c;

                        // U - texture scaled 2x larger and 'crs' s_circleVerts for X/Y
                        m_texVerts[vertIdx].TextureCoordinate.X = itUVScale * s_circleVerts[j].X;
                        m_texVerts[vertIdx].TextureCoordinate.Y = itUVScale * s_circleVerts[j].Y;

                        //inner
                        m_texVerts[vertIdx + 1].Position.X = inner * s_circleVerts[j].X;
                        m_texVerts[vertIdx + 1].Position.Y = inner * s_circleVerts[j].Y;
                        m_texVerts[vertIdx + 1].Color = c;

                        // U - texture scaled 2x larger and 'crs' s_circleVerts for X/Y
                        m_texVerts[vertIdx + 1].TextureCoordinate.X = itUVScaleInner * s_circleVerts[j].X;
                        m_texVerts[vertIdx + 1].TextureCoordinate.Y = itUVScaleInner * s_circleVerts[j].Y;
                    }
                }

                // A final pair repeats direction 0 so the strip closes the circle.
                int overlapIdx = m_donutOffsetIdx + 2 * (m_numFillSections);

                m_texVerts[overlapIdx].Position.X = outer * s_circleVerts[0].X;
                m_texVerts[overlapIdx].Position.Y = outer * s_circleVerts[0].Y;
                m_texVerts[overlapIdx].Color = c;

                // U - texture scaled 2x larger and 'crs' s_circleVerts for X/Y
                m_texVerts[overlapIdx].TextureCoordinate.X = itUVScale * s_circleVerts[0].X;
                m_texVerts[overlapIdx].TextureCoordinate.Y = itUVScale * s_circleVerts[0].Y;

                //inner
                m_texVerts[overlapIdx + 1].Position.X = inner * s_circleVerts[0].X;
                m_texVerts[overlapIdx + 1].Position.Y = inner * s_circleVerts[0].Y;
                m_texVerts[overlapIdx + 1].Color = c;

                // U - texture scaled 2x larger and 'crs' s_circleVerts for X/Y
                m_texVerts[overlapIdx + 1].TextureCoordinate.X = itUVScaleInner * s_circleVerts[0].X;
                m_texVerts[overlapIdx + 1].TextureCoordinate.Y = itUVScaleInner * s_circleVerts[0].Y;
            } 

            // Uploads the full array, including sections this call did not rewrite.
            m_vertBuf.SetData(m_texVerts);
        }

        /// <summary>
        /// Textures from LoadContent are only dereferenced, while the vertex buffer and effect are
        /// disposed if still live and then nulled.
        /// </summary>
        public override void  Dispose()
        {
            base.Dispose();

            m_edgeTexture = null;
            m_fillTexture = null;

            if (m_vertBuf != null && !m_vertBuf.IsDisposed)
            {
                m_vertBuf.Dispose();
                m_vertBuf = null;
            }

            if(m_effect != null)
            {
                m_effect.Texture = null;
                if(!m_effect.IsDisposed)
                {
                    m_effect.Dispose();
                }
                m_effect = null;
            }
        }
    }
}
