/*
 * Shared download enums and the progress delegate. Several DownloadStatus names are aliases, so
 * DOWNLOAD_OK equals Downloaded; UserCancel follows AlreadyDownloaded's value of 2 and gets 3.
 */
using Telrevex.ConnectionSettings;
using System;

namespace Telrevex.FileDownloader
{
    public enum DownloaderType
    {
        HTTPS,
        LOCAL,
        UNC,
        SHARED_REPOSITORY,
        HTTP
    }

    public enum DownloaderMethod
    {
        GET,
        HEAD
    }

    [Serializable]
    public enum DownloadStatus
    {
        Downloaded,
        Failed,
        AlreadyDownloaded,
        DOWNLOAD_OK = Downloaded,
        SUCCESSFULLY = Downloaded,
        DOWNLOAD_ERR = Failed,
        AlreadyDownload = AlreadyDownloaded,
        DOWNLOAD_IGNORED = AlreadyDownloaded,
        UserCancel
    }

    public delegate void downloadingDelegate(long DownloadedSize);
}
