/*
 * Lists four content kinds: textures, shaders and two file formats.
 */
namespace AngelXNA.Infrastructure
{
    public enum EditorContentType
    {
        Texture,
        Shader,
        ASEFile,
        APTFile, // particle file
    }
}
