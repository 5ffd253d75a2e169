/*
 * Lazily creates a single shared ParticleActorCache the first time Instance is read, then returns
 * that same object on every later read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using AngelXNA.Infrastructure;

namespace AngelXNA.Actors
{
    public class ParticleActorCache : ResourceCache
    {
        /// <summary>
        /// Null until Instance is first read.
        /// </summary>
        static private ParticleActorCache s_instance = null;
        public static ParticleActorCache Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new ParticleActorCache();

                return s_instance;
            }
        }
    }
}
