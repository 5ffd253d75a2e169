/*
 * Compile-time boolean switches, all false here; being const, any check against them is settled
 * when compiling.
 */
namespace AngelXNA
{
    public class BuildFlags
    {
        public const bool mDISPLAY_BUILD_NUM = false;

        public const bool mTESTMAPS_SP = false;
        public const bool mTESTMAPS_MP = false;

        public const bool mFESTIVAL_BUILD = false;
        public const bool mPROFILING_STATS = false;
        public const bool mLOADING_STATS = false;

        public const bool mESRB_SKIPPABLE = false;
    }
}
