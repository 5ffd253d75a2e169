/*
 * Shares one animated Sprite per animation among many actors, so they don't each animate their own
 * copy. The constructor fetches the cached source sprite, puts it in slot 0, fills each remaining
 * slot with a clone, and sets every sprite's Actor to the cache. The cache is itself an Actor. It
 * joins the world at construction in the editor, or through StaticStartGame, and its Update then
 * advances every sprite each frame unless the screen is paused. Render draws nothing; users draw
 * the shared sprites themselves after calling PrepareUser. StaticEndGame removes the caches from
 * the world but keeps them listed for the next game.
 */
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    public class SpriteAnimInstanceCache : Actor
    {
        /// <summary>
        /// Every cache ever constructed is added here, and nothing in this class removes one.
        /// </summary>
        private static List<SpriteAnimInstanceCache> s_allCaches = new List<SpriteAnimInstanceCache>();

        private Sprite[] m_cache;

        public int Length
        {
            get
            {
                return m_cache.Length;
            }
        }

        public static void StaticStartGame()
        {
            for (int i = 0; i < s_allCaches.Count; i++)
            {
                // A null Layer means the cache isn't in the world yet, which stops it being added
                // twice.
                if (s_allCaches[i].Layer == null)
                {
                    World.Instance.Add(s_allCaches[i]);
                }
            }
        }

        public static void StaticEndGame()
        {
            for (int i = 0; i < s_allCaches.Count; i++)
            {
                World.Instance.Remove(s_allCaches[i]);
            }
        }

        public SpriteAnimInstanceCache(string fileName)
        {
            s_allCaches.Add(this);

            Sprite source = AngelXNA.Actors.Sprite.GetCachedSprite(fileName, true);
            if (source != null)
            {
                // There is one slot per animation, and slot i is meant to play animation i.
                m_cache = new Sprite[source.Anims.Count];
                m_cache[0] = source;
                m_cache[0].Actor = this;
                for (int i = 1; i < m_cache.Length; i++)
                {
                    m_cache[i] = source.Clone(true);
                    m_cache[i].Actor = this;
                }
            }

            if (World.Instance.IsEditor)
            {
                World.Instance.Add(this);
            }
        }

        public void PrepareUser(Actor user, bool useActorSize, int index)
        {
            if (useActorSize)
            {
                m_cache[index].Size = user.Size;
            }

            // Only the first user of a slot starts it; later users share the running sprite.
            if (!m_cache[index].IsPlaying)
            {
                // For 4 slots, index 2 gives an offset of 0.25 and a time scale of 1.0. Scales run
                // from 0.75 up to just under 1.25.
                float timeOffset = 0.5f * index / m_cache.Length;
                m_cache[index].AnimTimeScale = 0.75f + timeOffset;
                m_cache[index].PlayAnim(index, true);
            }
        }

        public void PlayAll()
        {
            for (int i = 0; i < m_cache.Length; i++)
            {
                if (!m_cache[i].IsPlaying)
                {
                    // Unlike PrepareUser, this leaves each sprite's time scale unchanged.
                    m_cache[i].PlayAnim(i, true);
                }
            }
        }

        public Sprite GetInstance(int index)
        {
            return m_cache[index];
        }

        public Sprite GetInstance(string animName)
        {
            if (m_cache.Length == 0)
            {
                return null;
            }

            // Looks up the name on slot 0, because every slot is the source or a clone of it.
            // Returns null for an unknown name.
            int index = m_cache[0].GetAnimIndex(animName);
            if (index >= 0)
            {
                return m_cache[index];
            }
            return null;
        }

        public override void Update(GameTime aTime)
        {
            if ((World.Instance.GameManager != null) && (World.Instance.GameManager.GetCurrentScreen() != null) && (World.Instance.GameManager.GetCurrentScreen().IsPaused()))
            {
                return;
            }

            // All shared sprites advance by the same frame time, once per cache Update.
            float dt = (float)aTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < m_cache.Length; i++)
            {
                m_cache[i].AdvanceAnim(dt);
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
        }
    }
}
