using System.Collections.Generic;

namespace AngelXNA.Actors
{
    /// <summary>
    /// An animation instance that plays some parts' tracks on other parts: after
    /// SwapParts(a, b), b is posed and drawn where the animation puts a, and a takes b's track
    /// (or is left out when b has none). Swaps apply from the next time an animation is set.
    /// </summary>
    public class SpriteAnimPartSwap : SpriteAnim
    {
        private List<KeyValuePair<SpritePart, SpritePart>> m_swaps = new List<KeyValuePair<SpritePart, SpritePart>>();

        public SpriteAnimPartSwap(Sprite owner)
            : base(owner)
        {
        }

        public void SwapParts(SpritePart original, SpritePart replacement)
        {
            if (original == null || replacement == null || original == replacement)
                return;
            m_swaps.Add(new KeyValuePair<SpritePart, SpritePart>(original, replacement));
            m_bNeedSync = true;
        }

        public void RemoveAllPartSwaps()
        {
            m_swaps.Clear();
            m_bNeedSync = true;
        }

        protected override void SyncPartCache(SpriteAnimData anim)
        {
            base.SyncPartCache(anim);

            for (int i = 0; i < m_swaps.Count; ++i)
            {
                SpritePart original = m_swaps[i].Key;
                SpritePart replacement = m_swaps[i].Value;
                int originalSlot = m_partCache.IndexOf(original);
                if (originalSlot < 0)
                    continue;

                int replacementSlot = m_partCache.IndexOf(replacement);
                int originalTrack = original.m_curAnimTrackIndex;
                m_partCache[originalSlot] = replacement;
                if (replacementSlot >= 0)
                {
                    m_partCache[replacementSlot] = original;
                    original.m_curAnimTrackIndex = replacement.m_curAnimTrackIndex;
                }
                else
                {
                    original.m_curAnimTrackIndex = -1;
                }
                replacement.m_curAnimTrackIndex = originalTrack;
            }
        }
    }
}
