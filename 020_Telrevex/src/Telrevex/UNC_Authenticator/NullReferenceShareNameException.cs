using System;

namespace Telrevex.UNC_Authenticator
{
	public class NullReferenceShareNameException : Exception
	{
		public NullReferenceShareNameException() : base() { }

		public NullReferenceShareNameException(String msg) : base(msg) { }

		public NullReferenceShareNameException(String msg, Exception inner) : base(msg, inner) { }
	}
}
