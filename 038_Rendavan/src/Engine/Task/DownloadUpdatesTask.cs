using System.Collections;
using Rendavan.Engine.Process;
using Telrevex.FileDownloader;

namespace Rendavan.Engine.Task
{
    /// <summary>
    /// Downloads the installers of the requested updates without installing them.
    /// </summary>
    public class DownloadUpdatesTask : Task
    {
        private readonly downloadingDelegate downDelegate;

        private readonly bool checkCRC;

        public override string Name
        {
            get { return "DownloadUpdatesTask"; }
        }

        public DownloadUpdatesTask(downloadingDelegate downDelegate, bool checkCRC)
        {
            this.downDelegate = downDelegate;
            this.checkCRC = checkCRC;
        }

        public override void PreTask()
        {
            this.Session.SessionState = Session.State.DOWNLOADING;
            this.ProcessList = new ArrayList { new FileDownloaderProcess(this.downDelegate, this.checkCRC) };
        }

        public override void PostTask()
        {
        }
    }
}
