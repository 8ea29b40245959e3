// Stand-in for System.Windows.Automation.ValuePattern (UI Automation client, Windows only): the
// value (text) of a control such as an address bar. No element here supports it.
namespace System.Windows.Automation
{
    public class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("ValuePatternIdentifiers.Pattern");

        public static readonly AutomationProperty ValueProperty = new AutomationProperty("ValuePatternIdentifiers.ValueProperty");

        private ValuePattern()
        {
        }

        public void SetValue(string value)
        {
            throw new ElementNotEnabledException();
        }
    }
}
