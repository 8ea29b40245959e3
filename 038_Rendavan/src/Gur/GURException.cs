using System;

namespace Rendavan.Gur
{
    /// <summary>
    /// Raised for errors of the GUR rule checks. The three constructors only pass the message and
    /// the cause, when given, on to Exception, so callers can wrap a lower-level failure without
    /// losing it.
    /// </summary>
    public class GurException : Exception
    {
        /// <summary>
        /// Constructs a new GUR exception with null as its detail message.
        /// </summary>
        public GurException()
        { }

        /// <summary>
        /// Constructs a new GUR exception with the specified detail message.
        /// </summary>
        /// <param name="message"></param>
        public GurException(string message) : base (message)
        { }

        /// <summary>
        /// Constructs a new GUR exception with the specified detail message and cause.<br />
        /// </summary>
        /// <param name="message"></param>
        /// <param name="cause"></param>
        public GurException(string message, Exception cause) : base(message, cause)
        { }
    }
}
