/*
 * Contract to start and stop a monitor given blackDomains, and to replace that list.
 */
using System.Collections.Generic;

namespace BrivoRix.ContractHandlers.Focus
{
    public interface IBrowserMonitor
    {
        void Start(IEnumerable<string> blackDomains);

        void Stop();

        void ResetBlackDomains(IEnumerable<string> blackDomains);
    }
}
