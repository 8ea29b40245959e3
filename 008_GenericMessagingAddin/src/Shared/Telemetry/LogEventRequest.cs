namespace GenericMessagingAddin.Shared.Telemetry
{
    /// <summary>One metric as the telemetry client sends it: the sending application and the event.</summary>
    public class LogEventRequest
    {
        public string AppKey { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string SID { get; set; }
        public string EventName { get; set; }
        /// <summary>The event data as JSON.</summary>
        public string EData { get; set; }
        public string EventDate { get; set; }
    }
}
