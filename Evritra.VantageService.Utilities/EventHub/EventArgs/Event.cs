using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A custom event raised by an add-in or the host: its name and the JSON of its arguments.
    /// </summary>
    public class Event : Serialization<Event>
    {
        public string Name { get; set; }

        public string EventArgs { get; set; }
    }
}
