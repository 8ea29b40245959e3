using Telrevex.FileDownloader;

namespace Rendavan.FileDownloader
{
    /// <summary>
    /// A downloader of one file (HTTP/HTTPS, BITS, local or UNC copy).
    /// </summary>
    public interface IFileDownloadBase
    {
        /// <summary>
        /// Downloads the file of fileInfo, reporting the bytes done through downDelegate; the
        /// outcome is left in fileInfo.DlStatus and the bean's Status.
        /// </summary>
        void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate);

        void Cancel();
    }
}
