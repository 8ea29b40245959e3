/*
 * Copies one repository file for a FileDownloadInfo and reports progress through the
 * downloadingDelegate. The copy is done either block by block with FileStream into the temp file,
 * or by the UNC connector. StartDownload picks the path: a RepositoryLocation starting with two
 * backslashes whose connector status check succeeds goes to UNCDownload, and any other location
 * goes to GeneralDownload. Both paths first validate a cached local copy by CRC, clear the cancel
 * flag and mark the instance DOWNLOADING. They then check the flag between steps, so a Cancel call
 * during the transfer stops them. The block copy resumes at fileInfo.DownloadSize in both the
 * source and the temp file.
 */
using System;
using Telrevex.FileDownloader;

using System.IO;

using Telrevex.Util;
using Telrevex.UNCObject;
using Telrevex.UNC_Authenticator;

using Rendavan.Environment;

using Evritra.VantageService.Utilities;

namespace Rendavan.FileDownloader
{
	public class LocalDownload : IFileDownloadBase
	{
		/// <summary>
		/// Shared settings singleton; only its LocalRepositoryBlockSize is read here, in Init.
		/// </summary>
		protected static EnvironmentManager em=EnvironmentManager.Instance;

		/// <summary>
		/// Static, so each constructor call replaces the authenticator that every LocalDownload
		/// instance uses in Init.
		/// </summary>
		private static IUncAuthenticator unc = null;
		/// <summary>
		/// Set only by Cancel and cleared at the start of each download. It is passed by ref to the
		/// connector, so the UNC transfer sees it too.
		/// </summary>
		private bool cancel; 
	
		private DOWNLOADING_STATES downloadingstates;
		public int BlockSize
		{
			get{ return blockSize;}
			set{blockSize = value;}
		}
		/// <summary>
		/// Bytes per read in GeneralDownload; Init replaces it with a positive
		/// LocalRepositoryBlockSize setting.
		/// </summary>
		private int blockSize=8192;


        public LocalDownload(IUncAuthenticator uncHandler) : base()
        {
            downloadingstates = DOWNLOADING_STATES.IDLE;
            unc = uncHandler;
        }




