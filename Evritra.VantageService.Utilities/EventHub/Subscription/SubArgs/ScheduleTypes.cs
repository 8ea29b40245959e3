namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// The calendar of a schedule trigger: once, every day, some weekdays, some days of months, or every few days (DaysIntervals).
    /// </summary>
    public enum ScheduleTypes
    {
        Once,
        Daily,
        Weekly,
        Monthly,
        ON_DAYS_INTERVALS
    }
}
