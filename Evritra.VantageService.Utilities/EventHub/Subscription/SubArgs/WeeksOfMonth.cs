using System;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// Weeks of a month in a schedule, named as the task scheduler's XML names them.
    /// </summary>
    [Flags]
    public enum WeeksOfMonth
    {
        First = 1,
        Second = 2,
        Third = 4,
        Fourth = 8,
        Last = 16
    }
}