        /// <summary>
        /// Ignored unless a download is running; a flag set here stays until the next download
        /// clears it.
        /// </summary>
        public void Cancel()
		{  
			if(this.downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
				cancel =true;
		}


		/// <summary>
		/// Prepares GeneralDownload: it returns quietly for a valid cached copy, makes sure the
		/// repository directory is reachable, requires the source file to exist, starts the
		/// fileInfo and applies the block size setting. A missing repository or file sets status
		/// NotFoundAlready, reports DownloadSize to the delegate and throws; GeneralDownload then
		/// rethrows without overwriting that status.
		/// </summary>
		private void Init(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
            try
            {
                if (this.IsAlreadyDownload(fileInfo)) { return; }

                string dir = Path.GetDirectoryName(fileInfo.Bean.ServerPath);

                // Two levels up from the file: ServerPath D:\repo\pkg\a.bin gives D:\repo\pkg,
                // then D:\repo.
                dir = Path.GetDirectoryName(dir);

                if (fileInfo.Bean.RepositoryLocation != string.Empty)
                {
                    dir = fileInfo.Bean.RepositoryLocation;
                }


                // Connects only when the directory is not visible, dropping any earlier connection
                // first. With no authenticator nothing is tried, and the File.Exists check below
                // decides.
                if (!Directory.Exists(dir))
                {
                    try
                    {
                        if (unc != null)
                        {
                            unc.Disconnect();
                            LogUtil.Logger.Info("Starting to connect to: " + dir);
                            unc.Connect(dir);
                        }
                    }
                    catch (Exception)
                    {
                        LogUtil.Logger.Info("Failed to connect to Repository: " + dir);
                        fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;

                        if (downDelegate != null && (!cancel))
                            downDelegate(fileInfo.DownloadSize);

                        throw new ConnectException("Failed to connect to Local Repository.");
                    }
                }


                if (!File.Exists(fileInfo.Bean.ServerPath))
                {
                    fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;

                    if (downDelegate != null && (!cancel))
                        downDelegate(fileInfo.DownloadSize);

                    LogUtil.Logger.Info("Failed to find the file from server: " + fileInfo.Bean.ServerPath);
                    throw new Exception("the file does not exist int the server path");
                }

                // Begin runs only after the source is known to exist; a cancel right after leaves
                // status Cancel.
                fileInfo.Begin();
                if (IsCancel(fileInfo)) return;
                if (em.LocalRepositoryBlockSize != null && em.LocalRepositoryBlockSize != string.Empty)
                {
                    // A non-numeric setting makes int.Parse throw, which the catch below logs and
                    // rethrows; zero or negative keeps the current BlockSize.
                    int size = int.Parse(em.LocalRepositoryBlockSize);
                    if (size > 0) { BlockSize = size; }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("some error were found in LocalDownload.Init function, e:" + e.Message);
                throw e;
            }
		}

		/// <summary>
		/// Turns a set cancel flag into status Cancel; callers return at once and their finally
		/// blocks still clean up.
		/// </summary>
		private bool IsCancel(FileDownloadInfo fileInfo)
		{
			if(cancel)
			{
				fileInfo.DlStatus = FileDownloadStatus.Cancel;
				return true;
			}
			return false;
		}


		/// <summary>
		/// With no CRC nothing is checked. A local file that matches the CRC is marked already
		/// downloaded. One that does not match is recorded as a CRC failure and deleted so it is
		/// fetched again. A missing local file leaves the status alone.
		/// </summary>
		private void CacheFiles(FileDownloadInfo info)
		{
			if(info.Bean.CRC==null || info.Bean.CRC=="")
			{
				return;
			}

			if(File.Exists(info.Bean.LocalPath))
			{
				if(CrcGenerator.ValidateCrc(info.Bean.LocalPath,info.Bean.CRC,true))
				{
					info.Bean.Status  = Telrevex.FileDownloader.DownloadStatus.AlreadyDownload;
					info.DlStatus = FileDownloadStatus.AlreadyDownloaded;

				}
				else 
				{
					EnvironmentUtilities.RecordCrcFailedFileInCache(
						  info.Bean.LocalPath
						, string.Empty
						, string.Empty
					);

					File.Delete(info.Bean.LocalPath);
				}
			}
		}

		/// <summary>
		/// Runs the CRC check again on each call, so calling it twice reads the local file twice.
		/// </summary>
		private bool IsAlreadyDownload(FileDownloadInfo fileInfo)
		{
			CacheFiles(fileInfo);

			if(fileInfo.DlStatus==FileDownloadStatus.AlreadyDownloaded) 
			{
				return true;
			}
		
			return false;
		}


		private void GeneralDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			FileStream downFileStream = null;
			FileStream srcFileStream = null;
			BinaryWriter bwriter = null;
			BinaryReader breader = null;

			cancel = false;
			downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
			try
			{
				Init(fileInfo, downDelegate);

				// Init returns without error for a cached file; this repeat check catches that
				// case and reports the full size before leaving.
				if(IsAlreadyDownload(fileInfo))
				{
					if (downDelegate != null && (!cancel))
						downDelegate(fileInfo.DownloadSize);
                    
                    return;
				}	


				if(IsCancel(fileInfo))
					return;

				//openning file
				if (downDelegate != null && fileInfo.DownloadSize > 0 && (!cancel))
					downDelegate(fileInfo.DownloadSize);

				// The report just before covers bytes already in the temp file, so progress
				// includes a resumed part.
				srcFileStream = new FileStream(fileInfo.Bean.ServerPath, FileMode.Open, FileAccess.Read);
				// Both streams seek to DownloadSize. With 16384 bytes already copied and 8192-byte
				// blocks, copying starts at the third block, and OpenOrCreate keeps the earlier
				// temp bytes.
				srcFileStream.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
				breader = new BinaryReader(srcFileStream);

				if(IsCancel(fileInfo))
					return;

				downFileStream = new FileStream( fileInfo.TempFilePath  , FileMode.OpenOrCreate, FileAccess.Write);
				downFileStream.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
				bwriter = new BinaryWriter(downFileStream);
				if(IsCancel(fileInfo))
					return;

				byte[] remote_bytes = breader.ReadBytes(BlockSize);
				if(IsCancel(fileInfo))
					return;

				// ReadBytes returns an empty array at end of stream; a 20000-byte file in
				// 8192-byte blocks reads 8192, 8192, 3616, then 0.
				while (remote_bytes.Length != 0)
				{
					if(IsCancel(fileInfo))
						return;
					bwriter.Write(remote_bytes);
					fileInfo.DownloadSize+=remote_bytes.Length;

					// The delegate gets each block's length, not the running total.
					if (downDelegate != null && (!cancel))
						downDelegate((long)remote_bytes.Length);

					if(IsCancel(fileInfo))
						return;
					remote_bytes = breader.ReadBytes(BlockSize);
					if(IsCancel(fileInfo))
						return;
				}
				fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
			}
			catch(Exception err)
			{
                // Keeps the NotFoundAlready status Init set; any other error becomes Failed.
                if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
                {
                    LogUtil.Logger.Info("the file did not download, some error were found, e:" + err.Message);
                    fileInfo.DlStatus = FileDownloadStatus.Failed;
                }
                throw err;
			}
			finally
			{
				// Runs on every exit from the try, including cancels and the cached return, so End
				// is called and the state returns to IDLE, after which Cancel is ignored.
				if(bwriter!=null){bwriter.Close();}
				if(srcFileStream!=null){srcFileStream.Close();}
				if(downFileStream!=null){downFileStream.Close();}
				if(breader!=null){breader.Close();}
				if(fileInfo!=null){fileInfo.End();}
				downloadingstates = DOWNLOADING_STATES.IDLE;
			}
		}

		/// <summary>
		/// Hands the copy to the UNC connector. The cache check sits before the try, so on that
		/// return End is not called and the state stays DOWNLOADING.
		/// </summary>
		private void UNCDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
            if (fileInfo == null) return;

			FileStream downFileStream = null;
			FileStream srcFileStream = null;
			BinaryWriter bwriter = null;
			BinaryReader breader = null;

			cancel = false;
			downloadingstates = DOWNLOADING_STATES.DOWNLOADING;

			if (IsAlreadyDownload(fileInfo))
			{
				if (downDelegate != null && (!cancel))
					downDelegate(fileInfo.DownloadSize);

				return;
			}

			try
			{
				if(IsCancel(fileInfo))
					return;

				if (IsCancel(fileInfo)) 
					return;

				FileToDownloadBean bean = new FileToDownloadBean();
				bean = fileInfo.Bean;
		
				Connector conn = UNCAuthenticator.UNCConnector;
				// The connector works on fileInfo.Bean and gets the cancel field by ref, so a
				// Cancel during the transfer is visible to it.
				conn.DoEventDownloadBean(bean, ref cancel, downDelegate);

				// A status of another type makes this cast throw, which the catch turns into
				// Failed.
				Telrevex.UNCObject.DownloadStatus st = (Telrevex.UNCObject.DownloadStatus)conn.Current;

				// A transfer that the connector reports as failed (not cancelled) fails the file.
				if (!st.IsSuccess && !cancel)
					throw new Exception("the connector did not copy the file: " + st.Message);

				// After the connector copy, the info and temp files used by the block path are
				// removed.
				File.Delete(fileInfo.InfoFilePath);
				File.Delete(fileInfo.TempFilePath);



				if (IsCancel(fileInfo))
					return;

				fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
			}
			catch(Exception err)
			{
                if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
                {
                    LogUtil.Logger.Info("some error were found in LocalDownload.Init function, e:" + err.Message);
                    fileInfo.DlStatus = FileDownloadStatus.Failed;
                }
                throw err;
			}
			finally
			{
				if(bwriter!=null){bwriter.Close();}
				if(srcFileStream!=null){srcFileStream.Close();}
				if(downFileStream!=null){downFileStream.Close();}
				if(breader!=null){breader.Close();}
				if(fileInfo!=null){fileInfo.End();}
				downloadingstates = DOWNLOADING_STATES.IDLE;
			}
		}

