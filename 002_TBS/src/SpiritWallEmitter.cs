/*
 * Draws a spirit wall: a ring of sprites and rising particles around a unit while that unit is in
 * a wall. Update watches for the unit entering or leaving a wall, and on each change it swaps
 * sounds and shadow size and resets the particle state. It then ages the particles and spawns new
 * ones at cached ring points, the first half into a behind array and the second half into a front
 * array. _SWParticles normally points at the behind array, and it is switched to the front array
 * only for the length of one shared update, create or render call. UpdateEmitPoints masks ring
 * points that lie nearer to a neighbouring wall unit.
 */
using System;
using System.Collections.Generic;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Factories;

namespace TBS
{
    [APTCategory("Units")]
    [APTExport]
    public class SpiritWallEmitter : RingParticleEmitter
    {
        #region particle structs
        /// <summary>
        /// A slot is dead while _age is negative. CreateParticles sets _age to the full lifetime
        /// and UpdateParticles counts it down.
        /// </summary>
        public struct CustomParticle
        {
            public Vector2 _pos;
            public Vector2 _vel;
            public float _rot;
                    
            public float _age;
        }

        public struct RenderPacket
        {
            public Vector2 pos;
            public float size;
            public float rot;
            public Color color;
        }
        #endregion

        
        #region members
        protected Unit m_unit;
        protected SpiritWallManager m_spiritWallMgr;
        /// <summary>
        /// The list is static, so every emitter shares one set of per-point sprite angles, sized to
        /// NumEmitPoints.
        /// </summary>
        protected static List<float> s_ringVertRotations;

        //NOTE: if a wall emitter is moved by editor code, this cache must be cleared.
        protected List<Vector2> m_emitPointCache;

        #region flare and emit-on-activate support        
        /// <summary>
        /// Holds whether the last Update was emitting, so that the engage and disengage work runs
        /// once per change.
        /// </summary>
        private bool m_bWasEmitting;
        /// <summary>
        /// The curve goes from 4 at time 0 down to 1 at one second. It is created once and boosts
        /// sprite size, gravity and spawn rate just after the wall engages.
        /// </summary>
        private static Curve s_flareUpCurve;
        /// <summary>
        /// Seconds since the wall engaged. Update resets it to 0 when a unit starts emitting.
        /// </summary>
        private float m_flareUpTime;
        #endregion

        #region split particle arrays
        /// <summary>
        /// Points at the behind array except during a front-array call. CustomReset,
        /// CreateParticles, UpdateParticles and Render all work on whichever array this field
        /// holds.
        /// </summary>
        protected CustomParticle[] _SWParticles;
        protected CustomParticle[] _SWParticles_behind;
        protected CustomParticle[] _SWParticles_infront;
        #endregion
        
        /// <summary>
        /// These give the index range of m_emitPointCache that CreateParticles picks from. Update
        /// sets them to the lower half and then to the upper half.
        /// </summary>
        private int _emitCacheRangeLow;
        private int _emitCacheRangeHigh;

        /// <summary>
        /// A set bit i hides ring point i: no base sprite is drawn there and no particle is spawned
        /// there. UpdateEmitPoints rebuilds the mask.
        /// </summary>
        private int m_emitMask;

        private static Effect s_effect;

        /// <summary>
        /// These size multipliers come from the graphics quality level. A Y value below 1 also
        /// selects the smaller particle budget in Active.
        /// </summary>
        protected Vector2 m_perfSizeMult;
        #endregion

        #region properties
        /// <summary>
        /// Starting color of the particles.
        /// </summary>
        protected new Vector4 m_color;
        public override Color Color
        {
            get { return new Color(m_color); }
            set { m_color = value.ToVector4(); }
        }

        /// <summary>
        /// The colour of the base sprites drawn at each ring point: the start colour scaled by a
        /// whiteness factor.
        /// </summary>
        protected Color m_baseColor;

