using System;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// A schedule event the host raised: its id and the task that ran.
    /// </summary>
    public class ScheduleSubscriptionMessageRecord
    {
        public Guid EventArgsID { get; set; }
        public string ScheduleTask { get; set; }
    }
}
