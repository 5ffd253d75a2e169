namespace AngelXNA.Actors
{
    /// <summary>
    /// Plays its animation starting at the time the sprite's previous animation had reached
    /// (wrapped to this animation's length), so switching between matching animations, such as
    /// talk loops, keeps them in step.
    /// </summary>
    public class AnimState_PlayCustomSynced : AnimState_PlayCustom
    {
        public AnimState_PlayCustomSynced(string animName)
            : base(animName)
        {
        }

        protected override bool PlayAnim()
        {
            Sprite sprite = (m_owner != null) ? m_owner.Sprite : null;
            float prevTime = 0.0f;
            if (sprite != null && sprite.CurrentAnimIndex >= 0)
                prevTime = sprite.GetCurrentAnim().GetTime();

            bool bFound = base.PlayAnim();
            if (bFound && m_duration > 0.0f && prevTime > 0.0f)
                sprite.GetCurrentAnim().SetTime(prevTime % m_duration);
            return bFound;
        }
    }
}
