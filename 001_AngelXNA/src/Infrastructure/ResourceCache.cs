/*
 * Pools cloneable resources by string key. AddResource appends to a per-key list and ignores null
 * resources. GetResource returns an entry whose IsInUse reports false; when no entry is free, it
 * clones the list's first entry, stores the clone under the same key and returns it.
 */
using System.Collections.Generic;

namespace AngelXNA.Infrastructure
{
    public class ResourceCache
    {
        private Dictionary<string, List<ICacheableResource>> m_cache = new Dictionary<string, List<ICacheableResource>>();

        public ResourceCache()
        {
        }

        public void AddResource(string identifier, ICacheableResource res)
        {
            if (res == null)
                return;

            List<ICacheableResource> resList = null;
            if (!m_cache.ContainsKey(identifier))
            {
                resList = new List<ICacheableResource>();
                m_cache.Add(identifier, resList);
            }
            else
            {
                resList = m_cache[identifier];
            }

            if (resList != null)
                resList.Add(res);
        }

        public ICacheableResource GetResource(string identifier)
        {
            // An unknown key yields null; no clone is made.
            if (!m_cache.ContainsKey(identifier))
                return null;

            List<ICacheableResource> resList = m_cache[identifier];
            ICacheableResource res = null;
            ICacheableResource firstRe = null;
            for (int i = 0; i < resList.Count; ++i)
            {
                if (firstRe == null)
                    firstRe = resList[i];
                // When several entries are free, the last free one in the list is returned,
                // because each later match overwrites res.
                if (resList[i] != null && !resList[i].IsInUse())
                    res = resList[i];
            }

            // Example: a key holding two in-use entries yields a clone of the first entry, and
            // that key's list grows to three.
            if (res == null && firstRe != null)
            {
                res = firstRe.Clone() as ICacheableResource;
                resList.Add(res);
            }

            return res;
        }
    }
}
