namespace AngelXNA.Actors
{
    /// <summary>
    /// A death animation: played once, then held on its last frame.
    /// </summary>
    public class AnimState_Dead : AnimState_PlayCustomHold
    {
        public AnimState_Dead(string animName)
            : base(animName)
        {
        }
    }
}
