using Telrevex.ConnectionSettings;
using System;

namespace Telrevex.FileDownloader
{
    public enum DownloaderType
    {
        HTTPS,
        LOCAL,
        UNC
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
        AlreadyDownloaded
    }

    public delegate void downloadingDelegate(long DownloadedSize);
}
