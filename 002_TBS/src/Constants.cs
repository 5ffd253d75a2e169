namespace TBS
{
    /// <summary>
    /// Small numeric constants shared by the game's geometry code.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// A distance small enough to stop short of a line without a visible gap.
        /// </summary>
        public const float ONEHUNDREDTH = 0.01f;
    }
}
