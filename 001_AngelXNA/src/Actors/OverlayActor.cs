/*
 * Draws a sprite as a tiled, scrolling textured quad that sits over the scene. Update runs a
 * one-time check on its first call and may register certain sprites with OverlayMunger. After
 * that, each Update decides visibility from the PerformanceManager requirements and a shared
 * per-class count of eligible overlays, advances the scroll offset, and rewrites the vertex
 * texture coordinates. Render loads the two static blend shaders on first use. It then draws
 * either a 2x2 vertex grid through BasicEffect or a shader, or a single rectangle through
 * RenderStateManager. The static state, which includes the shader table, the overlay count and
 * cap, and the munger switch, is shared by every OverlayActor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Polenter.Serialization;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using AngelXNA.Util;

namespace AngelXNA.Actors
{
	[APTExport]
	[APTCategory("FX")]
	[APTSizeConstrainProportion(false)]
	public class OverlayActor : Actor
	{
        private float m_frameDelay = 0.5f;
        [Category("Animation")]
        public float FrameDelay
        {
            get { return m_frameDelay; }
            set { m_frameDelay = value; }
        }

        /// <summary>
        /// These set how many times the texture repeats across the quad on each axis. They scale
        /// the texture coordinates in Update and UpdateVerts, and the source rectangle size in
        /// RenderAnimatedTexture.
        /// </summary>
        private float m_tileSideX = 1f;
        private float m_tileSideY = 1f;

        public enum BlendType { Multiply, SoftLight, Normal}

        /// <summary>
        /// The array is indexed by the BlendType value, so slot 0 holds Multiply and slot 1 holds
        /// SoftLight. Normal (value 2) has no slot, and every lookup is guarded by a Blend !=
        /// Normal check.
        /// </summary>
        private static Effect[] s_effects = new Effect[2];
        private static bool s_bInitEffects = false;

		Actor.SpriteAnimationType m_animType;
        

        /// <summary>
        /// Each overlay with LowPerfEligible set takes the current s_overlayCount as its ID when
        /// added to the world. Under reduced-overlay requirements, only IDs below s_maxOverlays
        /// stay visible. int.MaxValue marks an overlay with no ID, which always fails that test.
        /// </summary>
        private static int s_maxOverlays = 1;
        private static int s_overlayCount = 0;
        private int m_overlayID = int.MaxValue;
        /// <summary>
        /// This must be set before AddedToWorld, because UpdateID reads it only then. Removal reads
        /// it again to decide whether to decrement the shared count.
        /// </summary>
        [XmlIgnore, ExcludeFromSerialization, Browsable(false)]
        public bool LowPerfEligible = false;

		[Category("Animation")]
		public Actor.SpriteAnimationType AnimType
		{
			get { return m_animType; }
			set { m_animType = value; }
		}
        public override string Sprite
        {
            get
            {
                return base.Sprite;
            }
            set
            {
                base.Sprite = value;
                if(value != null)
                {
                    int trash = value.Length;
                }
            }
        }

        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
                // The world matrix holds only a translation to the actor's position. UpdateVerts
                // centres the vertex positions on the origin.
                m_worldXform = Matrix.CreateTranslation(Position.X, Position.Y, 0);
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public Microsoft.Xna.Framework.Vector2 TextureAnimSplitVal
        {
            get { return m_texAnimSplitVal; }
        }

        [XmlIgnore]
        [ExcludeFromSerialization]
        [Browsable(false)]
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Sets are ignored in the editor, so an overlay there keeps whatever enabled state
                // the base class gives it.
                if(!World.Instance.IsEditor)
                {
                    base.Enabled = value;
                }
            }
        }

        [Category("Animation")]
        public float TileSide
        {
            // Write-only shorthand that sets the same repeat count on both axes.
            set
            {
                m_tileSideX = value;
                m_tileSideY = value;
            }
        }
        public float TileSideX
        {
            get { return m_tileSideX; }
            set { m_tileSideX = value; }
        }
        public float TileSideY
        {
            get { return m_tileSideY; }
            set { m_tileSideY = value; }
        }

        Microsoft.Xna.Framework.Vector2 m_texAnimSpeed;
        [Category("Animation")]
        public Microsoft.Xna.Framework.Vector2 TextureAnimSpeed
        {
            get { return m_texAnimSpeed; }
            set { m_texAnimSpeed = value; }
        }

        /// <summary>
        /// Changes the visibility cap for later Updates. It also re-syncs OverlayMunger's Enabled
        /// and Visible flags with the current FULL_SUPPORT requirement.
        /// </summary>
        public static void SetMaxOverlays(int num)
        {
            s_maxOverlays = num;
            
            OverlayMunger.Instance.Enabled = AngelXNA.Infrastructure.PerformanceManager.Instance.Requires(RenderReqs.FULL_SUPPORT);
            OverlayMunger.Instance.Visible = AngelXNA.Infrastructure.PerformanceManager.Instance.Requires(RenderReqs.FULL_SUPPORT);
        }

        public override Vector2 Size { 
            get{ return base.Size; } 
            // Marking the vertices dirty makes the next Update rebuild their positions for the new
            // size through UpdateVerts.
            set { base.Size = value; m_bVertsDirty = true;} 
        }
        
        //Verts
        private VertexPositionColorTexture[] m_verts;
        private short[] m_indices;
        /// <summary>
        /// With a 2x2 grid the quad has 4 vertices and one cell made of two triangles.
        /// </summary>
        private int m_vertsX = 2;
        private int m_vertsY = 2;
        public int VertsX { get { return m_vertsX; } set {} }
        public int VertsY { get { return m_vertsY; } set {} }
        private bool m_bVertsDirty = true;

        /// <summary>
        /// ToggleMunger flips this flag. When it is false, Render draws the actor even while
        /// m_bRender is false.
        /// </summary>
        public static bool s_useMunger = true;
        private static bool s_useVerts = true;

        [Description("Z depth value for the object. 0 is no parallax - the object's depth matches the scene. Positive values are \"above\" or \"on top of\" the scene, negative values are behind.")]
        public float ParallaxDepth { get; set; }

        /// <summary>
        /// Used as the World matrix for BasicEffect, and as the first factor of MatrixTransform for
        /// the blend shaders.
        /// </summary>
        protected Matrix m_worldXform;
        protected BasicEffect m_basicEffect;
        private bool m_bInit = false;
        /// <summary>
        /// When false and s_useMunger is set, Render skips this actor and Update skips refreshing
        /// its texture coordinates.
        /// </summary>
        private bool m_bRender = true;

        BlendState m_customBlend = new BlendState() { AlphaDestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.InverseSourceAlpha, AlphaSourceBlend = Microsoft.Xna.Framework.Graphics.Blend.One, AlphaBlendFunction = BlendFunction.Add, ColorDestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.Zero, ColorSourceBlend = Microsoft.Xna.Framework.Graphics.Blend.DestinationColor, ColorBlendFunction = BlendFunction.Add };

        /// <summary>
        /// The arrays are sized from the grid: 2*2 = 4 vertices, and 2*1*1*3 = 6 indices for two
        /// triangles. The BasicEffect is created while holding a lock on the shared GraphicsDevice.
        /// </summary>
        public OverlayActor()
        {
            m_verts = new VertexPositionColorTexture[m_vertsX * m_vertsY];
            m_indices = new short[2 * (m_vertsX - 1) * (m_vertsY - 1) * 3];

            lock (World.Instance.GraphicsDevice)
            {
                m_basicEffect = new BasicEffect(World.Instance.GraphicsDevice);
                m_basicEffect.VertexColorEnabled = false;
                m_basicEffect.TextureEnabled = true;
            }
        }

        /// <summary>
        /// Nulling the effect after disposing it makes a later RenderVerts with Normal blend return
        /// early.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if(m_basicEffect != null)
            {
                m_basicEffect.Dispose();
                m_basicEffect = null;
            }
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();
            UpdateID();
        }

        /// <summary>
        /// Hands out sequential IDs 0, 1, 2 and so on. For example, with the cap at 1, the first
        /// eligible overlay added gets ID 0 and can show, while the second gets ID 1 and is hidden
        /// under reduced-overlay requirements.
        /// </summary>
        public void UpdateID()
        {
            if(LowPerfEligible)
            {
                m_overlayID = OverlayActor.s_overlayCount;
                ++OverlayActor.s_overlayCount;
            }
        }
        /// <summary>
        /// Removal decrements the shared count and clears this actor's ID. The IDs already held by
        /// other overlays are not renumbered.
        /// </summary>
        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            if(LowPerfEligible)
            {
                m_overlayID = int.MaxValue;
                --OverlayActor.s_overlayCount;
            }
            OverlayMunger.Instance.Remove(this);

            if (Blend == BlendType.Normal)
            {
                if (m_basicEffect != null)
                {
                    m_basicEffect.Texture = null;
                }
            }
            else
            {
                Effect effect = s_effects[(int)Blend];
            }
        }


        /// <summary>
        /// Stores the given value directly as the render flag, so passing true lets this actor draw
        /// itself.
        /// </summary>
        public void OverlayMungerDisabled(bool value)
        {
            m_bRender = value;
        }

        public static void ToggleMunger()
        {
            s_useMunger = !s_useMunger;
        }

        public override void Update(GameTime aTime)
        {
            // This block runs once, on the first Update. Registration is attempted only outside
            // the editor, for a non-empty sprite with Normal blend whose name contains one of the
            // listed substrings.
            if(!m_bInit)
            {
                if (!World.Instance.IsEditor)
                {
                    if(!string.IsNullOrEmpty(Sprite) && Blend == BlendType.Normal)
                    {
                        if (Sprite.Contains("rain") || Sprite.Contains("CLOUDS") || Sprite.Contains("thick_fog_2") || Sprite.Contains("snow_overlay"))
                        {
                            RenderLayer zeroLayer = World.Instance.GetLayer("Base");
                            // Registration also requires that a layer named "Base" exists and has
                            // a lower DrawOrder than this actor.
                            if (zeroLayer != null && zeroLayer.DrawOrder < DrawOrder)
                            {
                                OverlayMunger.Instance.Add(this);
                                // When FULL_SUPPORT is required, the munger is enabled and
                                // visible, and this actor stops drawing itself. Without
                                // FULL_SUPPORT, the munger is turned off and the actor keeps
                                // drawing.
                                m_bRender = !AngelXNA.Infrastructure.PerformanceManager.Instance.Requires(RenderReqs.FULL_SUPPORT);
                                OverlayMunger.Instance.Enabled = AngelXNA.Infrastructure.PerformanceManager.Instance.Requires(RenderReqs.FULL_SUPPORT);
                                OverlayMunger.Instance.Visible = AngelXNA.Infrastructure.PerformanceManager.Instance.Requires(RenderReqs.FULL_SUPPORT);
                            }
                        }
                    }
                }
                m_bInit = true;
            }

			// Under MIN_OVERLAYS or ZERO_OVERLAYS, only eligible overlays whose ID is below the
			// cap stay visible. A hidden overlay returns before its scroll offset advances, so its
			// animation pauses.
			if(AngelXNA.Infrastructure.PerformanceManager.Instance.Requires(AngelXNA.Infrastructure.RenderReqs.MIN_OVERLAYS) ||
				AngelXNA.Infrastructure.PerformanceManager.Instance.Requires(AngelXNA.Infrastructure.RenderReqs.ZERO_OVERLAYS))
			{
				if(!LowPerfEligible || (m_overlayID >= s_maxOverlays))
				{
					this.Visible = false;
					return;
				}
				else
				{
					this.Visible = true;
				}
			}
			else
			{
				this.Visible = true;
			}

            base.Update(aTime);

            // The scroll offset advances even when the vertex path is off or the actor is not
            // rendering itself. RenderAnimatedTexture reads the same offset.
            UpdateTextureAnimSplit((float)aTime.ElapsedGameTime.TotalSeconds);

            if (!s_useVerts)
            {
                return;
            }

            if(!m_bRender)
            {
                return;
            }

            // Positions are rebuilt only after a size change. The loop below rewrites just the
            // texture coordinates every frame.
            if (m_bVertsDirty)
            {
                UpdateVerts();
                m_bVertsDirty = false;
            }

            // Example: with TileSideX 1 and 2 columns, sx is 1. With a split of 1 and Size.X of 4,
            // the offset is 1*(1-0.25) = 0.75, giving U = 0.75 and 1.75. The wrap sampler repeats
            // the texture beyond 1.
            float sx = m_tileSideX / (m_vertsX - 1);
            float sy = m_tileSideY / (m_vertsY - 1);

            for (int y = 0; y < m_vertsY; ++y)
            {
                for (int x = 0; x < m_vertsX; ++x)
                {
                    int index = m_vertsX * y + x;
                    m_verts[index].TextureCoordinate.X = x * sx + m_tileSideX * (1f - (m_texAnimSplitVal.X / Size.X));
                    m_verts[index].TextureCoordinate.Y = y * sy + m_tileSideY * (1f - (m_texAnimSplitVal.Y / Size.Y));
                }
            }
        }

        private Microsoft.Xna.Framework.Vector2 m_texAnimSplitVal = Microsoft.Xna.Framework.Vector2.Zero;
        /// <summary>
        /// Example: with a speed of (2,0), dt 0.5, Size.X 4 and a split of 3.5, the split becomes
        /// 4.5, which is wrapped back to 0.5. Each axis is wrapped by one Size per call only, so it
        /// stays in range only while the per-frame step is below Size.
        /// </summary>
        private void UpdateTextureAnimSplit(float dt)
        {
            if(m_texAnimSpeed == Microsoft.Xna.Framework.Vector2.Zero)
            {
                return;
            }
            m_texAnimSplitVal += m_texAnimSpeed * dt;


            if(m_texAnimSplitVal.X > Size.X)
            {
                m_texAnimSplitVal.X -= Size.X;
            }
            else if(m_texAnimSplitVal.X < 0)
            {
                m_texAnimSplitVal.X += Size.X;
            }

            if (m_texAnimSplitVal.Y > Size.Y)
            {
                m_texAnimSplitVal.Y -= Size.Y;
            }
            else if (m_texAnimSplitVal.Y < 0)
            {
                m_texAnimSplitVal.Y += Size.Y;
            }
        }

        private void UpdateVerts()
        {
            // The grid starts at the top-left corner of a quad centred on the origin. Rows go
            // downward as y grows, so vertex 0 is top-left, 1 top-right, 2 bottom-left and 3
            // bottom-right.
            Vector2 corner = new Vector2(-0.5f * Size.X, 0.5f * Size.Y);

            float sx = Size.X / (m_vertsX - 1);
            float sy = Size.Y / (m_vertsY - 1);

            float tx = m_tileSideX / (m_vertsX - 1);
            float ty = m_tileSideY / (m_vertsY - 1);

            for (int y = 0; y < m_vertsY; ++y)
            {
                for (int x = 0; x < m_vertsX; ++x)
                {
                    int index = m_vertsX * y + x;
                    m_verts[index].Position.X = corner.X + x * sx;
                    m_verts[index].Position.Y = corner.Y - y * sy;
                    m_verts[index].TextureCoordinate.X = x * tx + m_tileSideX * (1f - (m_texAnimSplitVal.X / Size.X));
                    m_verts[index].TextureCoordinate.Y = y * ty + m_tileSideY * (1f - (m_texAnimSplitVal.Y / Size.Y));
                    m_verts[index].Color = Color;
                }
            }

            // Each cell writes 6 indices at offset 6*cell. For the single cell of a 2x2 grid these
            // are 0,2,1 and 1,2,3, a clockwise pair that survives CullClockwise. The short casts
            // limit the grid to 32767 vertices.
            for (short y = 0; y < m_vertsY-1; ++y)
            {
                for (short x = 0; x < m_vertsX-1; ++x)
                {
                    int index = 6 * ((m_vertsX - 1) * y + x);
                    m_indices[index + 0] = (short)(m_vertsX *   y    + x    );
                    m_indices[index + 1] = (short)(m_vertsX * (y+1)  + x    );
                    m_indices[index + 2] = (short)(m_vertsX *   y    + x + 1);
                    m_indices[index + 3] = (short)(m_vertsX *   y    + x + 1);
                    m_indices[index + 4] = (short)(m_vertsX * (y+1)  + x    );
                    m_indices[index + 5] = (short)(m_vertsX * (y+1)  + x + 1);
                    
                }
            }
        }

        /// <summary>
        /// Loads both blend shaders into their BlendType slots and sets the static flag, so the
        /// loading happens once for all overlays.
        /// </summary>
        private static void InitEffects()
        {
            s_effects[(int)AngelXNA.Actors.OverlayActor.BlendType.SoftLight] = World.Instance.LoadContent<Effect>("Shaders/Blend_SoftLight");
            s_effects[(int)AngelXNA.Actors.OverlayActor.BlendType.Multiply] = World.Instance.LoadContent<Effect>("Shaders/Blend_Multiply");
            s_bInitEffects = true;
        }

        [Category("Actor")]
        public BlendType Blend
        {
            get;
            set;
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (!s_bInitEffects)
            {
                InitEffects();
            }

            // An actor handed to the munger draws nothing here unless ToggleMunger has cleared
            // s_useMunger.
            if(!m_bRender && s_useMunger)
            {
                return;
            }

            if(s_useVerts)
            {
                RenderVerts(aCamera, aDevice);

            }
            else
            {
                RenderAnimatedTexture(aCamera, aDevice, GetCurrentSprite());
            }

        }


        private void RenderVerts(Camera aCamera, GraphicsDevice aDevice)
        {
            // The pending batched state is flushed first, because the device states below are set
            // directly rather than through RenderStateManager.
            World.Instance.RenderStateManager.FlushState();

            aDevice.RasterizerState = RasterizerState.CullClockwise;
            aDevice.DepthStencilState = DepthStencilState.None;
            aDevice.BlendState = BlendState.AlphaBlend;
            
            Texture2D tex = GetCurrentSprite();
            

            // DrawUtil.GetCam supplies the camera for ParallaxDepth. A null camera skips drawing.
            Camera cam = AngelXNA.Util.DrawUtil.GetCam(ParallaxDepth, aCamera);
            if(cam == null)
            {
                return;
            }

            EffectPass curPass = null;
            // Normal blend uses this actor's own BasicEffect, with its alpha taken from Color.A.
            // The other blend modes use the shared static shader, pass it the combined
            // world-view-projection matrix, and bind the texture to slot 0 directly.
            if(Blend == BlendType.Normal)
            {
                if (m_basicEffect == null || m_basicEffect.CurrentTechnique == null)
                {
                    return;
                }
                m_basicEffect.View = cam.View;
                m_basicEffect.Projection = cam.Projection;
                m_basicEffect.VertexColorEnabled = false;
                m_basicEffect.TextureEnabled = true;
                m_basicEffect.Alpha = Color.A / 255f;
                m_basicEffect.World = m_worldXform;
                curPass = m_basicEffect.CurrentTechnique.Passes[0];
                m_basicEffect.Texture = tex;
            }
            else
            {
                Effect effect = s_effects[(int)Blend];
                if (effect == null)
                {
                    return;
                }
                effect.Parameters["MatrixTransform"].SetValue(m_worldXform * cam.View * cam.Projection);
                curPass = effect.CurrentTechnique.Passes[0];
                aDevice.Textures[0] = tex;
            }

            // Slots 1 to 3 are cleared so that textures left bound by earlier draws are not
            // sampled with this pass.
            aDevice.Textures[1] = null;
            aDevice.Textures[2] = null;
            aDevice.Textures[3] = null;
            // The wrap mode lets texture coordinates above 1 repeat the texture, which is how the
            // tiling and scrolling show.
            aDevice.SamplerStates[0] = SamplerState.AnisotropicWrap;

            curPass.Apply();
            // m_indices.Length/3 gives the triangle count, which is 2 for the 2x2 grid.
            aDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, m_verts, 0, m_verts.Length, m_indices, 0, m_indices.Length / 3, VertexPositionColorTexture.VertexDeclaration);
        }

        /// <summary>
        /// This path draws one screen-space rectangle and applies Rotation about the centre of the
        /// source rectangle. A fully transparent Color draws nothing.
        /// </summary>
        private void RenderAnimatedTexture(Camera aCamera, GraphicsDevice aDevice, Texture2D tex)
        {
            Color col = Color;
            if(col.A == 0)
            {
                return;
            }

            Effect effect = null;
            if(Blend != BlendType.Normal)
            {
                effect = s_effects[(int)Blend];
                if(effect == null)
                {
                    return;
                }
            }

            int width = (int)(tex.Width * m_tileSideX);
            int height = (int)(tex.Height * m_tileSideY);

            // Example: a 256-pixel-wide texture with TileSideX 2 gives a source width of 512. A
            // split of 1 with Size.X of 4 then starts the source at x = 512*0.75 = 384.
            Rectangle source = new Rectangle((int)(width * (1f - (m_texAnimSplitVal.X / Size.X))), (int)(height * (1f - (m_texAnimSplitVal.Y / Size.Y))), width, height);

            Camera cam = AngelXNA.Util.DrawUtil.GetCam(ParallaxDepth, aCamera);
            if(cam == null)
            {
                return;
            }

            Vector2 worldPos = cam.WorldToScreen(Position);
            Vector2 worldSize = cam.WorldSizeToScreenSize(Size);

            //overlays are a special case...
            Color drawColor;
            {
                // The RGB channels are multiplied by alpha to match the AlphaBlend state. For
                // example, Color (255,0,0,128) gives roughly (0.5,0,0,0.5).
                float alpha = (float)Color.A / 255f;
                drawColor = new Color((alpha * Color.R / 255f), (alpha * Color.G / 255f), (alpha * Color.B / 255f), alpha);
            }
            Rectangle dest = new Rectangle((int)worldPos.X, (int)worldPos.Y, (int)worldSize.X, (int)worldSize.Y);
            World.Instance.RenderStateManager.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.AnisotropicWrap, DepthStencilState.None, RasterizerState.CullNone);

            // Each pass of the blend shader is applied and then draws the rectangle once.
            if (Blend != BlendType.Normal)
            {
                for (int i = 0; i < effect.CurrentTechnique.Passes.Count; ++i)
                {
                    effect.CurrentTechnique.Passes[i].Apply();
                    World.Instance.RenderStateManager.Draw(tex, dest, source, drawColor, MathHelper.ToRadians(Rotation), new Vector2(width / 2, height / 2), SpriteEffects.None, 0f);
                }
            }
            else
            {
                World.Instance.RenderStateManager.Draw(tex, dest, source, drawColor, MathHelper.ToRadians(Rotation), new Vector2(width / 2, height / 2), SpriteEffects.None, 0f);
            }

        }


        /// <summary>
        /// Picking tests only whether the point, converted to world coordinates, falls inside the
        /// bounding box. Texture pixels are not checked.
        /// </summary>
        public override bool PickByPixel(int x, int y)
        {
            Vector2 wp = World.Instance.Camera.ScreenToWorld(x, y);
            return BoundingBox.Contains(wp);
        }
	}
}
