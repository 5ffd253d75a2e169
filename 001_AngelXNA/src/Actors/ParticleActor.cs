using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.Util;

namespace AngelXNA.Actors
{
    /// <summary>
    /// Emits textured particles from a box (EmitBoxRegion) around its position,
    /// ParticlesPerSecond of them while the system lives (SystemLifetime, 0 for ever), at most
    /// MaxParticles at a time. Each particle flies off in the Rotation direction (degrees, 0 is
    /// +X) within Spread degrees, at MinSpeed to MaxSpeed plus InitialVelocity, pulled by
    /// Gravity, and over ParticleLifetime seconds fades from Color to EndColor and grows from
    /// Size to EndScale times Size.
    /// </summary>
    public class ParticleActor : Actor
    {
        public enum SpriteBlendMode
        {
            None,
            AlphaBlend,
            Additive
        }

        public struct Particle
        {
            public Vector2 _pos;
            public Vector2 _vel;
            public float _rot;
            public float _rotVel;
            /// <summary>
            /// Seconds left to live; below zero the slot is free.
            /// </summary>
            public float _age;
        }

        protected Particle[] _particles;
        protected int _maxParticlesAlive;
        protected int _numParticlesAlive;
        protected float _generationResidue;
        protected float _particlesPerSecond = 20.0f;
        protected float _particleLifetime = 2.0f;
        protected float _systemLifetime;
        protected float _systemAge;
        protected float _spread = 10.0f;
        protected float _endScale = 1.0f;
        protected Vector2 _gravity = new Vector2(0.0f, -4.0f);
        protected float _minSpeed = 2.0f;
        protected float _maxSpeed = 4.0f;
        protected float _initialRotationSpread;
        protected float _angularVelocity;
        protected float _angularVelocitySpread;
        protected Vector2 _initialVelocity;
        protected Vector2 _emitBoxRegion;
        /// <summary>
        /// Bounding box kept by subclasses that measure it themselves; remeasured when _dirtyBB
        /// is set.
        /// </summary>
        protected BoundingBox2D _cachedBB;
        protected Color m_endColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        protected SpriteBlendMode m_blendMode = SpriteBlendMode.AlphaBlend;
        /// <summary>
        /// Speed factor of the whole system; 1 is real time.
        /// </summary>
        protected float m_animTimeScale = 1.0f;

        public ParticleActor()
        {
            AllocateParticles(50);
        }

        private void AllocateParticles(int count)
        {
            _maxParticlesAlive = count;
            _particles = new Particle[count];
            for (int i = 0; i < count; ++i)
                _particles[i]._age = -1.0f;
            _numParticlesAlive = 0;
        }

        public float ParticlesPerSecond
        {
            get { return _particlesPerSecond; }
            set { _particlesPerSecond = value; }
        }

        public float ParticleLifetime
        {
            get { return _particleLifetime; }
            set { _particleLifetime = value; }
        }

        /// <summary>
        /// Seconds the system emits for after Reset; 0 or less emits for ever.
        /// </summary>
        public float SystemLifetime
        {
            get { return _systemLifetime; }
            set { _systemLifetime = value; }
        }

        /// <summary>
        /// Width in degrees of the cone particles are emitted in.
        /// </summary>
        public float Spread
        {
            get { return _spread; }
            set { _spread = value; }
        }

        /// <summary>
        /// Scale, relative to Size, a particle has reached when it dies.
        /// </summary>
        public float EndScale
        {
            get { return _endScale; }
            set { _endScale = value; }
        }

        public virtual Color EndColor
        {
            get { return m_endColor; }
            set { m_endColor = value; }
        }

        public Vector2 Gravity
        {
            get { return _gravity; }
            set { _gravity = value; }
        }

        public virtual int MaxParticles
        {
            get { return _maxParticlesAlive; }
            set
            {
                AllocateParticles(Math.Max(0, value));
            }
        }

        public float MinSpeed
        {
            get { return _minSpeed; }
            set { _minSpeed = value; }
        }

