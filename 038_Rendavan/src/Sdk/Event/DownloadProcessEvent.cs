/*
 * Carries download progress: the bytes downloaded, the bytes remaining, the total bytes and the
 * number of updates to download, on top of the inherited fields. None of these values is derived
 * from another, so whoever raises the event has to fill in each one.
 */
namespace Rendavan.Sdk.Event
{
    public class DownloadProcessEvent:AbstractEvent
    {
        /// <summary>
        /// The byte counts are long, so sizes beyond the int range fit, while the update count
        /// stays an int.
        /// </summary>
        private long bytesDownloaded;
        private long bytesRemaining;
        private long totalBytesToDownload;
        private int totalUpdatesToDownload;

        public DownloadProcessEvent()
        {

        }

        public long BytesDownloaded
        {
            get
            {
                return bytesDownloaded;
            }
            set
            {
                this.bytesDownloaded = value;
            }
        }

        /// <summary>
        /// This property is backed by bytesRemaining, and its public name is spelled BytesRemainig.
        /// </summary>
        public long BytesRemainig
        {
            get
            {
                return this.bytesRemaining;
            }
            set
            {
                this.bytesRemaining = value;
            }
        }

        public long TotalBytesToDownload
        {
            get
            {
                return this.totalBytesToDownload;
            }
            set
            {
                this.totalBytesToDownload = value;
            }
        }

        public int TotalUpdatesToDownload
        {
            get
            {
                return this.totalUpdatesToDownload;
            }
            set
            {
                this.totalUpdatesToDownload = value;
            }
        }

    }
}
