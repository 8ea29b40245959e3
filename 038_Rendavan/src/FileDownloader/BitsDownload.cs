/*
 * Adapts BITSDownloader to IFileDownloadBase by giving it the bean and the progress delegate,
 * running it, and mapping its response status onto the FileDownloadInfo.
 */
using Common.telrevex_filedownloader;
using System;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;

namespace Rendavan.FileDownloader
{
	public class BitsDownload : NetWorkDownloadBase, IFileDownloadBase
	{
		private BITSDownloader bitsDownloader;

		public BitsDownload(ConnectionSettingsBean connectionSettingsBean)
		{
			bitsDownloader = new BITSDownloader(connectionSettingsBean, (BITSDownloader.BitsCallback)null);
		}

		public void Cancel()
		{
			bitsDownloader.CancelDownload();
		}

		/// <summary>
		/// Unlike HttpsDownload, this does not call fileInfo.Begin or fileInfo.End.
		/// </summary>
		public void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			try
			{
				bitsDownloader.fileToDownloadBean = fileInfo.Bean;
				bitsDownloader.SetDownloadDelegate(downDelegate);
				bitsDownloader.StartDownload();
				// Any status other than DOWNLOAD_OK counts as Failed, which is the status
				// GeneralDownloader checks before it falls back to HTTPS.
				if (bitsDownloader.ResponseStatus == DownloadStatus.DOWNLOAD_OK)
				{
					fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
				}
				else
				{
					fileInfo.DlStatus = FileDownloadStatus.Failed;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
