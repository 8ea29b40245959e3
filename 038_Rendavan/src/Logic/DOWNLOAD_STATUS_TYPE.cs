/// <summary>
/// Download state reported to the plugin.
/// </summary>
public enum DOWNLOAD_STATUS_TYPE
{
    Downloading,
    DownloadComplete
}
