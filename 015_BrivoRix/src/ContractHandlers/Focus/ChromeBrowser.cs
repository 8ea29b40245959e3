using System.Windows.Automation;

namespace BrivoRix.ContractHandlers.Focus
{
    public class ChromeBrowser : AddressBarBrowser
    {
        public override string Name => "chrome";

        protected override Condition AddressBarCondition { get; } =
            new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit);
    }
}
