using System;

namespace Telrevex.FileDownloader
{
	public class NotEnoughDiskSpace : Exception
	{
		public NotEnoughDiskSpace() : base() { }

		public NotEnoughDiskSpace(String msg) : base(msg) { }

		public NotEnoughDiskSpace(String msg, Exception inner) : base(msg, inner) { }
	}
}
