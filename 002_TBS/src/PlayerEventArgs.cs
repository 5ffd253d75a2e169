/*
 * Event argument types that carry a TBSPlayer; subclasses add a RemovePlayer flag for controller
 * disconnects, or the Gamer involved.
 */
using System;

using Microsoft.Xna.Framework.GamerServices;

namespace TBS
{
    public class PlayerEventArgs : EventArgs
    {
        public TBSPlayer Player { get; set; }
    }

    public class PlayerControllerDisconnectEventArgs : PlayerEventArgs
    {
        public bool RemovePlayer { get; set; }
    }

    public class GamerEventArgs : PlayerEventArgs
    {
        public Gamer Gamer { get; set; }
    }
}