        /// <summary>
        /// Color the particles fade to.
        /// </summary>
        protected new Vector4 m_endColor;
        public override Color EndColor
        {
            get { return new Color(m_endColor); }
            set { m_endColor = value.ToVector4(); }
        }

        public override int MaxParticles
        {
            get { return _maxParticlesAlive; }
            set
            {
                if (_maxParticlesAlive == value)
                    return;

                // Make sure we actually get some particles
                if (value <= 0)
                    value = 1;

                // Each array gets half of the requested count, so 30 gives 15 slots behind and 15
                // in front. _SWParticles is not repointed here, so GraphicsQualityChanged points
                // it at the new behind array after setting Active.
                _maxParticlesAlive = value / 2;
                _SWParticles_behind = new CustomParticle[value / 2];
                _SWParticles_infront = new CustomParticle[value / 2];

                for (int i = 0; i < _maxParticlesAlive; ++i)
                {
                    _SWParticles_behind[i]._age = -1;
                    _SWParticles_infront[i]._age = -1;
                }
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Checks if the vertex rotation cache is the correct size, and 
        /// resizes it if neccesary
        /// </summary>
        public void MaybeSetupRotationCache()
        {
            if (s_ringVertRotations == null)
                s_ringVertRotations = new List<float>(NumEmitPoints);

            // Decrease/increase if neccesary
            if(s_ringVertRotations.Count != NumEmitPoints)
            {
                while (s_ringVertRotations.Count < NumEmitPoints)
                    s_ringVertRotations.Add(0.0f);

                while (s_ringVertRotations.Count > NumEmitPoints)
                    s_ringVertRotations.RemoveAt(s_ringVertRotations.Count-1);

                for(int i = 0; i < s_ringVertRotations.Count; ++i)
                {
                    // This works out to 2πi/N − π/2. With N = 4 the angles are −π/2, 0, π/2 and π,
                    // one per ring point.
                    s_ringVertRotations[i] = -(MathHelper.PiOver2 - MathHelper.TwoPi*i/s_ringVertRotations.Count);
                }
            }
        }

        /// <summary>
        /// Main update loop.
        /// </summary>
        /// <param name="aTime">GameTime object.</param>
        public override void Update(GameTime aTime)
        {
            // Nothing updates unless the current screen is an enabled ScreenPlayLevel.
            ScreenPlayLevel playLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playLevel == null || !playLevel.Enabled)
                return;

            //Explode walls get stuck when the unit goes invisible until
            //the game starts rendering the unit again.
            if (!World.Instance.IsEditor && (m_unit == null || !m_unit.IsInWall) ||
                (m_unit != null && !m_unit.Visible))
            {
                // On leaving a wall, or when the unit goes invisible, the sounds are swapped only
                // while an order runs, and the shadow returns to the normal unit size.
                if (m_bWasEmitting)
                {
                    if (m_unit != null)
                    {
                        if (m_unit.IsExecutingOrder)
                        {
                            World.Instance.SoundManager.Stop("SpiritWall_Engage", m_unit, SoundManager.AudioStopOptions.Immediate);
                            World.Instance.SoundManager.PlayInGameSound("SpiritWall_Disengage", m_unit);
                        }
                        if (m_unit.ShadowActor != null)
                            m_unit.ShadowActor.Size = Unit.SHADOW_SIZE;
                    }
                    m_bWasEmitting = false;
                }
                return;
            }
            // On entering a wall, the shadow grows to cover the ellipse and the flare timer
            // restarts.
            if (!m_bWasEmitting)
            {
                if (m_unit != null)
                {
                    if (m_unit.IsExecutingOrder)
                    {
                        World.Instance.SoundManager.Stop("SpiritWall_Disengage", m_unit, SoundManager.AudioStopOptions.Immediate);
                        World.Instance.SoundManager.PlayInGameSound("SpiritWall_Engage", m_unit);
                    }
                    m_flareUpTime = 0.0f;
                    if (m_unit.ShadowActor != null)
                        m_unit.ShadowActor.Size = 2.0f * SpiritWallManager.s_ellipsePhysicsSize;
                }

                // CustomReset acts on _SWParticles, so the front array is swapped in to clear it.
                // Then the behind array is restored and cleared.
                CustomReset();
                _SWParticles = _SWParticles_infront;
                CustomReset();
                _SWParticles = _SWParticles_behind;
                MaybeSetupRingCache();
                MaybeSetupRotationCache();

                //The unit was not in a wall frame before,
                //so we need to update the emit points cache
                //before we start using it.
                MaybeUpdateEmitPointCache(true);
                
                m_bWasEmitting = true;
            }

            if (_maxParticlesAlive == 0)
                return;

            bool bForceEmitPointUpdate = false;
            if (m_unit != null && m_unit.Body != null)
            {
                // The emitter's Position only follows the unit when the cache is rebuilt, so a
                // difference here means the unit has moved.
                bForceEmitPointUpdate = Position != m_unit.Body.Position;
            }

            AngelXNA.Infrastructure.BoundingBox2D bb = BoundingBox;
            // Culling is skipped while the unit moves, so the emit points keep following the unit
            // even off screen.
            if (!bForceEmitPointUpdate
                && World.Instance.Camera.ShouldCull(ref bb))
                return;

            float timeDelta = m_animTimeScale * (float)aTime.ElapsedGameTime.TotalSeconds;
            m_flareUpTime += timeDelta;

            UpdateParticles(timeDelta);
            _SWParticles = _SWParticles_infront;
            UpdateParticles(timeDelta);
            _SWParticles = _SWParticles_behind;

            _generationResidue += timeDelta;
            // For the first second the rate rises linearly from _particlesPerSecond toward
            // _particlesPerSecond/_particleLifetime. With 30 per second and a 0.75 s lifetime,
            // that is 30 at t=0, 35 at t=0.5 and 40 at t=1.
            float resSpawnRate = _particlesPerSecond;
            if (m_flareUpTime <= 1.0f)
                resSpawnRate += m_flareUpTime*(_particlesPerSecond/_particleLifetime - _particlesPerSecond);

            // The time in _generationResidue turns into whole particles. With a rate of 30 and 0.1
            // s of residue, 3 particles are due.
            int numParticlesToEmit = (int)(resSpawnRate * _generationResidue);
            if (numParticlesToEmit > 0)
            {
                MaybeSetupRingCache();
                MaybeSetupRotationCache();
                MaybeUpdateEmitPointCache(bForceEmitPointUpdate);

                // Returning before the residue is reduced lets time keep building up until emit
                // points exist.
                if (m_emitPointCache.Count == 0)
                    return;

                // The residue is reduced at the base rate, so 3 particles at 30 per second remove
                // 0.1 s.
                _generationResidue -= numParticlesToEmit/_particlesPerSecond;

                // With 32 points, points 0–15 feed the behind array and points 16–31 feed the
                // front array. Each half is asked for the same count.
                _emitCacheRangeLow = 0;
                _emitCacheRangeHigh = m_emitPointCache.Count / 2;
                CreateParticles(numParticlesToEmit);
                
                _emitCacheRangeLow = _emitCacheRangeHigh;
                _emitCacheRangeHigh = m_emitPointCache.Count;
                _SWParticles = _SWParticles_infront;
                CreateParticles(numParticlesToEmit);
                _SWParticles = _SWParticles_behind;
            }
        }


        /// <summary>
        /// Reset the particles in the emitter
        /// </summary>
        public void CustomReset()
        {
            for (int i = 0; i < _SWParticles.Length; ++i)
                _SWParticles[i]._age = -1;
        }


        /// <summary>
        /// Renders the front part of the particles.
        /// </summary>
        /// <param name="aCamera">Camera object.</param>
        /// <param name="aDevice">GraphicsDevice object.</param>
        public void RenderFront(Camera aCamera, GraphicsDevice aDevice)
        {
            // The front pass swaps in the front array for one Render call and then restores the
            // behind array, so the normal Render draws the behind set.
            _SWParticles = _SWParticles_infront;
            Render(aCamera, aDevice);
            _SWParticles = _SWParticles_behind;
        }


        /// <summary>
        /// Renders the actor.
        /// </summary>
        /// <param name="aCamera">Camera object.</param>
        /// <param name="aDevice">GraphicsDevice object.</param>
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (!World.Instance.IsEditor)
            {
                // In the game nothing is drawn unless the emitter is active on a unit that is in a
                // wall, outside script-only rounds.
                if (!m_bWasEmitting || m_unit == null || !m_unit.IsInWall ||
                    ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY)
                    return;           
            }
            AngelXNA.Infrastructure.BoundingBox2D bb = BoundingBox;
            if (World.Instance.Camera.ShouldCull(ref bb))
                return;

            #region setup rendering state
            SpriteAnim.SetupEffect(s_effect, aCamera, false, Matrix.Identity);

            Texture2D spriteTexture = _spriteTexture ?? GetDefaultTexture();

            Vector2 spriteOrigin = new Vector2(spriteTexture.Width / 2, spriteTexture.Height / 2);
            // The flare factor starts at 4 and settles at 1 after one second.
            float fPreFlareKeepSize = s_flareUpCurve.Evaluate(m_flareUpTime);

            // fParticleSize is Size.X divided by 1.5 of the texture width. The base sprites are
            // then stretched 7× on X and 9× on Y by the quality multipliers.
            float fParticleSize = Size.X / (spriteTexture.Width / 1.5f);
            Vector2 initialSize = new Vector2(m_perfSizeMult.X * fParticleSize * 7.0f, m_perfSizeMult.Y * fParticleSize * 9.0f);
            // While the flare is above 1, the base sprites are scaled by elapsed time times the
            // flare, so they grow from nothing at t=0.
            if (fPreFlareKeepSize > 1.0f)
                initialSize *= m_flareUpTime * fPreFlareKeepSize;
            fParticleSize *= fPreFlareKeepSize;

            World.Instance.RenderStateManager.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
                                                                             SpriteAnim.s_mipFilterSamplerState,
                                                                             DepthStencilState.None,
                                                                             RasterizerState.CullNone, 
                                                                             s_effect);
            #endregion
            
