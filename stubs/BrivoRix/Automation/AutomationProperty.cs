// Stand-in for System.Windows.Automation.AutomationProperty (UI Automation types, Windows only):
// names one property of an automation element.
namespace System.Windows.Automation
{
    public sealed class AutomationProperty
    {
        internal AutomationProperty(string programmaticName)
        {
            ProgrammaticName = programmaticName;
        }

        public string ProgrammaticName { get; }
    }
}
