// Stand-in for System.Windows.Automation.TreeScope (UI Automation types, Windows only).
namespace System.Windows.Automation
{
    [Flags]
    public enum TreeScope
    {
        Element = 1,
        Children = 2,
        Descendants = 4,
        Subtree = 7,
    }
}
