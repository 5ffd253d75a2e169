using System;
using AngelXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA
{
    //Microsoft Windows
#if WINDOWS_STOREAPP && WINDOWS
    using SharpDX.Direct3D11;
    
    // This class provides the actual DirectX bytecode for Windows when building on a Windows 8 platform.
    // The bytecode will be selected based on the GraphicsAdapter (eg: level 9_1, level 9_3, level 10, level 11)
    internal static class Win8Shaders
    {
        /// <summary>
        /// Gets shader bytecode using graphics device.
        /// </summary>
        /// <param name="device">Graphics device.</param>
        /// <param name="type">Specific shaders.</param>
        /// <returns>Shader bytecode.</returns>
        public static byte[] GetVertex(GraphicsDevice device, ShaderType type)
        {
            var device11 = (Device)(device.NativeDevice.D3DDevice);
            if (device11.FeatureLevel == SharpDX.Direct3D.FeatureLevel.Level_9_1
                || device11.FeatureLevel == SharpDX.Direct3D.FeatureLevel.Level_9_2)
            {
                if (type == ShaderType.SpritePartColorTint)
                    return ShaderByteCode_4_0_level_9_1.SpritePartColorTintVertexByteCode;
                else if (type == ShaderType.SimpleSprite)
                    return ShaderByteCode_4_0_level_9_1.SimpleSpriteVertexByteCode;
                else if (type == ShaderType.Blend_Multiply)
                    return ShaderByteCode_4_0_level_9_1.Blend_MultiplyVertexByteCode;
                else if (type == ShaderType.Blend_SoftLight)
                    return ShaderByteCode_4_0_level_9_1.Blend_SoftLightVertexByteCode;
                else if (type == ShaderType.MultiTexture)
                    return ShaderByteCode_4_0_level_9_1.MultiTextureVertexByteCode;
            }
            else if (device11.FeatureLevel == SharpDX.Direct3D.FeatureLevel.Level_9_3)
            {
                if (type == ShaderType.SpritePartColorTint)
                    return ShaderByteCode_4_0_level_9_3.SpritePartColorTintVertexByteCode;
                else if (type == ShaderType.SimpleSprite)
                    return ShaderByteCode_4_0_level_9_3.SimpleSpriteVertexByteCode;
                else if (type == ShaderType.Blend_Multiply)
                    return ShaderByteCode_4_0_level_9_3.Blend_MultiplyVertexByteCode;
                else if (type == ShaderType.Blend_SoftLight)
                    return ShaderByteCode_4_0_level_9_3.Blend_SoftLightVertexByteCode;
                else if (type == ShaderType.MultiTexture)
                    return ShaderByteCode_4_0_level_9_3.MultiTextureVertexByteCode;
            }
            else
            {
                if (type == ShaderType.SpritePartColorTint)
                    return ShaderByteCode_4_0.SpritePartColorTintVertexByteCode;
                else if (type == ShaderType.SimpleSprite)
                    return ShaderByteCode_4_0.SimpleSpriteVertexByteCode;
                else if (type == ShaderType.Blend_Multiply)
                    return ShaderByteCode_4_0.Blend_MultiplyVertexByteCode;
                else if (type == ShaderType.Blend_SoftLight)
                    return ShaderByteCode_4_0.Blend_SoftLightVertexByteCode;
                else if (type == ShaderType.MultiTexture)
                    return ShaderByteCode_4_0.MultiTextureVertexByteCode;
            }
            throw new NotImplementedException("VertexByteCode for '" + type.ToString() + "' is not yet available");
        }
        /// <summary>
        /// Gets shader bytecode using graphics device.
        /// </summary>
        /// <param name="device">Graphics device.</param>
        /// <param name="type">Specific shaders.</param>
        /// <returns>Shader bytecode.</returns>
        public static byte[] GetPixel(GraphicsDevice device, ShaderType type)
        {
            var device11 = (Device)(device.NativeDevice.D3DDevice);
            if (device11.FeatureLevel == SharpDX.Direct3D.FeatureLevel.Level_9_1
                || device11.FeatureLevel == SharpDX.Direct3D.FeatureLevel.Level_9_2)
            {
                if (type == ShaderType.SpritePartColorTint)
                    return ShaderByteCode_4_0_level_9_1.SpritePartColorTintPixelByteCode;
                else if (type == ShaderType.SimpleSprite)
                    return ShaderByteCode_4_0_level_9_1.SimpleSpritePixelByteCode;
                else if (type == ShaderType.Blend_Multiply)
                    return ShaderByteCode_4_0_level_9_1.Blend_MultiplyPixelByteCode;
                else if (type == ShaderType.Blend_SoftLight)
                    return ShaderByteCode_4_0_level_9_1.Blend_SoftLightPixelByteCode;
                else if (type == ShaderType.MultiTexture)
                    return ShaderByteCode_4_0_level_9_1.MultiTexturePixelByteCode;
            }
            else if (device11.FeatureLevel == SharpDX.Direct3D.FeatureLevel.Level_9_3)
            {
                if (type == ShaderType.SpritePartColorTint)
                    return ShaderByteCode_4_0_level_9_3.SpritePartColorTintPixelByteCode;
                else if (type == ShaderType.SimpleSprite)
                    return ShaderByteCode_4_0_level_9_3.SimpleSpritePixelByteCode;
                else if (type == ShaderType.Blend_Multiply)
                    return ShaderByteCode_4_0_level_9_3.Blend_MultiplyPixelByteCode;
                else if (type == ShaderType.Blend_SoftLight)
                    return ShaderByteCode_4_0_level_9_3.Blend_SoftLightPixelByteCode;
                else if (type == ShaderType.MultiTexture)
                    return ShaderByteCode_4_0_level_9_3.MultiTexturePixelByteCode;
            }
            else
            {
                if (type == ShaderType.SpritePartColorTint)
                    return ShaderByteCode_4_0.SpritePartColorTintPixelByteCode;
                else if (type == ShaderType.SimpleSprite)
                    return ShaderByteCode_4_0.SimpleSpritePixelByteCode;
                else if (type == ShaderType.Blend_Multiply)
                    return ShaderByteCode_4_0.Blend_MultiplyPixelByteCode;
                else if (type == ShaderType.Blend_SoftLight)
                    return ShaderByteCode_4_0.Blend_SoftLightPixelByteCode;
                else if (type == ShaderType.MultiTexture)
                    return ShaderByteCode_4_0.MultiTexturePixelByteCode;
            }
            throw new NotImplementedException("PixelByteCode for '" + type.ToString() + "' is not yet available");
        }
    }
#endif
}
