/*
 * Contract for a named browser that adds monitoring of an AutomationElement asynchronously and
 * raises OnTextChanged.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace BrivoRix.ContractHandlers.Focus
{
    public interface IBrowser
    {
        event Action<AutomationElement, string> OnTextChanged;

        string Name { get; }

        Task AddBrowserMonitor(AutomationElement element);
    }
}
