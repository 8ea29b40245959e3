using System;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// The UpdateToDownloadBean class is used to store the required data to download a package and all its files, it is used
	/// as a parameter in downloading operations
	/// </summary>
	[Serializable()]
	public class UpdateToDownloadBean{
		/// <summary>
		/// The package to download ID.
		/// </summary>
		public string packageid;
		/// <summary>
		/// The list of FileToDownloadBean, may be the files of a package or other files.
		/// </summary>
		public FileToDownloadBean[] lstFileToDownloadBean;
	}
}
