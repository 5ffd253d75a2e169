/*
 * Compares XNA Keys values by equality and hashes each one to its integer enum value, for use as a
 * dictionary comparer.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace AngelXNA.Input
{
    public class KeyEqualityComparer : IEqualityComparer<Keys>
    {
        private static KeyEqualityComparer s_instance;
        /// <summary>
        /// The shared instance is created on first read and reused after that.
        /// </summary>
        public static KeyEqualityComparer Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new KeyEqualityComparer();
                return s_instance;
            }
        }

        public bool Equals(Keys a, Keys b)
        {
            return (a == b);
        }

        public int GetHashCode(Keys obj)
        {
            return (int)obj;
        }
    }
}
