using Rendavan.Beans;
using Rendavan.Download;
using Rendavan.Engine;
using Rendavan.Gur;
using Rendavan.Install;
using Rendavan.Install.Command.CMD;
using Rendavan.Schema;
using Rendavan.Scheduler;
using Rendavan.Utils;
using Rendavan.Controller;

namespace Rendavan.Coreq
{
    /// <summary>
    /// Summary description for OrderOfInstall.
    /// </summary>
    public class OrderOfInstallProcessor : CoreqProcessor
    {

        /// <summary>
        /// Adds no behaviour of its own and runs the full coreq pipeline unchanged.
        /// </summary>
        protected override Rendavan.Beans.Update[] ProcessUpdatesImplementation(Rendavan.Beans.Update[] updates)
        {
            return base.ProcessUpdatesImplementation(updates);
        }
    }
}
