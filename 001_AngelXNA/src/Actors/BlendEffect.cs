/*
 * Defines shader effects that transform vertices with one matrix and sample one texture, each
 * subclass picking its vertex and pixel shader pair from Win8Shaders by ShaderType. The base
 * constructor creates a GPU constant buffer sized to the struct. Callers set m_bufferData and
 * Texture, then ApplyConstantData binds the texture to pixel-shader slot 0 and copies the struct
 * into that buffer. Dispose releases the buffer before the base effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharpDX.Direct3D11;
using SharpDX;
using Matrix = Microsoft.Xna.Framework.Matrix;

namespace AngelXNA.Actors
{
    public class BlendEffect : Effect
    {
        /// <summary>
        /// Mirrors the shader's constant buffer layout: one 64-byte matrix, already a multiple of
        /// the 16 bytes Direct3D requires for constant buffer sizes.
        /// </summary>
        public struct BlendEffectConstantBufferData
        {
            public Matrix MatrixTransform;
        }

        public BlendEffectConstantBufferData m_bufferData;
        public Texture2D Texture { get; set; }

        public BlendEffect(GraphicsDevice graphics, byte[] fullByteCode, byte[] vsByteCode, byte[] psByteCode)
            : base(graphics, fullByteCode, vsByteCode, psByteCode)
        {
            // Default usage with no CPU access means the buffer is filled only through
            // UpdateSubresource, as ApplyConstantData does.
            NativeEffect.ConstantBuffer = new Buffer(graphics.NativeDevice.D3DDevice, Utilities.SizeOf<BlendEffectConstantBufferData>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, Utilities.SizeOf<BlendEffectConstantBufferData>());
        }

        public override void ApplyConstantData(GraphicsDevice device)
        {
            // Texture must be set before this call, since its shader resource view is read without
            // a null check.
            device.D3DContext.PixelShader.SetShaderResource(0, Texture.NativeTexture.NativeShaderResourceView);
            device.D3DContext.UpdateSubresource(ref m_bufferData, this.NativeEffect.ConstantBuffer);
        }

        public override int GetHashCode()
        {
            // Mixes in the current matrix, so changing m_bufferData also changes the hash.
            return this.psByteCode.GetHashCode() ^ this.Texture.GetHashCode() ^ this.m_bufferData.MatrixTransform.GetHashCode();
        }

        public override void Dispose()
        {
            // Skips a null effect, a missing buffer or one already released, so a second Dispose
            // does not dispose the buffer again.
            if (NativeEffect != null && NativeEffect.ConstantBuffer != null && !NativeEffect.ConstantBuffer.IsDisposed)
            {
                NativeEffect.ConstantBuffer.Dispose();
            }

            base.Dispose();
        }
    }

    public class BlendMultiplyEffect : BlendEffect
    {
        public BlendMultiplyEffect(GraphicsDevice graphics)
            : base(graphics, null, Win8Shaders.GetVertex(graphics, ShaderType.Blend_Multiply),
            Win8Shaders.GetPixel(graphics, ShaderType.Blend_Multiply)) { }
    }

    public class BlendSoftLightEffect : BlendEffect
    {
        public BlendSoftLightEffect(GraphicsDevice graphics)
            : base(graphics, null, Win8Shaders.GetVertex(graphics, ShaderType.Blend_SoftLight),
            Win8Shaders.GetPixel(graphics, ShaderType.Blend_SoftLight)) { }
    }
}
