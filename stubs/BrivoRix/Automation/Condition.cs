// Stand-in for System.Windows.Automation.Condition (UI Automation client, Windows only): a test
// that elements are matched against when searching the UI tree.
namespace System.Windows.Automation
{
    public abstract class Condition
    {
    }
}
