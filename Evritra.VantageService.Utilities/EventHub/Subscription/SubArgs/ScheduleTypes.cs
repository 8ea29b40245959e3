namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// The calendar of a schedule trigger: once, every few days, some weekdays or some days of months.
    /// </summary>
    public enum ScheduleTypes
    {
        Once,
        Daily,
        Weekly,
        Monthly
    }
}
