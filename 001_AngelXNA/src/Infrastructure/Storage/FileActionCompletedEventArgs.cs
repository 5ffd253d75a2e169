/*
 * Carries the error and the caller's user state for a completed file action.
 */
using System;

namespace AngelXNA.Infrastructure.Storage
{
    public struct FileActionCompletedEventArgs {
        public Exception Error { get; private set; }            
        public object UserState { get; private set; }

        /// <summary>
        /// The chained this() call lets the struct constructor assign its auto-properties.
        /// </summary>
        public FileActionCompletedEventArgs(
            Exception error, object userState)
            : this()
        {
            Error = error;
            UserState = userState;
        }
    }
}
