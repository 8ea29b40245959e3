/*
 * Tracks one file's resumable download on disk. Partial data goes to LocalPath plus .$tmp, and
 * when the bean carries a CRC, progress is kept in LocalPath plus .$tmp.cfg as ASCII text of the
 * form "bytes;crc". Begin runs before the transfer and chooses to skip the file, resume from the
 * saved byte count, or start over with new helper files. A downloader such as HttpsDownload then
 * writes the temp file and updates DownloadSize and DlStatus. End runs afterwards: it moves the
 * temp file over the local path, checks the CRC, sets the bean's Status, and then either deletes
 * both helper files or saves progress for a later resume.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.Util.Enum;
using Rendavan.Util;
using Evritra.VantageService.Utilities;

namespace Rendavan.FileDownloader
{
	public class FileDownloadInfo
	{
		private const string DOWNLOADINFO_EXT = ".$tmp.cfg";

		private const string DOWNLOADTEMP_EXT = ".$tmp";

		/// <summary>
		/// Flag value for MoveFileEx that lets the move overwrite an existing target file.
		/// </summary>
		private const int MOVEFILE_REPLACE_EXISTING = 1;

		private string infoFilePath;

		private string tempFilePath;

		/// <summary>
		/// Stays empty when the bean has no CRC; otherwise holds the bean's CRC, or the CRC read
		/// back from the info file during a resume.
		/// </summary>
		private string crc = string.Empty;

		private FileDownloadStatus downloadStatus;

		/// <summary>
		/// False when the bean's CRC is null or empty. Then no info file is written or read, so
		/// Begin never resumes, and an existing local file is deleted rather than checked.
		/// </summary>
		private bool bCheckCrc = true;

		/// <summary>
		/// Bytes already in the temp file; HttpsDownload uses this as the start of its Range
		/// request and as its seek offset.
		/// </summary>
		private long downloadsize;

		private long totalSize;

		private FileToDownloadBean bean;

		public FileToDownloadBean Bean => bean;

		public FileDownloadStatus DlStatus
		{
			get
			{
				return downloadStatus;
			}
			set
			{
				downloadStatus = value;
			}
		}

		public string InfoFilePath => infoFilePath;

		public string TempFilePath => tempFilePath;

		public string CRC => crc;

		public long DownloadSize
		{
			get
			{
				return downloadsize;
			}
			set
			{
				downloadsize = value;
			}
		}

		public long TotalSize => totalSize;

		public bool BCheckCRC => bCheckCrc;

		/// <summary>
		/// Only sets up paths and counters; no file is touched until Begin.
		/// </summary>
		public FileDownloadInfo(FileToDownloadBean aBean)
		{
			if (aBean.CRC == null || aBean.CRC == string.Empty)
			{
				bCheckCrc = false;
			}
			else
			{
				crc = aBean.CRC;
			}
			bean = aBean;
			downloadStatus = FileDownloadStatus.BeginDownloaded;
			infoFilePath = bean.LocalPath + ".$tmp.cfg";
			tempFilePath = bean.LocalPath + ".$tmp";
			totalSize = bean.Size;
			downloadsize = 0L;
		}

		/// <summary>
		/// Missing files are skipped, so this can run at any stage.
		/// </summary>
		public void DeleteLogAndTempFiles()
		{
			if (File.Exists(TempFilePath))
			{
				File.Delete(TempFilePath);
			}
			if (File.Exists(InfoFilePath))
			{
				File.Delete(InfoFilePath);
			}
		}

		/// <summary>
		/// Resets to a fresh start. Both helper files are removed and an empty temp file is
		/// created. With CRC checking on, the info file gets "0;" plus the CRC, e.g. "0;1A2B" for a
		/// CRC of 1A2B.
		/// </summary>
		private void createLogAndTempFiles()
		{
			DeleteLogAndTempFiles();
			downloadsize = 0L;
			downloadStatus = FileDownloadStatus.BeginDownloaded;
			using (FileStream fileStream = File.Create(TempFilePath))
			{
				fileStream.Close();
			}
			if (!bCheckCrc)
			{
				return;
			}
			using (FileStream infoFileStream = File.Create(InfoFilePath))
			{
				byte[] bytes = new ASCIIEncoding().GetBytes(ToString());
				infoFileStream.Write(bytes, 0, bytes.Length);
				infoFileStream.Close();
			}
		}

		/// <summary>
		/// Runs when the final file already exists. With a CRC, a matching file is marked as
		/// already downloaded with its full size and the helper files are dropped. A mismatching
		/// file is recorded, deleted and restarted. Without a CRC the file cannot be checked, so it
		/// is deleted and restarted.
		/// </summary>
		private void verifyDownloadedFile()
		{
			if (bCheckCrc)
			{
				if (CrcGenerator.ValidateCrc(bean.LocalPath, bean.CRC, isValidateFileExistence: true))
				{
					downloadsize = bean.Size;
					downloadStatus = FileDownloadStatus.AlreadyDownloaded;
					DeleteLogAndTempFiles();
				}
				else
				{
					EnvironmentUtilities.RecordCrcFailedFileInCache(bean.LocalPath, "", "");
					File.Delete(bean.LocalPath);
					createLogAndTempFiles();
				}
			}
			else
			{
				File.Delete(bean.LocalPath);
				createLogAndTempFiles();
			}
		}

		private bool varifyInfo(string info)
		{
			// Expects the "bytes;crc" text written by ToString; any extra fields are ignored.
			string[] fields = info.Split(';');
			bool result = false;
			if (!bCheckCrc)
			{
				return result;
			}
			try
			{
				if (fields.Length >= 2)
				{
					// Resume is accepted only if the saved CRC matches the bean's and the temp
					// file's length equals the saved count. For example, "4096;1A2B" with a
					// 4096-byte temp file resumes at 4096, while a 4000-byte temp file resets the
					// count to zero.
					downloadsize = long.Parse(fields[0]);
					crc = fields[1];
					FileInfo fileInfo = new FileInfo(tempFilePath);
					if (StringUtilities.Compare(bean.CRC, crc, splitNumField: true) && fileInfo.Length == downloadsize)
					{
						result = true;
					}
					else
					{
						downloadsize = 0L;
						crc = bean.CRC;
					}
				}
			}
			catch (Exception)
			{
			}
			// Any false result, including one from a parse or file error swallowed above, makes
			// Begin call createLogAndTempFiles, which zeroes the counters again.
			return result;
		}

		/// <summary>
		/// Reads the whole info file as ASCII in 1024-byte chunks. On a read error it returns
		/// whatever was read so far, possibly an empty string; varifyInfo rejects that because it
		/// splits into one field.
		/// </summary>
		private string readLogFile()
		{
			FileStream fileStream = null;
			BinaryReader binaryReader = null;
			string content = string.Empty;
			try
			{
				fileStream = new FileStream(InfoFilePath, FileMode.Open, FileAccess.Read);
				binaryReader = new BinaryReader(fileStream);
				for (byte[] bytes = binaryReader.ReadBytes(1024); bytes.Length != 0; bytes = binaryReader.ReadBytes(1024))
				{
					content += Encoding.ASCII.GetString(bytes);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (binaryReader != null)
				{
					binaryReader.Close();
				}
				if (fileStream != null)
				{
					fileStream.Close();
				}
			}
			return content;
		}

		/// <summary>
		/// Must run before any bytes are written, since it sets the starting offset in
		/// DownloadSize. The checks go in order: an ignored bean is treated as done; a missing
		/// folder is created and the download starts fresh; an existing final file is verified;
		/// saved progress with both helper files is resumed when valid; anything else starts fresh.
		/// </summary>
		public void Begin()
		{
			try
			{
				if (bean.Status == DownloadStatus.DOWNLOAD_IGNORED)
				{
					downloadStatus = FileDownloadStatus.AlreadyDownloaded;
				}
				else if (!Directory.Exists(Path.GetDirectoryName(TempFilePath)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(TempFilePath));
					createLogAndTempFiles();
				}
				else if (File.Exists(bean.LocalPath))
				{
					verifyDownloadedFile();
				}
				else if (bCheckCrc && File.Exists(TempFilePath) && File.Exists(InfoFilePath))
				{
					if (!varifyInfo(readLogFile()))
					{
						createLogAndTempFiles();
					}
				}
				else
				{
					createLogAndTempFiles();
				}
			}
			catch (Exception)
			{
				// Every failure here, including file creation errors, surfaces as this generic
				// exception with a fixed message.
				throw new Exception("Some error happen in FileDownloadInfo::Begin function");
			}
		}

		/// <summary>
		/// Returns false when the temp file is missing, which End reports as an error.
		/// </summary>
		private bool changeFileName(string source, string target)
		{
			if (!File.Exists(source))
			{
				return false;
			}
			return MoveFileEx(source, target, MOVEFILE_REPLACE_EXISTING);
		}

		/// <summary>
		/// Turns the transfer status into bean.Status, then tidies the helper files according to
		/// the result.
		/// </summary>
		public void End()
		{
			try
			{
				if (downloadStatus == FileDownloadStatus.AlreadyDownloaded)
				{
					bean.Status = DownloadStatus.DOWNLOAD_IGNORED;
				}
				else if (downloadStatus == FileDownloadStatus.Cancel || downloadStatus == FileDownloadStatus.Failed || downloadStatus == FileDownloadStatus.NotFoundAlready)
				{
					bean.Status = DownloadStatus.DOWNLOAD_ERR;
				}
				else if (downloadStatus == FileDownloadStatus.DownLoadFinished)
				{
					// The temp file replaces any file already at the local path.
					if (changeFileName(TempFilePath, bean.LocalPath))
					{
						if (bCheckCrc)
						{
							// The file is checked again after the move. On a mismatch, its SHA-256
							// hash is recorded with the path and the bean is marked as an error.
							if (!StringUtil.CheckFileCRC(bean.LocalPath, bean.CRC))
							{
								string sha256Hash = CrcGenerator.GetSHA256Hash(bean.LocalPath);
								EnvironmentUtilities.RecordCrcFailedFileInCache(bean.LocalPath, sha256Hash, "");
								bean.Status = DownloadStatus.DOWNLOAD_ERR;
								LogUtil.Logger.Info("the File " + bean.LocalPath + " was deleted after being downloaded because didn't matched with the CRC reveived from the repository");
							}
							else
							{
								bean.Status = DownloadStatus.DOWNLOAD_OK;
							}
						}
						else
						{
							bean.Status = DownloadStatus.DOWNLOAD_OK;
						}
					}
					else
					{
						bean.Status = DownloadStatus.DOWNLOAD_ERR;
					}
				}
				else
				{
					bean.Status = DownloadStatus.DOWNLOAD_ERR;
				}
			}
			catch (Exception)
			{
				bean.Status = DownloadStatus.DOWNLOAD_ERR;
			}
			finally
			{
				// Successful or skipped downloads, and files not found, lose their helper files.
				// Other outcomes with CRC checking on and some bytes written save the current byte
				// count so the next Begin can resume from it.
				if (bean.Status == DownloadStatus.DOWNLOAD_OK || bean.Status == DownloadStatus.DOWNLOAD_IGNORED)
				{
					DeleteLogAndTempFiles();
				}
				else if (downloadStatus == FileDownloadStatus.NotFoundAlready)
				{
					DeleteLogAndTempFiles();
				}
				else if (bCheckCrc && downloadsize > 0)
				{
					writeStatusLog();
				}
			}
		}

		/// <summary>
		/// Overwrites the info file with the current "bytes;crc" text; nothing is written when CRC
		/// checking is off.
		/// </summary>
		private void writeStatusLog()
		{
			if (bCheckCrc)
			{
				using (FileStream fileStream = File.Create(InfoFilePath))
				{
					byte[] bytes = Encoding.ASCII.GetBytes(ToString());
					fileStream.Write(bytes, 0, bytes.Length);
					fileStream.Close();
				}
			}
		}

		/// <summary>
		/// Text of the info file. For example, 4096 bytes with CRC 1A2B gives "4096;1A2B", which
		/// varifyInfo splits back on ';'.
		/// </summary>
		public override string ToString()
		{
			return downloadsize + ";" + crc;
		}

		/// <summary>
		/// Win32 MoveFileEx, loaded from the System32 folder; it returns false when the move fails.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "MoveFileEx")]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		private static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);
	}
}
