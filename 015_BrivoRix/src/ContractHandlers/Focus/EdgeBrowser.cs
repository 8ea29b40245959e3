using System.Windows.Automation;

namespace BrivoRix.ContractHandlers.Focus
{
    public class EdgeBrowser : AddressBarBrowser
    {
        public override string Name => "msedge";

        protected override Condition AddressBarCondition { get; } =
            new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit);
    }
}
