namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// Content slots shared by kinds of content, as opposed to a level's or cutscene's own slot.
    /// Animations live in slot 0, which is never unloaded, so shared effect actors keep them.
    /// </summary>
    public static class ContentSlotCategories
    {
        public const int CATEGORY_ANIMATIONS = 0;
    }
}
