/*
 * Lists the shader kinds: sprite tinting, simple sprites, two blend modes and multi-texture.
 */
namespace AngelXNA
{
    public enum ShaderType
    {
        SpritePartColorTint,
        SimpleSprite,
        Blend_Multiply,
        Blend_SoftLight,
        MultiTexture
    }

}
