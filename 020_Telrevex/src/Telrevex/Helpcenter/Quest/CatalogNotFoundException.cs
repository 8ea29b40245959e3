using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// The catalog of the machine could not be had (missing, not downloaded, or a non-maker machine).
	/// </summary>
	public class CatalogNotFoundException : Exception
	{
		public CatalogNotFoundException() : base() { }

		public CatalogNotFoundException(String msg) : base(msg) { }

		public CatalogNotFoundException(String msg, Exception inner) : base(msg, inner) { }
	}
}
