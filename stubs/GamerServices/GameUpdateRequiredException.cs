// Stands in for XNA 4's Microsoft.Xna.Framework.GamerServices.GameUpdateRequiredException, which the
// engine catches around gamer-services start-up and update. Written by helper E (sound-storage-net),
// to whom the type was given; the rest of stubs/GamerServices is helper F's.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Raised when the online service asks for a newer version of the game first.
    /// </summary>
    public class GameUpdateRequiredException : Exception
    {
        public GameUpdateRequiredException()
            : base("A game update is required before the online service can be used.")
        {
        }
    }
}
