using System.Collections.Generic;

namespace GenericMessagingAddin.Shared.Telemetry
{
    /// <summary>One messaging metric: its name and its named values.</summary>
    public class MessagingEvent
    {
        public MessagingEvent(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Dictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }
}
