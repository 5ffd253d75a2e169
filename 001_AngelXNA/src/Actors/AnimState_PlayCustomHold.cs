namespace AngelXNA.Actors
{
    /// <summary>
    /// Plays its animation once and holds the last frame: the state never finishes on its own
    /// and is only left when the machine is sent elsewhere.
    /// </summary>
    public class AnimState_PlayCustomHold : AnimState_PlayCustom
    {
        public AnimState_PlayCustomHold(string animName)
            : base(animName)
        {
        }

        public override bool IsFinished()
        {
            return false;
        }
    }
}