            // Base sprites are drawn only in the behind pass, so they appear once even when
            // RenderFront also runs.
            if (_SWParticles == _SWParticles_behind)
            {            
                int emitCacheSize = Math.Min(s_ringVertRotations.Count, m_emitPointCache.Count);
                for (int i = 0; i < emitCacheSize; ++i)
                {
                    if((1<<i & m_emitMask) == 0)
                    World.Instance.RenderStateManager.Draw(spriteTexture, m_emitPointCache[i], null, m_baseColor,
                                                               s_ringVertRotations[i], spriteOrigin, initialSize);
                }
            }
            

            // At the lowest spirit-wall quality only the base sprites are drawn, and no particles.
            if (PerformanceManager.Instance.Requires(RenderReqs.MIN_SPIRITWALL))
            {
                return;
            }

            #region calculate colors
            Vector4 vChange = m_endColor;
            Vector4 vOriginalChange = m_color - m_endColor;
            Vector4 colorVec = Vector4.One;
            Color usedColor = Color.White;
            float fLifeSpan = _particleLifetime;
            #endregion
            
            #region draw white particles
            for (int i = 0; i < _maxParticlesAlive; i++)
            {
                if (_SWParticles[i]._age >= 0)
                {
                    // fRelAge falls from 1 to 0 as _age counts down. The colour is end +
                    // fRelAge·(start − end), so a new particle has the start colour and fades to
                    // the end colour, clamped to 0–1 before it becomes bytes.
                    float fRelAge = _SWParticles[i]._age / fLifeSpan;

                    colorVec.X = vChange.X + fRelAge * vOriginalChange.X;
                    colorVec.Y = vChange.Y + fRelAge * vOriginalChange.Y;
                    colorVec.Z = vChange.Z + fRelAge * vOriginalChange.Z;
                    colorVec.W = vChange.W + fRelAge * vOriginalChange.W;

                    if (colorVec.X < 0f)
                        colorVec.X = 0f;
                    if (colorVec.Y < 0f)
                        colorVec.Y = 0f;
                    if (colorVec.Z < 0f)
                        colorVec.Z = 0f;
                    if (colorVec.W < 0f)
                        colorVec.W = 0f;

                    if (colorVec.X > 1f)
                        colorVec.X = 1f;
                    if (colorVec.Y > 1f)
                        colorVec.Y = 1f;
                    if (colorVec.Z > 1f)
                        colorVec.Z = 1f;
                    if (colorVec.W > 1f)
                        colorVec.W = 1f;

                    usedColor.R = (byte)(0xFF * colorVec.X);
                    usedColor.G = (byte)(0xFF * colorVec.Y);
                    usedColor.B = (byte)(0xFF * colorVec.Z);
                    usedColor.A = (byte)(0xFF * colorVec.W);

                    // The scale goes from 1 for a fresh particle toward _endScale (12 when active)
                    // as it dies, times fParticleSize.
                    World.Instance.RenderStateManager.Draw(spriteTexture, _SWParticles[i]._pos, null, usedColor,
                                                               _SWParticles[i]._rot, spriteOrigin,
                                                               MathHelper.Lerp(_endScale, 1.0f, fRelAge) * fParticleSize);
                }
            }
            #endregion
        }

