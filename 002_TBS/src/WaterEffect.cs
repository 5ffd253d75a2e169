/*
 * Wraps the ocean and river shader pairs from Win8Shaders as Effect subclasses, each owning a
 * Direct3D 11 constant buffer. Callers fill the public bufferData struct, directly or through the
 * WVP property. Those values reach the GPU only when ApplyConstantData copies the whole struct
 * into the buffer with UpdateSubresource. GetHashCode mixes the pixel shader bytecode with the
 * parameter fields, and Dispose releases the constant buffer before the base disposal.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharpDX.Direct3D11;

namespace TBS
{
    public class OceanEffect : Effect
    {
        /// <summary>
        /// Copied byte for byte into the constant buffer, so field order and types fix the layout
        /// the ocean shaders read. The 64-byte matrix, six 8-byte vectors (48) and three floats
        /// (12) make 124 bytes. _unusedPad brings the total to 128, a multiple of 16 as Direct3D 11
        /// requires for constant buffer sizes.
        /// </summary>
        public struct OceanEffectConstantBuffer
        {
            public Matrix WVP;
            public Vector2 speed;
            public Vector2 freq;
            public Vector2 veinFreq;
            public Vector2 veinSpeed;
            public Vector2 waveFreq;
            public Vector2 waveSpeed;

            public float veinScanSpeed;
            public float waveScanSpeed;
            public float lookupScrollSpeed;

            private float _unusedPad;
        }
        
        public OceanEffectConstantBuffer bufferData;

        public OceanEffect(GraphicsDevice graphics)
            : base(graphics, null, Win8Shaders.GetVertex(graphics, ShaderType.Ocean2D), Win8Shaders.GetPixel(graphics, ShaderType.Ocean2D))
        {
            // The buffer is sized from the struct and created with default usage and no CPU
            // access, which is why updates go through UpdateSubresource rather than mapping.
            NativeEffect.ConstantBuffer = new Buffer(graphics.NativeDevice.D3DDevice,
                SharpDX.Utilities.SizeOf<OceanEffectConstantBuffer>(),
                ResourceUsage.Default,
                BindFlags.ConstantBuffer,
                CpuAccessFlags.None,
                ResourceOptionFlags.None,
                SharpDX.Utilities.SizeOf<OceanEffectConstantBuffer>());
        }

        public override void ApplyConstantData(GraphicsDevice device)
        {
            device.D3DContext.UpdateSubresource(ref bufferData, NativeEffect.ConstantBuffer);
        }

        public override int GetHashCode()
        {
            // XOR of the pixel shader bytecode hash and each parameter except the padding. Two
            // ocean effects with the same shader and the same values therefore hash alike, and
            // changing a parameter most likely changes the hash.
            return psByteCode.GetHashCode() ^
                bufferData.freq.GetHashCode() ^
                bufferData.lookupScrollSpeed.GetHashCode() ^
                bufferData.speed.GetHashCode() ^
                bufferData.veinFreq.GetHashCode() ^
                bufferData.veinScanSpeed.GetHashCode() ^
                bufferData.veinSpeed.GetHashCode() ^
                bufferData.waveFreq.GetHashCode() ^
                bufferData.waveScanSpeed.GetHashCode() ^
                bufferData.waveSpeed.GetHashCode() ^
                bufferData.WVP.GetHashCode();
        }

        public Matrix WVP
        {
            get { return bufferData.WVP; }
            set { bufferData.WVP = value; }
        }

        public override void Dispose()
        {
            // Checks for a missing native effect, a missing buffer and an already disposed buffer,
            // so a repeated Dispose does not release the buffer twice.
            if (NativeEffect != null && NativeEffect.ConstantBuffer != null && !NativeEffect.ConstantBuffer.IsDisposed)
            {
                NativeEffect.ConstantBuffer.Dispose();
            }
	        base.Dispose();
        }
    }

    public class RiverEffect : Effect
    {
        /// <summary>
        /// The 64-byte matrix plus four 4-byte floats come to exactly 80 bytes, already a multiple
        /// of 16, so no padding field is needed here.
        /// </summary>
        public struct RiverEffectConstantBuffer
        {
            public Matrix WVP;
            public float scrollURate;
            public float scrollVRate;
            public float scaleWidth;
            public float scaleFlowLength;
        }

        public RiverEffectConstantBuffer bufferData;

        public RiverEffect(GraphicsDevice graphics)
            : base(graphics, null, Win8Shaders.GetVertex(graphics, ShaderType.River), Win8Shaders.GetPixel(graphics, ShaderType.River))
        {
            NativeEffect.ConstantBuffer = new Buffer(graphics.NativeDevice.D3DDevice, 
                SharpDX.Utilities.SizeOf<RiverEffectConstantBuffer>(),
                ResourceUsage.Default,
                BindFlags.ConstantBuffer,
                CpuAccessFlags.None,
                ResourceOptionFlags.None,
                SharpDX.Utilities.SizeOf<RiverEffectConstantBuffer>());
        }

        public override int GetHashCode()
        {
            return psByteCode.GetHashCode() ^
                bufferData.scaleFlowLength.GetHashCode() ^
                bufferData.scaleWidth.GetHashCode() ^
                bufferData.scrollURate.GetHashCode() ^
                bufferData.scrollVRate.GetHashCode() ^
                bufferData.WVP.GetHashCode();
        }

        public override void ApplyConstantData(GraphicsDevice device)
        {
            // Uploads the full struct; edits to bufferData or WVP do not affect drawing until this
            // runs.
            device.D3DContext.UpdateSubresource(ref bufferData, NativeEffect.ConstantBuffer);
        }

        public Matrix WVP
        {
            get { return bufferData.WVP; }
            set { bufferData.WVP = value; }
        }

        public override void Dispose()
        {
            if (NativeEffect != null && NativeEffect.ConstantBuffer != null && !NativeEffect.ConstantBuffer.IsDisposed)
            {
                NativeEffect.ConstantBuffer.Dispose();
            }
            base.Dispose();
        }
    }
}
