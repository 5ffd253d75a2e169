using System;

namespace AngelXNA.Infrastructure
{
    [Flags]
    public enum RenderReqs
    {
        NONE = 0,        
        MIN_DECORATIONS = 1 << 1,
        MIN_OVERLAYS = 1 << 2,
        MIN_SPIRITWALL = 1 << 3,
        MIN_GLEAM = 1 << 4,
        PLATFORM_TOO_SLOW = 1 << 5,
        SINGLE_SHADER = 1 << 6,
        MIN_BAMBOO = 1 << 7,   
        ZERO_OVERLAYS = 1 << 8,
        NO_BEACHGRASS = 1 << 9,
        MED_SPIRITWALL = 1 << 10,
        /// <summary>
        /// 1018 sets every flag from MIN_DECORATIONS to NO_BEACHGRASS except MIN_OVERLAYS.
        /// </summary>
        MIN_SUPPORT = 1018,
        /// <summary>
        /// 254 sets MIN_DECORATIONS through MIN_BAMBOO.
        /// </summary>
        MED_SUPPORT = (1 << 8) - 2,
        /// <summary>
        /// 1142 adds MED_SPIRITWALL to MIN_DECORATIONS, MIN_OVERLAYS, MIN_GLEAM, PLATFORM_TOO_SLOW
        /// and SINGLE_SHADER.
        /// </summary>
        MED_SUPPORT_PLUS = 1142,
        FULL_SUPPORT = 1 << 11,
        /// <summary>
        /// Shogun units swap in their insect texture parts.
        /// </summary>
        INC_INSECT = 1 << 12,
        /// <summary>
        /// Rice paddy outlines draw under the paddies instead of over them.
        /// </summary>
        DuelHunters = 1 << 13,
    }
}
