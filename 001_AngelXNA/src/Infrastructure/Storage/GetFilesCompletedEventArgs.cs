/*
 * Carries the result of a file listing: the file names, optional dates, any error and the caller's
 * user state.
 */
using System;

namespace AngelXNA.Infrastructure.Storage
{
    public struct GetFilesCompletedEventArgs {
        public Exception Error { get; private set; }
        public object UserState { get; private set; }
        public string[] FileNames { get; private set; }
        public DateTime[] FileDates { get; private set; }

        /// <summary>
        /// Leaves FileDates null, so consumers must check it before pairing dates with FileNames.
        /// </summary>
        public GetFilesCompletedEventArgs(
            Exception error, string[] result, object userState)
            : this(error, result, null, userState) {
        }

        /// <summary>
        /// Stores both arrays as given, without checking that names and dates have the same length.
        /// </summary>
        public GetFilesCompletedEventArgs(
            Exception error, string[] result, DateTime[] dates,
            object userState)
            : this() {
            Error = error;
            FileNames = result;
            FileDates = dates;
            UserState = userState;
        }
    }
}
