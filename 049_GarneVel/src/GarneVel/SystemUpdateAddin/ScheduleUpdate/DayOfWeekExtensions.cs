using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    /// <summary>
    /// Between System.DayOfWeek and the DaysOfWeek flags of schedule triggers.
    /// </summary>
    public static class DayOfWeekExtensions
    {
        public static DaysOfWeek ToDaysOfWeek(this DayOfWeek dayOfWeek) => (DaysOfWeek)(1 << (int)dayOfWeek);

        public static IEnumerable<DayOfWeek> ToDayOfWeek(this DaysOfWeek daysOfWeek) =>
            Enumerable.Range(0, 7).Where(d => ((int)daysOfWeek & (1 << d)) != 0).Select(d => (DayOfWeek)d);
    }
}