        /// <summary>
        /// Updates the point particles get created at, only call this when 
        /// the emitter can have moved.
        /// </summary>        
        public void MaybeUpdateEmitPointCache(bool bForce)
        {
            if (m_emitPointCache == null)
                m_emitPointCache = new List<Vector2>(NumEmitPoints);

            // UpdateEmitPoints locks the same list, so mask checks never read a half-built cache.
            lock (m_emitPointCache)
            {
                // Rebuilds when the point count changed or a rebuild is forced; it reads
                // m_unit.Body when a unit is set, and the emitter position otherwise.
                if (m_emitPointCache.Count != NumEmitPoints || bForce)
                {
                    _dirtyBB = true;
                    Vector2 pos = m_unit != null ? m_unit.Body.Position : Position;
                    // Position is moved onto the unit's body here, so Update can detect the next
                    // movement by comparing the two.
                    Position = pos;
                    m_emitPointCache.Clear();
                    for (int i = 0; i < NumEmitPoints; ++i)
                    {
                        // Each point is a ring vertex scaled by EmitBoxRegion around the centre,
                        // so a region of (2,1) gives an ellipse 2 wide and 1 tall in radius.
                        m_emitPointCache.Add(pos + s_ringVerts[i] * EmitBoxRegion);
                    }
                }
            }
        }

