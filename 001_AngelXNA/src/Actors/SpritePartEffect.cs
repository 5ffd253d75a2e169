/*
 * Provides the sprite-drawing effects: an abstract base that owns a constant buffer holding a
 * transform and a clip alpha, and two subclasses that select the SimpleSprite or
 * SpritePartColorTint shader pairs. Callers set WVP and ReferenceAlpha, which write into the
 * private bufferData. ApplyConstantData then copies that struct to the GPU and increments a shared
 * upload counter on Sprite. No textures are bound here. Dispose releases the buffer before the
 * base effect.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using SharpDX.Direct3D11;
using SharpDX;
using Microsoft.Xna.Framework;
using Buffer = SharpDX.Direct3D11.Buffer;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace AngelXNA.Actors
{
    public abstract class SpritePartEffect : Effect
    {
        public struct SpritePartEffectCB
        {
            public Matrix WVP;
            public float ClipAlpha;
            /// <summary>
            /// Pads the struct from 68 to 80 bytes (64 for the matrix, 4 for the float, 12 here),
            /// since Direct3D constant buffer sizes must be multiples of 16.
            /// </summary>
            Vector3 _unusedPad;
        }

        private SpritePartEffectCB bufferData;

        public SpritePartEffect(GraphicsDevice graphics, byte[] fullByteCode, byte[] vsByteCode, byte[] psByteCode)
            : base(graphics, fullByteCode, vsByteCode, psByteCode)
        {
            NativeEffect.ConstantBuffer = new Buffer(graphics.NativeDevice.D3DDevice, Utilities.SizeOf<SpritePartEffectCB>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, Utilities.SizeOf<SpritePartEffectCB>());
        }

        public override void ApplyConstantData(GraphicsDevice device)
        {
            // The counter is static, so it totals uploads across every sprite-part effect
            // instance.
            Sprite.s_SpriteEffectUploadCount++;
            device.D3DContext.UpdateSubresource(ref bufferData, this.NativeEffect.ConstantBuffer);
        }

        public Matrix WVP
        {
            get { return bufferData.WVP; }
            set { bufferData.WVP = value; }
        }

        /// <summary>
        /// Presents the clip threshold on a 0–255 scale while the shader receives 0–1. Setting 255
        /// stores 1.0 and reads back 255. The getter truncates any fractional result toward zero,
        /// and the setter does no clamping.
        /// </summary>
        public int ReferenceAlpha
        {
            get { return (int)(bufferData.ClipAlpha * 255.0f); }
            set { bufferData.ClipAlpha = value / 255.0f; }
        }

        public override int GetHashCode()
        {
            // Mixes in WVP and the clip alpha along with the pixel shader bytes, so the hash
            // changes whenever either property is set to a new value.
            return psByteCode.GetHashCode() ^ bufferData.ClipAlpha.GetHashCode() ^ bufferData.WVP.GetHashCode();
        }

        public override void Dispose()
        {
            // Skips a null effect, a missing buffer or one already released, so disposing twice
            // does not release the buffer again.
            if (NativeEffect != null && NativeEffect.ConstantBuffer != null && !NativeEffect.ConstantBuffer.IsDisposed)
            {
                NativeEffect.ConstantBuffer.Dispose();
            }

            base.Dispose();
        }
    }

    public class SpritePartEffectSimple : SpritePartEffect
    {
        public SpritePartEffectSimple(GraphicsDevice graphics)
            : base(graphics, null, Win8Shaders.GetVertex(graphics, ShaderType.SimpleSprite),
            Win8Shaders.GetPixel(graphics, ShaderType.SimpleSprite)) { }
    }

    public class SpritePartEffectOverlay : SpritePartEffect
    {
        public SpritePartEffectOverlay(GraphicsDevice graphics)
            : base(graphics, null, Win8Shaders.GetVertex(graphics, ShaderType.SpritePartColorTint),
            Win8Shaders.GetPixel(graphics, ShaderType.SpritePartColorTint)) { }
    }
}
