using System.Windows.Automation;

namespace BrivoRix.ContractHandlers.Focus
{
    public class FirefoxBrowser : AddressBarBrowser
    {
        public override string Name => "firefox";

        protected override Condition AddressBarCondition { get; } =
            new PropertyCondition(AutomationElement.AutomationIdProperty, "urlbar-input");
    }
}