		public void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			// Two leading backslashes mark a UNC path. The connector is asked for its status, and
			// the shared ConnectFromConnector flag records whether it succeeded; any other
			// location clears the flag.
			if (fileInfo.Bean.RepositoryLocation.StartsWith("\\\\"))
			{
				Connector conn = UNCAuthenticator.UNCConnector;
				conn.DoEvent(UNCAction.GET_UNC_STATUS, fileInfo.Bean.RepositoryLocation);
				GeneralStatus st = conn.Current as GeneralStatus;

				if (st != null && st.IsSuccess)
				{
					UNCAuthenticator.ConnectFromConnector = true;
				}
				else
				{
					UNCAuthenticator.ConnectFromConnector = false;
				}
			}
			else
			{
				UNCAuthenticator.ConnectFromConnector = false;
			}

			if (UNCAuthenticator.ConnectFromConnector)
			{
				UNCDownload(fileInfo, downDelegate);
			}
			else
			{
				GeneralDownload(fileInfo, downDelegate);
			}

			// Reached only when the chosen download returns; exceptions from either path go
			// straight to the caller.
			LogUtil.Logger.Info("download file: " + fileInfo.Bean.ServerPath + "connectFromConnector: " + UNCAuthenticator.ConnectFromConnector.ToString());
		}
	}
}
