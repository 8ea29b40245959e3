// Stand-in for System.Windows.Automation.AutomationPropertyChangedEventHandler (UI Automation
// client, Windows only).
namespace System.Windows.Automation
{
    public delegate void AutomationPropertyChangedEventHandler(object sender, AutomationPropertyChangedEventArgs e);
}
