/*
 * A pass-through processor: ProcessUpdatesImplementation returns the same array it receives and
 * reads or changes no update.
 */
using Rendavan.Gur;
using Rendavan.Beans;

namespace Rendavan.Coreq
{
    /// <summary>
    /// Summary description for SeverityCasscadeProcessor.
    /// </summary>
    public class SeverityCascadeProcessor : AbstractUpdateProcessor
    {
        protected override Rendavan.Beans.Update[] ProcessUpdatesImplementation(Rendavan.Beans.Update[] updates)
        {
            return updates;
        }
    }
}
