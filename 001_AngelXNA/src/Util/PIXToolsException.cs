/*
 * Exception type whose constructors pass any given message and inner exception through to
 * System.Exception.
 */
using System;

namespace AngelXNA.Util
{
    public class PIXToolsException : Exception
    {
        public PIXToolsException()
        {
        }

        public PIXToolsException(System.String message)
            : base(message)
        {
        }

        public PIXToolsException(System.String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
