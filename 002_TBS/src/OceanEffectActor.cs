/*
 * Sets up an animated water effect on top of EffectActor, adding a vein texture and a wrap
 * sampler. Nine WrapParam timers produce looping offsets for the shader. InitShader caches the
 * parameter handles and always rebuilds the timers, while property setters rebuild them only in
 * the editor. Each drawn frame, UpdateParameters advances every timer by dt and sends the offsets
 * and frequencies to the effect. UpdateTextures places the vein map in the slot after the color
 * and lookup maps.
 */
namespace TBS
{
    using System;
    using System.Xml.Serialization;

    using AngelXNA;
    using AngelXNA.Actors;
    using AngelXNA.Util;
    using AngelXNA.Input;
    using AngelXNA.Level;
    using AngelXNA.Infrastructure;
    using AngelXNA.PlacementTool;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using FarseerPhysics.Common;

    [APTExport]
    [APTCategory("FX")]
    [APTSizeConstrainProportion(false)]
    public class OceanEffectActor
    : EffectActor
    {
        private EffectParameter m_speedParam = null;
        private EffectParameter m_freqParam = null;

        private EffectParameter m_veinFreqParam = null;
        private EffectParameter m_veinSpeedParam = null;
        private EffectParameter m_veinScanSpeedParam = null;

        private EffectParameter m_waveSpeedParam = null;
        private EffectParameter m_waveFreqParam = null;
        private EffectParameter m_waveScanSpeedParam = null;

        private EffectParameter m_lookupScrollSpeedParam = null;

        /// <summary>
        /// Each axis loops with a period of 1/freq, e.g. freq.X 0.2 gives wrap 5, made -5 by the
        /// negative speed.
        /// </summary>
        private Vector2 m_speed = new Vector2(-0.01f, -0.02f);
        private Vector2 m_freq = new Vector2(0.2f, 0.4f);

        private Vector2 m_veinFreq = new Vector2(2.0f, 4.0f);
        private Vector2 m_veinSpeed = new Vector2(0.03f, 0.09f);

        private Vector2 m_waveSpeed = new Vector2(-0.1f, -0.1f);
        private Vector2 m_waveFreq = new Vector2(2.0f, 4.0f);

        /// <summary>
        /// Mutable structs kept as fields, so UpdateAndGet advances them in place.
        /// </summary>
        private EffectActor.WrapParam m_curSpeedTimeX;
        private EffectActor.WrapParam m_curSpeedTimeY;

        private EffectActor.WrapParam m_curVeinSpeedTimeX;
        private EffectActor.WrapParam m_curVeinSpeedTimeY;
        private EffectActor.WrapParam m_curWaveSpeedTimeX;
        private EffectActor.WrapParam m_curWaveSpeedTimeY;

        private EffectActor.WrapParam m_curVeinScanSpeedTime;
        private EffectActor.WrapParam m_curWaveScanSpeedTime;
        private EffectActor.WrapParam m_curLookupScrollSpeedTime;

        private float m_veinScanSpeed = 2.0f;
        private float m_waveScanSpeed = 2.0f;
        private float m_lookupScrollSpeed = 0.1f;

        /// <summary>
        /// Setters rebuild the timers only in the editor, which resets their offsets to 0. In game,
        /// new speeds and periods take effect at the next InitShader, though Freq values reach the
        /// shader every frame.
        /// </summary>
        public Vector2 Speed { get { return m_speed; } set { m_speed = value; UpdateWrapParams(); } }
        public Vector2 Freq { get { return m_freq; } set { m_freq = value; UpdateWrapParams(); } }
        public Vector2 VeinFreq { get { return m_veinFreq; } set { m_veinFreq = value; UpdateWrapParams(); } }
        public Vector2 VeinSpeed { get { return m_veinSpeed; } set { m_veinSpeed = value; UpdateWrapParams(); } }
        public float VeinScanSpeed { get { return m_veinScanSpeed; } set { m_veinScanSpeed = value; UpdateWrapParams(); } }
        public Vector2 WaveSpeed { get { return m_waveSpeed; } set { m_waveSpeed = value; UpdateWrapParams(); } }
        public Vector2 WaveFreq { get { return m_waveFreq; } set { m_waveFreq = value; UpdateWrapParams(); } }
        public float WaveScanSpeed { get { return m_waveScanSpeed; } set { m_waveScanSpeed = value; UpdateWrapParams(); } }
        public float BaseLookupOffset { get; set; }
        public float BaseLookupScrollSpeed { get { return m_lookupScrollSpeed; } set { m_lookupScrollSpeed = value; UpdateWrapParams(); } }

        protected String m_veinTextureName = null;

        private Texture2D m_veinMap = null;

        [Category("Effect"), APTFileName]
        public string VeinTexture
        {
            get { return m_veinTextureName; }
            set { this.InternalSetTextureName(ref m_veinTextureName, value); }
        }

        public OceanEffectActor()
        : base()
        {
            // In the editor each of these setters preloads its content and runs InitShader;
            // outside it they only store the names.
            Shader = "Shaders\\Ocean2D";
            ColorTexture = "Maps\\beach\\beach_water";
            LookupTexture = "Maps\\beach\\beach_water_scum";
            VeinTexture = "Maps\\beach\\beach_water_veins";

            // Wrap sampling lets scrolled coordinates outside 0..1 tile.
            m_baseSamplerState = SamplerState.LinearWrap;
        }

        public override void InitShader()
        {
            base.InitShader();

            if (m_veinTextureName != null)
            {
                // Loaded only when InitShader runs, like the base textures, so a missing shader
                // leaves it unloaded.
                m_veinMap = World.Instance.LoadContent<Texture2D>(m_veinTextureName);
            }

            if (m_Effect != null)
            {
                m_speedParam = m_Effect.Parameters["speed"];
                m_freqParam = m_Effect.Parameters["freq"];
                
                m_veinFreqParam = m_Effect.Parameters["veinFreq"];
                m_veinSpeedParam = m_Effect.Parameters["veinSpeed"];
                m_veinScanSpeedParam = m_Effect.Parameters["veinScanSpeed"];

                m_waveSpeedParam = m_Effect.Parameters["waveSpeed"];
                m_waveFreqParam = m_Effect.Parameters["waveFreq"];
                m_waveScanSpeedParam = m_Effect.Parameters["waveScanSpeed"];

                m_lookupScrollSpeedParam = m_Effect.Parameters["lookupScrollSpeed"];
            }

            // Forced so the timers exist in game too; each InitShader call restarts every offset
            // from 0.
            UpdateWrapParams(true);
        }

        private void UpdateWrapParams()
        {
            UpdateWrapParams(false);
        }

        private void UpdateWrapParams(bool forceUpdate)
        {
            if (World.Instance.IsEditor || forceUpdate)
            {
                // A frequency of 0 gives an infinite period, so that axis never wraps.
                m_curSpeedTimeX = new EffectActor.WrapParam(m_speed.X, 1.0f / m_freq.X);
                m_curSpeedTimeY = new EffectActor.WrapParam(m_speed.Y, 1.0f / m_freq.Y);
                m_curVeinSpeedTimeX = new EffectActor.WrapParam(m_veinSpeed.X, 1.0f / m_veinFreq.X);
                m_curVeinSpeedTimeY = new EffectActor.WrapParam(m_veinSpeed.Y, 1.0f / m_veinFreq.Y);
                // Loops at 2π, e.g. a speed of 2 completes a cycle in about 3.14 seconds.
                m_curVeinScanSpeedTime = new EffectActor.WrapParam(m_veinScanSpeed, 2.0f * MathHelper.Pi);
                m_curWaveSpeedTimeX = new EffectActor.WrapParam(m_waveSpeed.X, 1.0f / m_waveFreq.X);
                m_curWaveSpeedTimeY = new EffectActor.WrapParam(m_waveSpeed.Y, 1.0f / m_waveFreq.Y);
                // Loops at 1, or at -1 for a negative speed.
                m_curWaveScanSpeedTime = new EffectActor.WrapParam(m_waveScanSpeed, 1.0f);
                // The period is ±1 following the sign of the speed; a speed of zero never moves,
                // so its -1 does not matter.
                m_curLookupScrollSpeedTime = new EffectActor.WrapParam(m_lookupScrollSpeed, m_lookupScrollSpeed > 0.0f ? 1.0f : -1.0f);
            }
        }
        protected override void UpdateParameters(Camera aCamera, float dt, GraphicsDevice aDevice)
        {
            // The base sets WorldViewProj before the ocean values.
            base.UpdateParameters(aCamera, dt, aDevice);

            // These are accumulated offsets, not rates, e.g. speed.X -0.01 gives -1.0 after 100
            // seconds, still inside its -5 period.
            Vector2 loopSpeed = new Vector2()
            {
                X = m_curSpeedTimeX.UpdateAndGet(dt),
                Y = m_curSpeedTimeY.UpdateAndGet(dt)
            };

            Vector2 veinSpeed = new Vector2
            {
                X = m_curVeinSpeedTimeX.UpdateAndGet(dt),
                Y = m_curVeinSpeedTimeY.UpdateAndGet(dt)
            };
            float veinScanSpeed = m_curVeinScanSpeedTime.UpdateAndGet(dt);

            Vector2 waveSpeed = new Vector2
            {
                X = m_curWaveSpeedTimeX.UpdateAndGet(dt),
                Y = m_curWaveSpeedTimeY.UpdateAndGet(dt)
            };
            float waveScanSpeed = m_curWaveScanSpeedTime.UpdateAndGet(dt);

            float lookupOffsetScrollSpeed = m_curLookupScrollSpeedTime.UpdateAndGet(dt);

            if (m_Effect != null)
            {
                m_speedParam.SetValue(loopSpeed);
                m_freqParam.SetValue(m_freq);
                
                m_veinFreqParam.SetValue(m_veinFreq);
                m_veinSpeedParam.SetValue(veinSpeed);
                m_veinScanSpeedParam.SetValue(veinScanSpeed);

                m_waveSpeedParam.SetValue(waveSpeed);
                m_waveFreqParam.SetValue(m_waveFreq);
                m_waveScanSpeedParam.SetValue(waveScanSpeed);

                m_lookupScrollSpeedParam.SetValue(lookupOffsetScrollSpeed);
            }
        }

        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
        }
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
        }

        protected override void UpdateTextures(GraphicsDevice aDevice, ref int slot)
        {
            base.UpdateTextures(aDevice, ref slot);
            // The vein map takes slot 2 only when it is loaded; otherwise that slot is not
            // assigned here.
            if (m_veinMap != null)
            {
                aDevice.Textures[slot++] = m_veinMap;
            }
        }
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            base.Render(aCamera, aDevice);
        }

    }
}
