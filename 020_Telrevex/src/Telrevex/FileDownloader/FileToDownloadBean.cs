using System;
using System.IO;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// This class stores the information about a file that is ready to be downloaded
	/// </summary>
	[Serializable()]
	public class FileToDownloadBean{  //wraps all the necessary information to download a file and test it.

		private string serverPath;
		private string localPath;

		private DownloadStatus status;
		private string crc;
		private long size;

		private string repositoryLocation = string.Empty;

		/// <summary>
		/// The default constructor of the class.
		/// </summary>
		public FileToDownloadBean(){}

		/// <summary>
		/// The server path, URL path for example.
		/// </summary>
		public string ServerPath{
			get{
				return serverPath;
			}
			set{
				serverPath = value;
			}
		}

		/// <summary>
		/// The destination path, the place in the file system where the file will be saved after the download.
		/// </summary>
		public string LocalPath{
			get{
				return localPath;
			}
			set{
				localPath = value;
			}
		}

		/// <summary>
		/// The local temp full path where the file must be saved
		/// </summary>
		public string TempLocalPath{
			get{
				// Each get creates the root and package folders under CommonApplicationData if
				// they are missing.
				string RootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SystemUpdatePluginTemp");

				if(!Directory.Exists(RootFolder)){
					Directory.CreateDirectory(RootFolder);
				}

				// The package folder is the last folder of localPath. For "C:\a\pkg\f.bin" the
				// result is "<CommonApplicationData>\SystemUpdatePluginTemp\pkg\f.bin".
				string PackageFolder = Path.GetFileName(Path.GetDirectoryName(localPath));

				PackageFolder = Path.Combine(RootFolder,PackageFolder);

				if(!Directory.Exists(PackageFolder)){
					Directory.CreateDirectory(PackageFolder);
				}

				string FileName = Path.GetFileName(localPath);

				return Path.Combine(PackageFolder, FileName);
			}
		}

		/// <summary>
		/// Gets or sets the file download status.
		/// </summary>
		/// <seealso>DownloadStatus</seealso>
		public DownloadStatus Status{
			get{
				return status;
			}
			set{
				status = value;
			}
		}

		/// <summary>
		/// Gets or sets the check sum of the file.
		/// </summary>
		public string CRC{
			get{
				return crc;
			}
			set{
				crc = value;
			}
		}

		/// <summary>
		/// Gets or sets the file size in bytes.
		/// </summary>
		public long Size{
			get{
				return size;
			}
			set{
				size=value;
			}
		}

		public string RepositoryLocation{
			get{
				return repositoryLocation;
			}
			
			set{
				repositoryLocation = value;
			}
		}

		/// <summary>
		/// The string representation of this instance.
		/// </summary>
		/// <returns>A string containing the information about this instance.</returns>
		public override string ToString()
		{
			return "URL: "+ServerPath+" , Local destination: "+LocalPath+" , Size: "+Size+" , CRC: "+CRC+" , Status: "+Status;
		}
	}
}
