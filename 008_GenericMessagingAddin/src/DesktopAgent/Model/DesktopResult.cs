namespace Evritra.Messaging.Desktop.Agent.Model
{
    /// <summary>
    /// The user's answer to a desktop pop-up, and the plugin event it asks for.
    /// </summary>
    public class DesktopResult
    {
        public DesktopDisplayResult DesktopDisplayResult { get; set; }

        public string EventPlugin { get; set; }

        public string EventParamForPlugin { get; set; }
    }
}
