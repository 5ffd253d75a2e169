/*
 * Two continuity modes stored in a byte; Smooth is zero, the default.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;

namespace AngelXNA.Anim
{
    public enum CurveContinuity : byte
    {
        Smooth = 0,
        Step
    };
}
