namespace Rendavan.FileDownloader
{
    /// <summary>
    /// State of one file's download, kept by FileDownloadInfo.
    /// </summary>
    public enum FileDownloadStatus
    {
        BeginDownloaded,
        AlreadyDownloaded,
        DownLoadFinished,
        NeedRetryAgain,
        NotFoundAlready,
        Failed,
        Cancel
    }
}
