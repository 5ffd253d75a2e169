namespace AngelXNA.Actors
{
    /// <summary>
    /// Plays its animation to the end before it lets the machine go to any other state, unless
    /// Override has been called since it was entered.
    /// </summary>
    public class AnimState_NoInterrupt : AnimState_PlayCustom
    {
        private bool m_bOverride;

        public AnimState_NoInterrupt(string animName)
            : base(animName)
        {
        }

        /// <summary>
        /// Lets the next GoToState leave the state before its animation ends.
        /// </summary>
        public void Override()
        {
            m_bOverride = true;
        }

        public override void OnEnter()
        {
            m_bOverride = false;
            base.OnEnter();
        }

        public override bool CanExitFor(AnimState newState)
        {
            return m_bOverride || IsFinished();
        }
    }
}
