// Stand-in for System.Windows.Automation.AutomationPattern (UI Automation types, Windows only):
// names one control pattern.
namespace System.Windows.Automation
{
    public sealed class AutomationPattern
    {
        internal AutomationPattern(string programmaticName)
        {
            ProgrammaticName = programmaticName;
        }

        public string ProgrammaticName { get; }
    }
}
