/*
 * Holds two state enums, one for a profile and one for a cloud file.
 */
using Microsoft.Xna.Framework;

namespace TBS
{
    public enum TBSProfileState
    {
        None,
        Exists,
        Error
    };

    public enum CloudFileState
    {
        None,
        NeedsRequest,
        Requested,
        FileExists,
        NoFile,
        Invalid
    };
}
