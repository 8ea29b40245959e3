// Stand-in for System.Windows.Automation.ElementNotEnabledException (UI Automation types, Windows
// only): thrown when a control cannot take input.
namespace System.Windows.Automation
{
    public class ElementNotEnabledException : InvalidOperationException
    {
    }
}
