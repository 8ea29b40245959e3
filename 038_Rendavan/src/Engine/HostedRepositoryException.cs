using System;

namespace Rendavan.Engine
{
    /// <summary>
    /// Exception thrown when there was an error connecting with the repository
    /// </summary>
    public class HostedRepositoryException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public HostedRepositoryException() : base() { }

        /// <summary>
        /// Constructor with message
        /// </summary>
        /// <param name="msg">Exception message</param>
        public HostedRepositoryException(string msg) : base(msg) { }

        /// <summary>
        /// Constructor with message and inner exception
        /// </summary>
        /// <param name="msg">Exception message</param>
        /// <param name="inner">Inner exception</param>
        public HostedRepositoryException(string msg, Exception inner) : base(msg, inner) { }
    }
}
