using System;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// This exception is thrown when Help Center Service is not running, mainly because is disable.
    /// </summary>
    public class HelpCenterServiceDisableException : Exception
    {
        /// <summary>
        /// Base constructor.
        /// </summary>
        public HelpCenterServiceDisableException() : base()
        {
            //Nothing to do.
        }

        /// <summary>
        /// Constructor with a custom message.
        /// </summary>
        /// <param name="msg"> A message describing the exception.</param>
        public HelpCenterServiceDisableException(string msg) : base(msg){
            //Nothing to do.
        }

        /// <summary>
        /// Constructor where we can simulate a cause. A inner exception.
        /// </summary>
        /// <param name="msg"> A message describing the exception </param>
        /// <param name="inner"> The cause.</param>
        public HelpCenterServiceDisableException(string msg, Exception inner) : base(msg, inner) {
            //Nothing to do.
        }
    }
}
