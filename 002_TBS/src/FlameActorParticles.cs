/*
 * Draws haunt glows per team. Eight shared particle systems, one per team index, are built once in
 * StartGame, and a flag marks which teams are in use. A single FlameUpdater actor keeps the shared
 * effect's camera matrices current and updates the particle systems of active teams. Each
 * FlameActorParticles instance marks its team active when constructed and, at render time, draws
 * that team's particle sprite texture once through the shared BasicEffect at its own position and
 * size. EndGame clears the active flags but keeps the systems and the effect for the next game.
 */
#region Using
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Util;
using Color = Microsoft.Xna.Framework.Color;
using PointLocal = System.Drawing.Point;
using RectangleLocal = System.Drawing.Rectangle;
using BoxLocal = AngelXNA.Infrastructure.BoundingBox2D;
#endregion


namespace TBS
{
    public class FlameActorParticles : Actor
    {
        #region Static Members
        /// <summary>
        /// Indexed by the integer value of TeamColor; shared by every instance of the same team.
        /// </summary>
        static ParticleActor[] s_teamHauntParticleFX;

        /// <summary>
        /// Same indexing as the particle array; the updater advances only the systems whose flag is
        /// set.
        /// </summary>
        static bool[] s_activeTeams;
        static FlameUpdater s_flameUpdater;
        static BasicEffect s_effect;
        #endregion

        #region Static Methods
        public static void StartGame()
        {
            // The particle systems and flags are built only on the first StartGame; later games
            // reuse them.
            if (s_teamHauntParticleFX == null)
            {
                s_teamHauntParticleFX = new ParticleActor[8];
                for (int i = 0; i < s_teamHauntParticleFX.Length; i++)
                    s_teamHauntParticleFX[i] = GetTeamFlameParticles(i);
                s_activeTeams = new bool[s_teamHauntParticleFX.Length];
            }
            if (s_flameUpdater == null)
                s_flameUpdater = new FlameUpdater();
            // The updater is added to the world again whenever it is not in a layer, so a
            // StartGame after it has left the world puts it back.
            if(s_flameUpdater.Layer == null)
            World.Instance.Add(s_flameUpdater);
            if (s_effect == null)
            {
                // The effect is created only once, while holding a lock on the graphics device. It
                // uses textures and vertex colours.
                lock (World.Instance.GraphicsDevice)
                {
                    s_effect = new BasicEffect(World.Instance.GraphicsDevice);
                    s_effect.TextureEnabled = true;
                    s_effect.VertexColorEnabled = true;
                }
            }
        }
        public static void EndGame()
        {
            if (s_activeTeams != null)
                for (int i = 0; i < s_activeTeams.Length; i++)
                    s_activeTeams[i] = false;
        }
        #endregion

        #region Updater
        public class FlameUpdater : Actor
        {
            public override void Update(GameTime aTime)
            {
                // Nothing updates while the loading display is active.
                if (LoadingDisplay.Instance.IsActive)
                    return;

                Camera camera = World.Instance.Camera;
                // View and projection are copied together, only when the camera's view matrix
                // differs from the effect's.
                if (camera.View != s_effect.View)
                {
                    s_effect.View = camera.View;
                    s_effect.Projection = camera.Projection;
                }

                for (int i = 0; i < s_activeTeams.Length; i++)
                    if (s_activeTeams[i])
                        s_teamHauntParticleFX[i].Update(aTime);
            }

            /// <summary>
            /// Empty on purpose: this actor only updates, and drawing is done by the
            /// FlameActorParticles instances.
            /// </summary>
            public override void Render(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
            {
            }
        }
        #endregion

        #region InstanceMembers
        /// <summary>
        /// Holds this actor's translation. Render writes its scale into M11 and M22.
        /// </summary>
        Matrix m_worldXform = Matrix.Identity;
        int m_teamIdx = -1;
        #endregion

