using System;

namespace Telrevex.UNC_Authenticator
{
	public class ConnectionFailureException : Exception
	{
		public ConnectionFailureException() : base() { }

		public ConnectionFailureException(String msg) : base(msg) { }

		public ConnectionFailureException(String msg, Exception inner) : base(msg, inner) { }
	}
}
