using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using AngelXNA.Diagnostic;
using AngelXNA.Resources;
using AngelXNA.Screens;
using SharpSerializer;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA.Actors
{
    /// <summary>
    /// Holds no state; its constructor does nothing.
    /// </summary>
    public class ActorArchetypeContainer
    {
        #region Constructor

        public ActorArchetypeContainer()
        {
        }
        #endregion
    }  // class ActorArchetypeContainer
} // namespace AngelXNA.Actors
