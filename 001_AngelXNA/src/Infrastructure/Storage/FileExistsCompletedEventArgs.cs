/*
 * Reports whether a file exists, together with any error, the caller's user state and a timestamp.
 */
using System;

namespace AngelXNA.Infrastructure.Storage {
    /// <summary>
    /// Arguments for when file exists is completed.
    /// </summary>
    public struct FileExistsCompletedEventArgs {
        public Exception Error { get; private set; }
        public object UserState { get; private set; }
        public bool Result { get; private set; }
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Stamps the result with the local DateTime.Now at construction.
        /// </summary>
        public FileExistsCompletedEventArgs(
            Exception error, bool result, object userState)
            : this(error, result, DateTime.Now, userState) {
        }

        /// <summary>
        /// Calling this() first sets every field to its default so the struct constructor can
        /// assign the auto-properties.
        /// </summary>
        public FileExistsCompletedEventArgs(
            Exception error, bool result,
            DateTime timestamp, object userState)
            : this() {
            Error = error;
            Result = result;
            UserState = userState;
            Timestamp = timestamp;
        }
    }
}
