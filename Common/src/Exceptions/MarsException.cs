/*
 * Raised with a plain message; it adds nothing to Exception but its own type.
 */
using System;

namespace Mars.Common.Exceptions
{
    [Serializable]
    public class MarsException : Exception
    {
        public MarsException(string message)
            : base(message)
        {
        }
    }
}
