namespace GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery
{
    /// <summary>
    /// A button of a desktop pop-up: a protocol to launch, or an event to send to a plugin.
    /// </summary>
    public class Option
    {
        public string Content { get; set; }
        public string Protocol { get; set; }
        public string SiftEventParam { get; set; }
        public string SiftEventPlugin { get; set; }
    }
}