        public float MaxSpeed
        {
            get { return _maxSpeed; }
            set { _maxSpeed = value; }
        }

        public SpriteBlendMode BlendMode
        {
            get { return m_blendMode; }
            set { m_blendMode = value; }
        }

        /// <summary>
        /// Width in degrees of the range a particle's starting rotation is picked from.
        /// </summary>
        public float InitialRotationSpread
        {
            get { return _initialRotationSpread; }
            set { _initialRotationSpread = value; }
        }

        /// <summary>
        /// Spin of each particle in degrees per second, varied by AngularVelocitySpread.
        /// </summary>
        public float AngularVelocity
        {
            get { return _angularVelocity; }
            set { _angularVelocity = value; }
        }

        public float AngularVelocitySpread
        {
            get { return _angularVelocitySpread; }
            set { _angularVelocitySpread = value; }
        }

        /// <summary>
        /// Velocity added to every particle when it is emitted.
        /// </summary>
        public Vector2 InitialVelocity
        {
            get { return _initialVelocity; }
            set { _initialVelocity = value; }
        }

        /// <summary>
        /// Size of the box, centred on the actor, that particles start in.
        /// </summary>
        public Vector2 EmitBoxRegion
        {
            get { return _emitBoxRegion; }
            set { _emitBoxRegion = value; _dirtyBB = true; }
        }

        public int NumAlive
        {
            get { return _numParticlesAlive; }
        }

        /// <summary>
        /// Kills every particle and starts the system's lifetime over.
        /// </summary>
        public void Reset()
        {
            if (_particles != null)
            {
                for (int i = 0; i < _particles.Length; ++i)
                    _particles[i]._age = -1.0f;
            }
            _numParticlesAlive = 0;
            _generationResidue = 0.0f;
            _systemAge = 0.0f;
        }

        /// <summary>
        /// A new emitter with the same settings and texture, with no particles alive.
        /// </summary>
        public virtual ParticleActor Clone()
        {
            ParticleActor p = new ParticleActor();
            p.ContentSlot = ContentSlot;
            p.Size = Size;
            p.Rotation = Rotation;
            p.Color = Color;
            p.EndColor = EndColor;
            p.m_spriteName = m_spriteName;
            p._spriteTexture = _spriteTexture;
            p.ParticlesPerSecond = ParticlesPerSecond;
            p.ParticleLifetime = ParticleLifetime;
            p.SystemLifetime = SystemLifetime;
            p.Spread = Spread;
            p.EndScale = EndScale;
            p.Gravity = Gravity;
            p.MaxParticles = MaxParticles;
            p.MinSpeed = MinSpeed;
            p.MaxSpeed = MaxSpeed;
            p.BlendMode = BlendMode;
            p.InitialRotationSpread = InitialRotationSpread;
            p.AngularVelocity = AngularVelocity;
            p.AngularVelocitySpread = AngularVelocitySpread;
            p.InitialVelocity = InitialVelocity;
            p.EmitBoxRegion = EmitBoxRegion;
            return p;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            if (_particles == null)
                return;

            float dt = m_animTimeScale * (float)aTime.ElapsedGameTime.TotalSeconds;
            UpdateParticles(dt);

            _systemAge += dt;
            if (_systemLifetime > 0.0f && _systemAge >= _systemLifetime)
                return;

            if (_particlesPerSecond <= 0.0f)
            {
                _generationResidue = 0.0f;
                return;
            }

            _generationResidue += dt;
            int numToEmit = (int)(_particlesPerSecond * _generationResidue);
            if (numToEmit > 0)
            {
                _generationResidue -= numToEmit / _particlesPerSecond;
                CreateParticles(numToEmit);
            }
        }

        /// <summary>
        /// Where a new particle starts: a random point of the emit box.
        /// </summary>
        protected virtual Vector2 GetEmitPosition()
        {
            Vector2 half = _emitBoxRegion * 0.5f;
            return Position + new Vector2(MathUtil.RandomFloatInRange(-half.X, half.X), MathUtil.RandomFloatInRange(-half.Y, half.Y));
        }

