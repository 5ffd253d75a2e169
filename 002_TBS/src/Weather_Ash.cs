/*
 * Animates 80 drifting ash particles around the current map page. The sprites are static and are
 * created once by the first constructor. Each instance keeps its own Particle state, pairing
 * particle i with sprite i. Update counts down each inactive particle's delay, then spawns it with
 * one of three animation variants, accelerates it up or down, and retires it once it passes the
 * page bounds plus margins. Render draws the active particles, opening and flushing a render batch
 * only when none is already open.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Util;

// Implementation of a lava weather type
namespace TBS
{
    public class Weather_Ash : Weather
    {
        private static readonly int NUM_ASHES = 80;
        /// <summary>
        /// Margins added beyond the page edges when choosing retire and spawn positions.
        /// </summary>
        private static readonly float WORLD_THRESHOLD_X = 30f;
        private static readonly float WORLD_THRESHOLD_Y = 10f;

        /// <summary>
        /// Sprite i holds the animation state that Update reads to tell rising particles from
        /// falling ones.
        /// </summary>
        private static Sprite[] s_sprites = new Sprite[NUM_ASHES];
        private static bool s_bInit = false;

        private Particle[] m_ashes = new Particle[NUM_ASHES];

        public Weather_Ash() : base()
        {
            if (!s_bInit)
            {
                // can't batch sprites so we need to have multiple ones...
                for (int i = 0; i < NUM_ASHES; ++i)
                {
                    s_sprites[i] = AngelXNA.Actors.Sprite.GetCachedSprite("Anims\\Weather\\Lava_Ash.ase", true);
                    // Actor is set only here, so the shared sprites stay tied to the instance that
                    // created them.
                    s_sprites[i].Actor = this;
                }

                s_bInit = true;
            }

            for (int i = 0; i < NUM_ASHES; ++i)
            {
                m_ashes[i] = new Particle();
                // Delays are staggered so particles appear gradually: particle 10 waits 7 seconds
                // plus RandomFloat(5).
                m_ashes[i].m_delay = MathUtil.RandomFloat(i * 0.5f) + 0.7f * i;
            }
        }

        public override void Update(GameTime aTime)
        {
            // With no page loaded, nothing moves or spawns this frame.
            if (Map.Instance.CurrentPage == null)
            {
                return;
            }

            Vector2 size = Map.Instance.CurrentPage.Size;
            Vector2 pos = Map.Instance.CurrentPage.Position;
            float seconds = (float)aTime.ElapsedGameTime.TotalSeconds;

            // For a page centred at (0,0) with size (40,20), castX is 50, pokeY is -20 and floatY
            // is 20.
            float castX = pos.X + size.X * 0.5f + WORLD_THRESHOLD_X;
            float pokeY = pos.Y - size.Y * 0.5f - WORLD_THRESHOLD_Y;
            float floatY = pos.Y + size.Y * 0.5f + WORLD_THRESHOLD_Y;

            for (int i = 0; i < NUM_ASHES; ++i)
            {
                // Animation 2 is only started by the rising spawn branch (method 1), so it marks
                // particles that float up.
                bool bIsUp = s_sprites[i].CurrentAnimIndex == 2;
                if (m_ashes[i].m_bActive)
                {
                    // Velocity accumulates every frame, so rising particles speed up upward and
                    // all others speed up downward.
                    if (bIsUp)
                        m_ashes[i].m_vel += seconds * (MathUtil.RandomFloat(3.0f) + 2.0f) * Vector2.UnitY;
                    else
                        m_ashes[i].m_vel += seconds * -(MathUtil.RandomFloat(2.0f) + 1.0f) * Vector2.UnitY;

                    m_ashes[i].m_pos += m_ashes[i].m_vel * seconds;
                    s_sprites[i].AdvanceAnim(seconds * m_ashes[i].m_timeScale);

                    // Because && binds tighter than ||, a particle retires when it rises past
                    // floatY, falls past pokeY, or moves right of castX. The left edge is not
                    // tested because every spawn velocity has a positive X.
                    if (bIsUp && m_ashes[i].m_pos.Y > floatY ||
                        !bIsUp && m_ashes[i].m_pos.Y < pokeY ||
                        m_ashes[i].m_pos.X > castX)
                    {
                        m_ashes[i].m_bActive = false;
                        // The next spawn waits 1 second plus RandomFloat(2.5).
                        m_ashes[i].m_delay = MathUtil.RandomFloat(2.5f) + 1.0f;
                        s_sprites[i].Stop();
                    }
                }
                else
                {
                    if (m_ashes[i].m_delay > 0)
                    {
                        m_ashes[i].m_delay -= seconds;
                    }
                    else
                    {
                        // Extends the spawn range to the left of the page by 0.65 of the page
                        // height, so particles moving right can drift in from off-page.
                        float deltaX = size.Y * 0.65f;

                        // Falling particles spawn above the higher of the camera-based value and
                        // the page's top edge.
                        float rocketY =  Math.Max(World.Instance.Camera.Position.Y + World.Instance.Camera.GetWorldDimensions().Y,
                                        pos.Y + size.Y * 0.5f);

                        // Values 0 and 1 select the two special variants; any other value takes
                        // the default branch.
                        int method = MathUtil.RandomInt(0, 10);

                        if (method == 0)
                        {
                            s_sprites[i].PlayAnimNoBlend(1, true);

                            m_ashes[i].m_pos = new Vector2(MathUtil.RandomFloat(size.X + deltaX) + pos.X - size.X * 0.5f - deltaX,
                                                               rocketY + WORLD_THRESHOLD_Y);
                            m_ashes[i].m_vel = new Vector2(MathUtil.RandomFloat(8.0f) + 10f, 0f);
                            m_ashes[i].m_scale = Vector2.One * (MathUtil.RandomFloat(0.375f) + 0.75f);
                        }
                        else if (method == 1)
                        {
                            s_sprites[i].PlayAnimNoBlend(2, true);

                            // Rising particles instead start near the lower of the camera-based
                            // value and the page's bottom edge, with an initial upward velocity of
                            // 5 to 10.
                            rocketY = Math.Min(World.Instance.Camera.Position.Y - World.Instance.Camera.GetWorldDimensions().Y,
                                                pos.Y - size.Y * 0.5f);

                            m_ashes[i].m_pos = new Vector2(MathUtil.RandomFloat(size.X + deltaX) + pos.X - size.X * 0.5f - deltaX,
                                                               rocketY + WORLD_THRESHOLD_Y);
                            m_ashes[i].m_vel = new Vector2(MathUtil.RandomFloat(8.0f) + 10f, MathUtil.RandomFloat(5.0f) + 5.0f);
                            m_ashes[i].m_scale = Vector2.One * (MathUtil.RandomFloat(0.375f) + 0.75f);
                        }
                        else
                        {
                            // The default variant moves slower horizontally (6 to 8) and is drawn
                            // smaller (scale 0.25 to 0.75).
                            s_sprites[i].PlayAnimNoBlend(0, true);

                            m_ashes[i].m_pos = new Vector2(MathUtil.RandomFloat(size.X + deltaX) + pos.X - size.X * 0.5f - deltaX,
                                                               rocketY + WORLD_THRESHOLD_Y);
                            m_ashes[i].m_vel = new Vector2(MathUtil.RandomFloat(2.0f) + 6f, 0f);
                            m_ashes[i].m_scale = Vector2.One * (.25f + (MathUtil.RandomFloat(.5f)));
                        }

                        // A per-particle animation speed between 0.5 and 1.5 times normal.
                        m_ashes[i].m_timeScale = 0.5f + MathUtil.RandomFloat(1.0f);
                        m_ashes[i].m_bActive = true;
                    }
                }
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // When the caller already has a batch open, it is reused; otherwise sprite 0's
            // animation starts one for every sprite, since all sprites come from the same file.
            bool bWasRenderBatchActive = World.Instance.IsRenderBatchActive;
            if (!bWasRenderBatchActive)
            {
                World.Instance.IsRenderBatchActive = true;
                s_sprites[0].GetCurrentAnim().StartBatch(aCamera);
            }

            for (int i = 0; i < NUM_ASHES; ++i)
            {
                if (m_ashes[i].m_bActive)
                {
                    s_sprites[i].Size = m_ashes[i].m_scale;
                    s_sprites[i].Render(aCamera, aDevice, m_ashes[i].m_pos);
                }
            }

            if (!bWasRenderBatchActive)
            {
                // The batch is flushed and closed only when this method opened it.
                World.Instance.RenderStateManager.FlushState();
                World.Instance.IsRenderBatchActive = false;
            }
        }
    }
}
