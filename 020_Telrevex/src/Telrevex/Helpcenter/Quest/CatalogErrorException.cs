using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// The catalog was had but is wrong (bad checksum, download failure).
	/// </summary>
	public class CatalogErrorException : Exception
	{
		public CatalogErrorException() : base() { }

		public CatalogErrorException(String msg) : base(msg) { }

		public CatalogErrorException(String msg, Exception inner) : base(msg, inner) { }
	}
}
