/*
 * Adds no members to NetworkGamer, so IsLocal still returns false.
 */
namespace AngelXNA.Net
{
    public class LocalNetworkGamer : NetworkGamer
    {
    }
}
