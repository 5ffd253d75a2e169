using AngelXNA.Infrastructure;

namespace AngelXNA.UI
{
    /// <summary>
    /// Content slots the UI loads its textures into.
    /// </summary>
    public static class UISlots
    {
        /// <summary>
        /// Backgrounds and frames shared by every screen; the slot is never unloaded.
        /// </summary>
        public const int BackgroundContent = ContentSlotCategories.CATEGORY_ANIMATIONS;
    }
}
