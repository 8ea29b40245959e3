namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// One scheduled task of an add-in: its name and when it runs.
    /// </summary>
    public class ScheduleSubscription
    {
        public string TaskName { get; set; }

        public ScheduleTrigger[] Triggers { get; set; }
    }
}
