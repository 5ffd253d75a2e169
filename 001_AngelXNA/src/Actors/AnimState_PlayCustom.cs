using System;

namespace AngelXNA.Actors
{
    /// <summary>
    /// Plays one named animation of the machine's sprite. Without Looping the state finishes
    /// when the animation reaches its end, or at once if the sprite has no such animation.
    /// </summary>
    public class AnimState_PlayCustom : AnimState
    {
        protected string m_animName = "";
        protected bool m_bAnimStarted;

        public AnimState_PlayCustom()
        {
        }

        public AnimState_PlayCustom(string animName)
        {
            m_animName = animName;
        }

        public string AnimName
        {
            get { return m_animName; }
            set { m_animName = value; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            m_bAnimStarted = PlayAnim();
        }

        /// <summary>
        /// Starts the animation on the sprite; false when there is no sprite or no animation of
        /// that name.
        /// </summary>
        protected virtual bool PlayAnim()
        {
            Sprite sprite = (m_owner != null) ? m_owner.Sprite : null;
            if (sprite == null || string.IsNullOrEmpty(m_animName))
                return false;

            bool bFound;
            if (m_bBlendEnable)
                bFound = sprite.PlayAnim(m_animName, m_bLooping);
            else
                bFound = sprite.PlayAnimNoBlend(m_animName, m_bLooping);

            m_duration = bFound ? sprite.GetAnimDuration(m_animName) : 0.0f;
            return bFound;
        }

        /// <summary>
        /// True while the sprite still plays this state's animation.
        /// </summary>
        protected bool IsAnimPlaying()
        {
            Sprite sprite = (m_owner != null) ? m_owner.Sprite : null;
            if (!m_bAnimStarted || sprite == null || !sprite.IsPlaying)
                return false;
            int index = sprite.CurrentAnimIndex;
            return index >= 0 && index < sprite.Anims.Count &&
                string.Compare(sprite.Anims[index].Name, m_animName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override bool IsFinished()
        {
            if (m_bLooping)
                return false;
            return !IsAnimPlaying();
        }
    }
}
