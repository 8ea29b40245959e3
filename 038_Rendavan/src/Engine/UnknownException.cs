/*
 * Plain exception type whose three constructors only forward an optional message and inner
 * exception to Exception.
 */
using System;

namespace Rendavan.Engine
{
    public class UnknownException : Exception
    {
        public UnknownException()
        {
        }

        public UnknownException(string msg) : base(msg)
        {
        }

        public UnknownException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
