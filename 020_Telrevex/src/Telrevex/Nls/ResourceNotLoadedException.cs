using System;

namespace Telrevex.Nls
{
    /// <summary>
    /// A string resource file could not be read.
    /// </summary>
    public class ResourceNotLoadedException : Exception
    {
        public ResourceNotLoadedException(string message) : base(message)
        {
        }

        public ResourceNotLoadedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
