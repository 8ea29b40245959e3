using System;

namespace Telrevex.FileDownloader
{
	public class CertificateValidationException : Exception
	{
		public CertificateValidationException() : base() { }

		public CertificateValidationException(String msg) : base(msg) { }

		public CertificateValidationException(String msg, Exception inner) : base(msg, inner) { }
	}
}
