// Stand-in for System.Windows.Automation.AutomationPropertyChangedEventArgs (UI Automation types,
// Windows only): which property of an element changed and its new value.
namespace System.Windows.Automation
{
    public sealed class AutomationPropertyChangedEventArgs : EventArgs
    {
        public AutomationPropertyChangedEventArgs(AutomationProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public AutomationProperty Property { get; }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}
