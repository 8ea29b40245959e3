using System;

namespace Telrevex.UNC_Authenticator
{
	public class MaxAttemptException : Exception
	{
		public MaxAttemptException() : base() { }

		public MaxAttemptException(String msg) : base(msg) { }

		public MaxAttemptException(String msg, Exception inner) : base(msg, inner) { }
	}
}
