namespace Rendavan.FileDownloader
{
    /// <summary>
    /// Whether a downloader is busy with a file.
    /// </summary>
    public enum DOWNLOADING_STATES
    {
        IDLE,
        DOWNLOADING
    }
}
