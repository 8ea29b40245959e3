/*
 * Exception type with no members of its own; each constructor forwards message and inner exception
 * to Exception.
 */
using System;

namespace Rendavan.Engine
{
    public class ShutDownException : Exception
    {
        public ShutDownException()
        {
        }

        public ShutDownException(string msg) : base(msg)
        {
        }

        public ShutDownException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
