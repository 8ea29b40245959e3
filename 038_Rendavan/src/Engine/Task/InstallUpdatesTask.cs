using System.Collections;
using Rendavan.Engine.Process;
using Telrevex.FileDownloader;

namespace Rendavan.Engine.Task
{
    /// <summary>
    /// Downloads the installers of the requested updates and installs them. With InstallDeferred
    /// the requested updates were downloaded before, so they are only installed.
    /// </summary>
    public class InstallUpdatesTask : Task
    {
        private readonly downloadingDelegate downDelegate;

        private readonly bool checkCRC;

        public bool InstallDeferred { get; set; }

        public override string Name
        {
            get { return "InstallUpdatesTask"; }
        }

        public InstallUpdatesTask(downloadingDelegate downDelegate, bool checkCRC)
        {
            this.downDelegate = downDelegate;
            this.checkCRC = checkCRC;
        }

        public override void PreTask()
        {
            this.Session.SessionState = Session.State.INSTALLATION;
            ArrayList list = new ArrayList();
            if (!this.InstallDeferred)
            {
                list.Add(new FileDownloaderProcess(this.downDelegate, this.checkCRC));
            }
            list.Add(new PackageInstallerProcess());
            this.ProcessList = list;
        }

        public override void PostTask()
        {
        }
    }
}
