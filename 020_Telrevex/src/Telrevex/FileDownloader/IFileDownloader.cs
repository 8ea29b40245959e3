/*
 * Contract for a single-file downloader: set both beans, optionally a progress delegate, then call
 * StartDownload; through this interface the beans are write-only.
 */
using Telrevex.ConnectionSettings;

namespace Telrevex.FileDownloader
{
    public interface IFileDownloader
    {
        void StartDownload();
        void CancelDownload();
        void SetDownloadDelegate(downloadingDelegate downDelegate);

        ConnectionSettingsBean connectionSettingsBean { set; }
        FileToDownloadBean fileToDownloadBean { set; }
        long TotalBytes { get; set; }
        long DownloadedBytes { get;  }
    }

}