        /// <summary>
        /// In order to get the editor to properly draw the emitter, it needs
        /// to update this every single frame. There is no way to call Update
        /// in the editor.        
        /// </summary>
        protected void EditorAlwaysUpdateEmitPointCache()
        {
            if (m_emitPointCache == null)
                m_emitPointCache = new List<Vector2>(NumEmitPoints);
            // This always rebuilds from Position, without the lock or the bounding-box refresh
            // that MaybeUpdateEmitPointCache does.
            m_emitPointCache.Clear();
            for (int i = 0; i < NumEmitPoints; ++i)
            {
                m_emitPointCache.Add(Position + s_ringVerts[i] * EmitBoxRegion);
            }
        }

        [Polenter.Serialization.ExcludeFromSerialization]
        [System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        //need to get bounding box for both the unit who owns this and the wall particles
        public override AngelXNA.Infrastructure.BoundingBox2D BoundingBox
        {
            get
            {
                if (_dirtyBB)
                {
                    // The box is the emit region plus the particle Size on each side, with the
                    // maximum Y raised by 2. It is cached until a cache rebuild sets _dirtyBB.
                    _cachedBB = new AngelXNA.Infrastructure.BoundingBox2D(Position - _emitBoxRegion - Size, Position + _emitBoxRegion + Size + 2.0f * Vector2.UnitY);
                    _dirtyBB = false;
                }
                return _cachedBB;
            }
        }        
        #endregion

        #region setup methods
        /// <summary>
        /// Builds an emitter with no unit and no manager, whose region is the spirit-wall ellipse
        /// size.
        /// </summary>
        public SpiritWallEmitter() : this (null, 1.0f * SpiritWallManager.s_ellipsePhysicsSize, null) {}

        public void GraphicsQualityChanged()
        {
            s_effect = AngelXNA.Actors.Sprite.SpritePartPixelShader;
            // The ring uses 32 points, or 12 at the lowest spirit-wall quality. m_emitMask keeps
            // one bit per point.
            NumEmitPoints = 32;
            

            float fWhitenessFac = 0.3f;
            if( PerformanceManager.Instance.Requires(RenderReqs.MIN_SPIRITWALL) )
            {
                NumEmitPoints = 12;                
                fWhitenessFac = 1.0f;

                m_perfSizeMult.Y = 0.2f;
                m_perfSizeMult.X = 0.45f;

                Sprite = "FX/river_reflect_1";
            }            
            else
            {                
                // At medium quality only the vertical size is halved.
                m_perfSizeMult.Y = PerformanceManager.Instance.Requires(RenderReqs.MED_SPIRITWALL) ? 0.5f : 1.0f;
                m_perfSizeMult.X = 1.0f;

                Sprite = "FX/SELECTED_glow";
            }            
            
            //Color setup
            if (m_unit != null)
            {
                Color c = m_unit.GetOwner().Color;
                // The owner's colour is kept at 90 percent with a quarter of its alpha, plus 0.05.
                // Red (1,0,0,1) becomes (0.95,0.05,0.05,0.3).
                m_color = c.ToVector4() * new Vector4(.9f, .9f, .9f, .25f) + new Vector4(.05f, .05f, .05f, .05f);
                m_baseColor = new Color(m_color) * fWhitenessFac;
            }
            // A zero end colour makes the particles fade to transparent black.
            m_endColor = Vector4.Zero;
            // Active reads m_perfSizeMult and m_color, so it runs after both are set. Its
            // MaxParticles call replaces both particle arrays.
            this.Active = true;

            // The cache rebuild reads m_unit.Body whenever a unit is set, so the constructor
            // assigns m_unit before this runs.
            _SWParticles = _SWParticles_behind;
            MaybeSetupRingCache();
            MaybeSetupRotationCache();
            MaybeUpdateEmitPointCache(true);
        }

        public SpiritWallEmitter(Unit u, Vector2 size, SpiritWallManager spiritWallMgr)
        {
            ContentSlot = 0;            
            m_unit = u;
            EmitBoxRegion = size;
            m_spiritWallMgr = spiritWallMgr;
            GraphicsQualityChanged();
            
            // We are going to do the particles on our own.
            _particles = null;
            // Marks the bounding box for rebuilding on its next read.
            _dirtyBB = true;

            // The curve is static, so the first emitter built creates it and all emitters share
            // it.
            if (s_flareUpCurve == null)
            {
                s_flareUpCurve = new Curve();
                s_flareUpCurve.Keys.Add(new CurveKey(0f, 4.0f));
                s_flareUpCurve.Keys.Add(new CurveKey(1f, 1.0f));
            }
        }
        #endregion

        #region particle methods
        /// <summary>        
        /// Spawns new particles at random emit points of the current range.
        /// </summary>
        public override void CreateParticles(int numToCreate)
        {                  
            if (PerformanceManager.Instance.Requires(RenderReqs.MIN_SPIRITWALL))
            {
                return;
            }

            if (!World.Instance.IsEditor)
            {
                // In the game, no particles are spawned during script-only rounds or when the unit
                // is out of a wall or dead.
                if (ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY
                        || !m_unit.IsInWall || m_unit.IsDead())
                    return;
            }
            
            int count = 0;        
            Vector2 emitPos;                  

            //for each particle
            for (int i = 0; i < _maxParticlesAlive; i++)
            {
                //if dead particle
                if (_SWParticles[i]._age < 0)
                {
                    // A dead slot gets a random ring point from the current half.
                    int indexToUse = MathUtil.RandomInt(_emitCacheRangeLow, _emitCacheRangeHigh);
                    // A masked point still counts toward numToCreate without spawning, so masking
                    // lowers the output instead of picking again.
                    if ((1 << indexToUse & m_emitMask) != 0)
                    {
                        ++count;
                        if (count >= numToCreate)
                        {
                            return;
                        }
                        continue;
                    }

                    emitPos = m_emitPointCache[indexToUse];


                    //set age one lifetime ahead in case we weren't doing any updates for a while
                    //(we never should be, but lets err on the safe side)
                    _SWParticles[i]._age = _particleLifetime;
                    
                    //position                    
                    _SWParticles[i]._pos = emitPos;
                    // The particle takes the angle of its ring point, matching the base sprite
                    // drawn there.
                    _SWParticles[i]._rot = s_ringVertRotations[indexToUse];
                    
                    // Only the Y velocity is cleared. Gravity then pulls the particle along Y from
                    // rest.
                    _SWParticles[i]._vel.Y = 0;

                    ++count;
                    if (count >= numToCreate)
                    {
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Update the particles.
        /// </summary>
        /// <param name="dt">Elapsed time.</param>
        public override void UpdateParticles(float dt)
        {
            if (PerformanceManager.Instance.Requires(RenderReqs.MIN_SPIRITWALL))
            {
                return;
            }

            // This counter is only set to zero here.
            _numParticlesAlive = 0;

            float fPreFlareKeepSize = s_flareUpCurve.Evaluate(m_flareUpTime);
            float fGravityMod = fPreFlareKeepSize;
            // During the flare, gravity is raised to the power 1.5, so at t=0 the curve's 4
            // becomes 8× gravity.
            if (fGravityMod > 1.0f)
                fGravityMod = (float)Math.Pow(fGravityMod, 1.5);
            Vector2 gravDelta = _gravity * dt * fGravityMod;

            //for each particle
            for (int i = 0; i < _maxParticlesAlive; i++)
            {
                //if live particle
                if (_SWParticles[i]._age >= 0)
                {
                    float fAge = _SWParticles[i]._age - dt;

                    // The position moves with the old velocity before gravity is added. A particle
                    // dies once its age drops below zero.
                    Vector2 position = _SWParticles[i]._pos + _SWParticles[i]._vel * dt;
                    _SWParticles[i]._vel = _SWParticles[i]._vel + gravDelta;

                    _SWParticles[i]._age = fAge;
                    _SWParticles[i]._pos = position;
                }
            }
        }

        /// <summary>
        /// Rebuilds m_emitMask from the wall neighbours the manager lists for this unit. It needs
        /// m_emitPointCache to exist already.
        /// </summary>
        public void UpdateEmitPoints(bool updateNeighbors)
        {
            if (m_emitPointCache == null)
                return;

            lock (m_emitPointCache)
            {
                List<Unit> otherUnits = null;
                // In the editor no neighbour list is read, so the mask is left as it is.
                if (!World.Instance.IsEditor)
                    m_spiritWallMgr.UnitWalls.TryGetValue(m_unit, out otherUnits);

                // If the unit has no entry, the previous mask stays in place.
                if (otherUnits != null)
                {                    
                    m_emitMask = 0;
                    Vector2 P_anchor = Position;
                    for (int U = 0; U < otherUnits.Count; ++U)
                    {
                        Unit otherUnit = otherUnits[U];
                        if (otherUnit != null && otherUnit.Body != null)
                        {
                            if(updateNeighbors)
                            {
                                // Neighbours are refreshed with false, so the calls stop after one
                                // level instead of bouncing back.
                                SpiritWallEmitter swe = m_spiritWallMgr.GetSpiritWallEmitter(otherUnit);
                                if (swe != null)
                                    swe.UpdateEmitPoints(false);
                            }

                            Vector2 otherUnitPos = otherUnit.Body.Position;
                            for (int i = 0; i < m_emitPointCache.Count; ++i)
                            {
                                Vector2 P_vert = m_emitPointCache[i];
                                // A point is hidden when a neighbour is closer to it than this
                                // emitter's centre. With a neighbour to the right, the right-hand
                                // points of the ring are masked.
                                if ((P_vert - otherUnitPos).LengthSquared() < (P_vert - P_anchor).LengthSquared())
                                {
                                    m_emitMask |= 1 << i;
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Modifies appearance of emitter
        /// </summary>        
        public bool Active
        {
            set
            {
                if (value)
                {
                    // Max stands for "no owner found" and is styled like Red.
                    UnitArchetype.TeamColor owner = UnitArchetype.TeamColor.Max;
                    if (m_unit != null && m_unit.GetOwner() != null)
                        owner = m_unit.GetOwner().TeamColor;
                    if (owner == UnitArchetype.TeamColor.Red || owner == UnitArchetype.TeamColor.Max)
                    {
                        Size = new Vector2(0.65f, m_perfSizeMult.Y * .5f);
                        Gravity = new Vector2(0, 13);
                    }
                    else if (owner == UnitArchetype.TeamColor.Yellow)
                    {
                        // At the lowest quality, a yellow owner keeps its earlier gravity and its
                        // base sprites use half the start colour.
                        if (PerformanceManager.Instance.Requires(RenderReqs.MIN_SPIRITWALL))
                        {
                            Size = new Vector2(0.6f, m_perfSizeMult.Y * .5f);
                            m_baseColor = new Color(m_color) * .5f;
                        }
                        else
                        {
                            Size = new Vector2(0.5f, m_perfSizeMult.Y * .4f);
                            Gravity = new Vector2(0, 11);
                        }
                    }
                    else
                    {
                        Size = new Vector2(0.6f, m_perfSizeMult.Y * .5f);
                        Gravity = new Vector2(0, 13);
                    }

                    ParticleLifetime = 0.75f;
                    EndScale = 12.0f;

                    // At lower quality 15 are requested, which gives 7 slots per array after
                    // halving. Full quality gives 15 per array.
                    if(m_perfSizeMult.Y < 1.0f)
                    {
                        ParticlesPerSecond = 15.0f;
                        MaxParticles = 15;
                    }
                    else
                    {
                        ParticlesPerSecond = 30.0f;
                        MaxParticles = 30;
                    }
                }
                else
                {
                    // The inactive look uses a wide, slow, dense setting, and MaxParticles 60
                    // gives 30 slots per array.
                    Size = new Vector2(3.5f, 1.2f);
                    Gravity = new Vector2(0, 0.5f);
                    InitialVelocity = new Vector2(0, 0);
                    ParticlesPerSecond = 80;
                    ParticleLifetime = 0.5f;
                    AngularVelocity = 0.0f;
                    AngularVelocitySpread = 0;
                    Spread = 30;
                    MaxParticles = 60;
                }
                BlendMode = SpriteBlendMode.Additive;
                InitialRotationSpread = 0;
            }
        }

        #endregion

        #region gameworld methods
        /// <summary>
        /// The unit and manager references are dropped once the emitter leaves the world.
        /// </summary>
        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            m_unit = null;
            m_spiritWallMgr = null;
        }
        #endregion

        #region freeing memory
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
