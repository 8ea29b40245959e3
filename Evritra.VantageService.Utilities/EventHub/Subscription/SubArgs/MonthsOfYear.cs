using System;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// Months of a schedule, named as the task scheduler's XML names them.
    /// </summary>
    [Flags]
    public enum MonthsOfYear
    {
        January = 1,
        February = 2,
        March = 4,
        April = 8,
        May = 16,
        June = 32,
        July = 64,
        August = 128,
        September = 256,
        October = 512,
        November = 1024,
        December = 2048,
        AllMonthsExceptFeb = 4093,
        Everymonth = 4095,
        AllMonths = Everymonth,
        Every = Everymonth
    }
}
