/*
 * Scrolling shader effect exposed to the placement tool. Four editable values set the scroll rates
 * and texture scales, and each change rebuilds two wrap parameters. Every frame UpdateParameters
 * advances those parameters by dt and passes them to the shader together with the raw scale
 * values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using System.ComponentModel;

namespace TBS
{
	[APTSizeConstrainProportion(false)]
	[APTCategory("FX")]
	[APTExport]
	public class RiverEffectActor : EffectActor
	{
		[Category("Effect")]
		public float ScrollURate
		{
			set
			{
				m_scrollURate = value;
				UpdateScrollRates();
			}

			get
			{
				return m_scrollURate;
			}
		}

		[Category("Effect")]
		public float ScrollVRate
		{
			set
			{
				m_scrollVRate = value;
				UpdateScrollRates();
			}

			get
			{
				return m_scrollVRate;
			}
		}

		[Category("Effect")]
		public float ScaleWidth
		{
			set
			{
				m_scaleWidth = value;
				UpdateScrollRates();
			}

			get
			{
				return m_scaleWidth;
			}
		}

		[Category("Effect")]
		public float ScaleFlowLength
		{
			set
			{
				m_scaleFlowLength = value;
				UpdateScrollRates();
			}

			get
			{
				return m_scaleFlowLength;
			}
		}

		protected float m_scrollURate = -0.05f;
		protected float m_scrollVRate = 0.10f;
		protected float m_scaleWidth = 1.0f;
		protected float m_scaleFlowLength = 4.0f;

		private EffectActor.WrapParam m_curScrollU;
		private EffectActor.WrapParam m_curScrollV;

		/// <summary>
		/// Mirror addressing on both axes; the constructor makes it the base sampler state.
		/// </summary>
		private SamplerState m_mirrorState = new SamplerState{AddressU=TextureAddressMode.Mirror, AddressV=TextureAddressMode.Mirror};

		public RiverEffectActor() : base()
		{
			Shader = "Shaders\\ShogunRiver";
			ColorTexture = "Maps\\wave_color";

			m_baseSamplerState = m_mirrorState;
			
		}

		public override void InitShader()
		{
			base.InitShader();
			// Rebuilds both wrap parameters from the current field values after the base shader
			// setup.
			UpdateScrollRates();
		}

		private void UpdateScrollRates()
		{
			// Scales between 0 and 1 are inverted, e.g. 0.5 becomes 2, while 1 or more, zero and
			// negative values pass unchanged. With the defaults, U gets (−0.05, −5) and V gets
			// (0.10, 40).
			float scaleWidth = (m_scaleWidth > 0.0f && m_scaleWidth < 1.0f) ? 1.0f / m_scaleWidth : m_scaleWidth;
			m_curScrollU = new EffectActor.WrapParam(m_scrollURate, (scaleWidth * m_scrollURate) * 100.0f);

			float scaleFlowLength = (m_scaleFlowLength > 0.0f && m_scaleFlowLength < 1.0f) ? 1.0f / m_scaleFlowLength : m_scaleFlowLength;
			m_curScrollV = new EffectActor.WrapParam(m_scrollVRate, (scaleFlowLength *m_scrollVRate) * 100.0f);
		}

		public override void RemovedFromWorld()
		{
			base.RemovedFromWorld();
		}

		protected override void UpdateParameters(Camera aCamera, float dt, GraphicsDevice aDevice)
		{
			base.UpdateParameters(aCamera, dt, aDevice);

			// Parameter names must match those declared in the shader; the two scales are sent as
			// set, not inverted.
			m_Effect.Parameters["scrollURate"].SetValue(m_curScrollU.UpdateAndGet(dt));
			m_Effect.Parameters["scrollVRate"].SetValue(m_curScrollV.UpdateAndGet(dt));
			m_Effect.Parameters["scaleWidth"].SetValue(m_scaleWidth);
			m_Effect.Parameters["scaleFlowLength"].SetValue(m_scaleFlowLength);
		}

		public override void Update(GameTime aTime)
		{
			base.Update(aTime);
		}

		protected override void UpdateTextures(GraphicsDevice aDevice, ref int slot)
		{
			base.UpdateTextures(aDevice, ref slot);
		}

		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{
			base.Render(aCamera, aDevice);
		}
	}
}
