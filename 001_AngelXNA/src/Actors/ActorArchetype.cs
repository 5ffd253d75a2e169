/*
 * Keeps a global registry from name to archetype: the named constructor and the Name setter add
 * the instance, and a later name overwrites any earlier holder of that key.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA.Actors
{
    // Basic info needed for any class of Actor to use with Actor data
    public class ActorArchetype
    {
        protected static Dictionary<string, ActorArchetype> s_allArchetypes = new Dictionary<string, ActorArchetype>();
        public static Dictionary<String, ActorArchetype> AllArchetypes { get { return s_allArchetypes; } }

        private string m_name;
        public string Name
        {
            get { return m_name; }
            set
            {
                if (m_name != null && m_name.Length > 0)
                {
                    // Renaming keeps the old key in the dictionary, with null as its value.
                    AllArchetypes[m_name] = null;
                }
                m_name = value;
                AllArchetypes[m_name] = this;
            }
        }

        public Vector2 Position { get; set; }

        /// <summary>
        /// Subclasses using this constructor stay out of the registry until Name is set.
        /// </summary>
        protected ActorArchetype() { }

        public ActorArchetype(string name) 
        { 
            m_name = name;
            AllArchetypes[m_name] = this;
        }

        public virtual bool CanMoveThroughCollisionColor(Color c) { return true; }
    }
}  // namespace AngelXNA.Actors
