namespace Telrevex.UNCObject
{
    /// <summary>
    /// The answer of a connector file transfer: its status and the bytes copied.
    /// </summary>
    public class DownloadStatus : GeneralStatus
    {
        public long DownloadSize { get; set; }
    }
}
