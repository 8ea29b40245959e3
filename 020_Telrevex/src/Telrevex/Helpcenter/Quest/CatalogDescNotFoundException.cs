using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// The catalog descriptor could not be had or parsed.
	/// </summary>
	public class CatalogDescNotFoundException : Exception
	{
		public CatalogDescNotFoundException() : base() { }

		public CatalogDescNotFoundException(String msg) : base(msg) { }

		public CatalogDescNotFoundException(String msg, Exception inner) : base(msg, inner) { }
	}
}
