// Stands in for XNA 4's Microsoft.Xna.Framework.GamerServices.GameUpdateRequiredException, which the
// engine catches around gamer-services start-up and update.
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
