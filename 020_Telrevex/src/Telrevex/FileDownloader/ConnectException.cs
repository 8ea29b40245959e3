using System;

namespace Telrevex.FileDownloader
{
	public class ConnectException : Exception
	{
		public ConnectException() : base() { }

		public ConnectException(String msg) : base(msg) { }

		public ConnectException(String msg, Exception inner) : base(msg, inner) { }
	}
}
