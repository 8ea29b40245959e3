// Stand-in for System.Windows.Automation.ControlType (UI Automation types, Windows only).
namespace System.Windows.Automation
{
    public sealed class ControlType
    {
        public static readonly ControlType Edit = new ControlType("ControlType.Edit");

        private ControlType(string programmaticName)
        {
            ProgrammaticName = programmaticName;
        }

        public string ProgrammaticName { get; }
    }
}
