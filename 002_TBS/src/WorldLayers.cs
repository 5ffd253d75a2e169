namespace TBS
{
    /// <summary>
    /// Names of the world's render layers that actions add their effects to.
    /// </summary>
    public static class WorldLayers
    {
        public const string UNITS = "Units";
        public const string FLAMES = "Flames";
    }
}
