/*
 * Runs CoreqProcessor's pipeline unchanged. The override only forwards to the base class, so
 * Cancel, Progress and DependPackageCheck are inherited as they are.
 */
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Gur;

namespace Rendavan.Coreq
{
    /// <summary>
    /// Summary description for OrderOfInstall.
    /// </summary>
    public class OrderOfInstallProcessor : CoreqProcessor
    {

        protected override Rendavan.Beans.Update[] ProcessUpdatesImplementation(Rendavan.Beans.Update[] updates)
        {
            return base.ProcessUpdatesImplementation(updates);
        }
    }
}
