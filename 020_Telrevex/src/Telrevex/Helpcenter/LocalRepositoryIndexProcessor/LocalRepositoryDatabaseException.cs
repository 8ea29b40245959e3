using System;

namespace Telrevex.Helpcenter.LocalRepositoryIndexProcessor
{
	public class LocalRepositoryDatabaseException : Exception
	{
		public LocalRepositoryDatabaseException() : base() { }

		public LocalRepositoryDatabaseException(String msg) : base(msg) { }

		public LocalRepositoryDatabaseException(String msg, Exception inner) : base(msg, inner) { }
	}
}
