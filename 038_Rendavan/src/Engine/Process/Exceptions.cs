/*
 * Declares four exception types for the engine's process stage, each a plain Exception subclass
 * that adds no members. Each offers three constructors: one with no arguments, one taking a
 * message, and one taking a message and an inner exception. Callers can tell these failures apart
 * only by the type they catch.
 */
#region

using System;

#endregion

namespace Rendavan.Engine.Process
{
    public class RestartNeededException : Exception
    {
        public RestartNeededException()
        {
        }

        public RestartNeededException(String msg) : base(msg)
        {
        }

        public RestartNeededException(String msg, Exception inner) : base(msg, inner)
        {
        }
    }

    public class EgatherException : Exception
    {
        public EgatherException()
        {
        }

        public EgatherException(String msg) : base(msg)
        {
        }

        public EgatherException(String msg, Exception inner) : base(msg, inner)
        {
        }
    }

    public class HelloProcessException : Exception
    {
        public HelloProcessException()
        {
        }

        public HelloProcessException(String msg) : base(msg)
        {
        }

        public HelloProcessException(String msg, Exception inner) : base(msg, inner)
        {
        }
    }

    public class MappingInterfaceException : Exception
    {
        public MappingInterfaceException()
        {
        }

        public MappingInterfaceException(String msg) : base(msg)
        {
        }

        public MappingInterfaceException(String msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