        #region InstanceMethods
        /// <summary>
        /// Initializes a new instance of the <see cref="FlameActorParticles"/> class.
        /// </summary>
        public FlameActorParticles(UnitArchetype.TeamColor team)
        {
            // Max leaves the index at -1 and marks no team; for other teams StartGame
            // must already have run.
            if (team != UnitArchetype.TeamColor.Max)
            {
                m_teamIdx = (int)team;
                ParticleActor part = s_teamHauntParticleFX[m_teamIdx];
                s_activeTeams[m_teamIdx] = true;
            }
        }
        private static ParticleActor GetTeamFlameParticles(int teamIdx)
        {
            ParticleActor part = new ParticleActor();
            // Settings shared by every team; only the start and end colours depend on the team.
            part.Size = new Vector2(2.5f, 2.5f);
            part.SetSprite("FX/yellow_sphere_glow");
            part.ParticlesPerSecond = 6;
            part.SystemLifetime = 0;
            part.ParticleLifetime = 3;
            part.Spread = 10;
            part.EndScale = 0.2f;
            part.Gravity = new Vector2(0, 0);
            part.MaxParticles = 20;
            part.MinSpeed = 0;
            part.MaxSpeed = 3.5f;
            part.BlendMode = ParticleActor.SpriteBlendMode.AlphaBlend;
            // A zero emit box with zero gravity makes particles spread from one point at speeds
            // from 0 to 3.5.
            part.EmitBoxRegion = new Vector2(0, 0);

            // Every listed team starts at alpha 64 and fades to an end colour of alpha 0. Any
            // index without a case keeps the ParticleActor's default colours.
            switch ((UnitArchetype.TeamColor)teamIdx)
            {
                case UnitArchetype.TeamColor.Red:
                    part.Color = new Color(255, 40, 10, 64);
                    part.EndColor = new Color(40, 10, 10, 0);
                    break;
                case UnitArchetype.TeamColor.Blue:
                    part.Color = new Color(47, 150, 255, 64);
                    part.EndColor = new Color(10, 10, 40, 0);
                    break;
                case UnitArchetype.TeamColor.Yellow:
                    part.Color = new Color(190, 190, 0, 64);
                    part.EndColor = new Color(25, 25, 10, 0);
                    break;
                case UnitArchetype.TeamColor.Green:
                    part.Color = new Color(40, 160, 0, 64);
                    part.EndColor = new Color(10, 40, 10, 0);
                    break;
                case UnitArchetype.TeamColor.Oni:
                    part.Color = new Color(96, 96, 96, 64);
                    part.EndColor = new Color(0, 0, 0, 0);
                    break;
                case UnitArchetype.TeamColor.Purple:
                    part.Color = new Color(125, 0, 100, 64);
                    part.EndColor = new Color(30, 10, 20, 0);
                    break;
                case UnitArchetype.TeamColor.Kurokawa:
                    part.Color = new Color(47, 150, 255, 64);
                    part.EndColor = new Color(10, 10, 40, 0);
                    break;
                case UnitArchetype.TeamColor.Shogun:
                    part.Color = new Color(100, 100, 100, 64);
                    part.EndColor = new Color(20, 20, 20, 0);
                    break;
            }
            return part;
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
                // Rebuilding the translation on every position change keeps the world transform in
                // step with the actor without recomputing it in Render.
                Matrix.CreateTranslation(value.X, value.Y, 0.0f, out m_worldXform);
            }
        }
        public override float SortOrder
        {
            get
            {
                // Offsets the inherited sort order by 2.0, further than FlameActor's 1.3.
                return  base.SortOrder - 2.0f;
            }
        }
        /// <summary>
        /// Update this instance.
        /// </summary>
        /// <param name="aTime">A time.</param>
        public override void Update(GameTime aTime)
        {
        }
        public override void Render(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
        {
            // An instance built for Max has no particle system and draws nothing.
            if (m_teamIdx < 0)
                return;
            // The actor's Size is converted from screen units to world units and used both as the
            // transform's scale and as the draw scale.
            Vector2 wtf = aCamera.ScreenSizeToWorldSize(this.Size);
            m_worldXform.M11 = wtf.X; //scale
            m_worldXform.M22 = wtf.Y; 
            s_effect.World = m_worldXform;
            Texture2D particleTexture = s_teamHauntParticleFX[m_teamIdx].GetSpriteTexture();

            // The origin is the texture's centre, so the texture is drawn centred on the actor.
            Vector2 origin = new Vector2(particleTexture.Width * 0.5f, particleTexture.Height * 0.5f);
            World.Instance.RenderStateManager.Begin(SpriteSortMode.Deferred,
                                                    BlendState.AlphaBlend,
                                                    SamplerState.LinearClamp,
                                                    DepthStencilState.None,
                                                    RasterizerState.CullNone,
                                                        s_effect);
            World.Instance.RenderStateManager.Draw(particleTexture, Vector2.Zero, null, new Color(192,192,192,0), 0.0f,
                                                    origin, wtf, SpriteEffects.None, 0.0f);
        }
        #endregion
    }
}
