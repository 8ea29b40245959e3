using System.Collections;
using Rendavan.Engine.Process;

namespace Rendavan.Engine.Task
{
    /// <summary>
    /// Installs updates whose installers are already downloaded (after a reboot).
    /// </summary>
    public class ContinueInstallUpdatesTask : Task
    {
        public override string Name
        {
            get { return "ContinueInstallUpdatesTask"; }
        }

        public override void PreTask()
        {
            this.Session.SessionState = Session.State.INSTALLATION;
            this.ProcessList = new ArrayList { new PackageInstallerProcess() };
        }

        public override void PostTask()
        {
        }
    }
}
