namespace AngelXNA.Actors
{
    /// <summary>
    /// Loops its animation (or plays nothing when it has none) and never finishes on its own.
    /// </summary>
    public class AnimState_Idle : AnimState_PlayCustom
    {
        public AnimState_Idle()
        {
            m_bLooping = true;
        }

        public AnimState_Idle(string animName)
            : base(animName)
        {
            m_bLooping = true;
        }

        public override bool IsFinished()
        {
            return false;
        }
    }
}
