/*
 * Declares an empty archetype container class whose only member is a parameterless constructor
 * that does nothing.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA.Actors
{
    public class ActorArchetypeContainer
    {
        #region Constructor

        public ActorArchetypeContainer()
        {
        }
        #endregion
    }  // class ActorArchetypeContainer
} // namespace AngelXNA.Actors
