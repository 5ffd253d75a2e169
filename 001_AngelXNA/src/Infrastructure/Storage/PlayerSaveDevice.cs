using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace AngelXNA.Infrastructure.Storage
{
    /// <summary>
    /// A save device of one player: it selects that player's StorageDevice.
    /// </summary>
    public class PlayerSaveDevice : SaveDevice
    {
        public PlayerIndex Player { get; private set; }

        public PlayerSaveDevice(PlayerIndex player)
        {
            Player = player;
        }

        protected override IAsyncResult BeginSelectDevice(AsyncCallback callback)
        {
            return StorageDevice.BeginShowSelector(Player, callback, null);
        }
    }
}
