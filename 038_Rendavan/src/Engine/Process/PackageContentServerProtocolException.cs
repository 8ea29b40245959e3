using System;
using System.Linq;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// This exception is thrown when we have problems with the native protocol when we request our content from server.
    /// For example we can define three ranks for fulfill the request, but if the last one is not supported, we throw this exception. 
    /// </summary>
    public class PackageContentServerProtocolException : Exception
    {
        /// <summary>
        /// Base constructor.
        /// </summary>
        public PackageContentServerProtocolException() : base()
        {
            //Nothing to do.
        }


        /// <summary>
        /// Constructor with a custom message.
        /// </summary>
        /// <param name="msg">A message describing the exception.</param>
        public PackageContentServerProtocolException(string msg) : base(msg)
        {
            //Nothing to do.
        }

        /// <summary>
        /// Constructor where we can simulate a cause. A inner exception.
        /// </summary>
        /// <param name="msg"> A message describing the exception</param>
        /// <param name="inner"> The cause.</param>
        public PackageContentServerProtocolException(string msg, Exception inner) : base(msg, inner)
        {
            //Nothing to do.
        }
    }
}
