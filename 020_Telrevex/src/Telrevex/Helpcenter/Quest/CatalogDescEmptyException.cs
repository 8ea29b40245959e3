using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// The catalog descriptor exists but lists nothing.
	/// </summary>
	public class CatalogDescEmptyException : Exception
	{
		public CatalogDescEmptyException() : base() { }

		public CatalogDescEmptyException(String msg) : base(msg) { }

		public CatalogDescEmptyException(String msg, Exception inner) : base(msg, inner) { }
	}
}
