using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// A search found no updates.
	/// </summary>
	public class NoResultsFoundException : Exception
	{
		public NoResultsFoundException() : base() { }

		public NoResultsFoundException(String msg) : base(msg) { }

		public NoResultsFoundException(String msg, Exception inner) : base(msg, inner) { }
	}
}
