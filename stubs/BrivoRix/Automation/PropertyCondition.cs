// Stand-in for System.Windows.Automation.PropertyCondition (UI Automation client, Windows only):
// matches elements whose property has the given value.
namespace System.Windows.Automation
{
    public class PropertyCondition : Condition
    {
        public PropertyCondition(AutomationProperty property, object value)
        {
            Property = property;
            Value = value;
        }

        public AutomationProperty Property { get; }

        public object Value { get; }
    }
}
