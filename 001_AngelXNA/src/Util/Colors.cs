namespace AngelXNA.Util
{
    /// <summary>
    /// Home of the engine's named colours; callers alias it as Colors.
    /// </summary>
    public static class Colors
    {
    }
}
