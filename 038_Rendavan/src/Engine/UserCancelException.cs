/*
 * Exception type adding no state; the three constructors differ only in whether a message and
 * inner exception reach Exception.
 */
using System;

namespace Rendavan.Engine
{
    public class UserCancelException : Exception
    {
        public UserCancelException()
        {
        }

        public UserCancelException(string msg) : base(msg)
        {
        }

        public UserCancelException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