        /// <summary>
        /// Starts up to numToCreate particles in free slots.
        /// </summary>
        public virtual void CreateParticles(int numToCreate)
        {
            if (_particles == null)
                return;

            int created = 0;
            for (int i = 0; i < _maxParticlesAlive && created < numToCreate; ++i)
            {
                if (_particles[i]._age >= 0.0f)
                    continue;

                float halfSpread = _spread * 0.5f;
                float angle = MathHelper.ToRadians(Rotation + MathUtil.RandomFloatInRange(-halfSpread, halfSpread));
                float speed = MathUtil.RandomFloatInRange(_minSpeed, Math.Max(_minSpeed, _maxSpeed));
                float halfRot = _initialRotationSpread * 0.5f;
                float halfAngVel = _angularVelocitySpread * 0.5f;

                _particles[i]._age = _particleLifetime;
                _particles[i]._pos = GetEmitPosition();
                _particles[i]._vel = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed + _initialVelocity;
                _particles[i]._rot = MathUtil.RandomFloatInRange(-halfRot, halfRot);
                _particles[i]._rotVel = _angularVelocity + MathUtil.RandomFloatInRange(-halfAngVel, halfAngVel);
                ++created;
                ++_numParticlesAlive;
            }
        }

        /// <summary>
        /// Ages, moves and spins the live particles and counts them.
        /// </summary>
        public virtual void UpdateParticles(float dt)
        {
            _numParticlesAlive = 0;
            if (_particles == null)
                return;

            Vector2 gravDelta = _gravity * dt;
            for (int i = 0; i < _maxParticlesAlive; ++i)
            {
                if (_particles[i]._age < 0.0f)
                    continue;

                _particles[i]._age -= dt;
                if (_particles[i]._age < 0.0f)
                    continue;

                _particles[i]._pos += _particles[i]._vel * dt;
                _particles[i]._vel += gravDelta;
                _particles[i]._rot += _particles[i]._rotVel * dt;
                ++_numParticlesAlive;
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (_particles == null || _numParticlesAlive <= 0)
                return;

            Texture2D tex = GetCurrentSprite();
            if (tex == null)
                return;

            if (AngelXNA.Actors.Sprite.SpritePartPixelShader == null)
                AngelXNA.Actors.Sprite.InitPixelShader();
            Effect effect = AngelXNA.Actors.Sprite.SpritePartPixelShader;
            SpriteAnim.SetupEffect(effect, aCamera, false, Matrix.Identity);
            BlendState blend = (m_blendMode == SpriteBlendMode.Additive) ? BlendState.Additive : BlendState.AlphaBlend;
            World.Instance.RenderStateManager.Begin(SpriteSortMode.Deferred, blend, SpriteAnim.s_mipFilterSamplerState, DepthStencilState.None, RasterizerState.CullNone, effect);

            Vector4 startColor = Color.ToVector4();
            Vector4 endColor = EndColor.ToVector4();
            Vector2 origin = new Vector2(tex.Width * 0.5f, tex.Height * 0.5f);
            Vector2 baseScale = new Vector2(Size.X / tex.Width, -Size.Y / tex.Height);
            float lifetime = _particleLifetime > 0.0f ? _particleLifetime : 1.0f;

            for (int i = 0; i < _maxParticlesAlive; ++i)
            {
                if (_particles[i]._age < 0.0f)
                    continue;

                // 1 when the particle is born, 0 when it dies.
                float relAge = MathHelper.Clamp(_particles[i]._age / lifetime, 0.0f, 1.0f);
                Vector4 c = Vector4.Clamp(Vector4.Lerp(endColor, startColor, relAge), Vector4.Zero, Vector4.One);
                float scale = MathHelper.Lerp(_endScale, 1.0f, relAge);
                World.Instance.RenderStateManager.Draw(tex, _particles[i]._pos, null, new Color(c), MathHelper.ToRadians(_particles[i]._rot), origin, baseScale * scale, SpriteEffects.None, 0.0f);
            }
        }
    }
}
