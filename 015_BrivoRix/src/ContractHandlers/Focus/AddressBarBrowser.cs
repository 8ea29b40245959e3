using System;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace BrivoRix.ContractHandlers.Focus
{
    /// <summary>
    /// A browser whose address bar is found in its window by a UI Automation condition; every change
    /// of the bar's value is raised through OnTextChanged.
    /// </summary>
    public abstract class AddressBarBrowser : IBrowser
    {
        public event Action<AutomationElement, string> OnTextChanged;

        public abstract string Name { get; }

        protected abstract Condition AddressBarCondition { get; }

        public Task AddBrowserMonitor(AutomationElement element)
        {
            return Task.Run(() =>
            {
                var addressBar = element.FindFirst(TreeScope.Descendants, AddressBarCondition);
                if (addressBar == null)
                {
                    return;
                }

                Automation.AddAutomationPropertyChangedEventHandler(addressBar, TreeScope.Element,
                    (sender, e) => OnTextChanged?.Invoke(addressBar, e.NewValue as string),
                    ValuePattern.ValueProperty);
            });
        }
    }
}
