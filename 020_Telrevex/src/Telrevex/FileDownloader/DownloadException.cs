using System;

namespace Telrevex.FileDownloader
{

	/// <summary>
	/// This exception is thrown by any FileDownloader implementation during a file download.
	/// </summary>
	public class DownloadException : Exception
	{

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DownloadException():base(){}

		/// <summary>
		/// Constructor with a custom message.
		/// </summary>
		/// <param name="msg">The message.</param>
		public DownloadException(String msg) : base(msg){}

		/// <summary>
		/// Constructor that accepts a custom message and the access to an inner exception.
		/// </summary>
		/// <param name="msg">The message.</param>
		/// <param name="inner">The inner exception.</param>
		public DownloadException(String msg,Exception inner) : base(msg,inner){}
	}
}
