using System;

namespace Rendavan.Egather.Exceptions
{
    /// <summary>
    /// The system-information gatherer ran but left no result file.
    /// </summary>
    public class EgatherRuntimeException : Exception
    {
        public EgatherRuntimeException()
        {
        }

        public EgatherRuntimeException(string msg) : base(msg)
        {
        }

        public EgatherRuntimeException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
