/*
 * Runs the MultiTexture shader pair with up to eight textures and eight colours. Callers fill
 * bufferData, a transform plus one Vector4 colour per slot, and the Textures array.
 * ApplyConstantData then uploads the struct to the constant buffer made in the constructor and
 * binds each non-null texture to the pixel-shader slot matching its index. Dispose frees that
 * buffer before the base effect.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using SharpDX;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector4 = Microsoft.Xna.Framework.Vector4;

namespace AngelXNA.Actors
{
    public class MultiTextureEffect : Effect
    {
        /// <summary>
        /// Layout must match the shader: a 64-byte matrix plus 8 × 16 bytes of colour gives 192
        /// bytes, a multiple of 16 as Direct3D constant buffers need.
        /// </summary>
        public struct MultiTextureEffectConstantBuffer
        {
            public Matrix WVP;
            public Vector4 Color1, Color2, Color3, Color4, Color5, Color6, Color7, Color8;
        }

        public MultiTextureEffectConstantBuffer bufferData;

        /// <summary>
        /// Entry i binds to pixel-shader slot i, and the length of eight matches the fixed bound of
        /// the loop in ApplyConstantData.
        /// </summary>
        public Texture2D[] Textures = new Texture2D[8];

        public MultiTextureEffect(GraphicsDevice graphics)
            : base(graphics, null, Win8Shaders.GetVertex(graphics, ShaderType.MultiTexture),
            Win8Shaders.GetPixel(graphics, ShaderType.MultiTexture))
        {
            NativeEffect.ConstantBuffer = new Buffer(graphics.NativeDevice.D3DDevice, Utilities.SizeOf<MultiTextureEffectConstantBuffer>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, Utilities.SizeOf<MultiTextureEffectConstantBuffer>());
        }

        public override void ApplyConstantData(GraphicsDevice device)
        {
            device.D3DContext.UpdateSubresource(ref bufferData, this.NativeEffect.ConstantBuffer);
            // Null entries are skipped, so those slots keep whatever view was bound to them
            // earlier.
            for (int i = 0; i < 8; ++i)
            {
                if (Textures[i] != null)
                {
                    device.D3DContext.PixelShader.SetShaderResource(i, Textures[i].NativeTexture.NativeShaderResourceView);
                }
            }
        }

        public override void Dispose()
        {
            // Skips a null effect, a missing buffer or one already released, so a second Dispose
            // does not release the buffer again.
            if (NativeEffect != null && NativeEffect.ConstantBuffer != null && !NativeEffect.ConstantBuffer.IsDisposed)
            {
                NativeEffect.ConstantBuffer.Dispose();
            }

            base.Dispose();
        }
    }
}
