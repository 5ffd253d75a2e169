/*
 * Networked object contract: settable NetID, read-only IsRemote and owning NetworkGamer.
 */
using Microsoft.Xna.Framework.Net;

namespace AngelXNA.Net
{
    public interface INetGameObject
    {
        int NetID { get; set; }

        bool IsRemote { get; }

        NetworkGamer NetworkOwner { get; }
    }
}
