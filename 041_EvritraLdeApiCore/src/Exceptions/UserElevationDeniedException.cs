/*
 * Exception type for a denied user elevation, with the three standard Exception constructors and
 * the Serializable attribute.
 */
using System;

namespace Evritra.LdeApi.Core.Exceptions
{
    [Serializable]
    public class UserElevationDeniedException : Exception
    {
        public UserElevationDeniedException() { }
        public UserElevationDeniedException(string message) : base(message) { }
        public UserElevationDeniedException(string message, Exception inner) : base(message, inner) { }
    }
}
