/// <summary>
/// Download part of a download-and-install progress report.
/// </summary>
public class DOWNLOAD_PROGRESS_INFO
{
    public DOWNLOAD_STATUS_TYPE DownloadStatus;
    public long DownloadSize;
    public long TotalSize;
    public int Percentage;
    public int TotalNumber;
}
