/*
 * Schedules messages by Guid and date-time. Entries can be removed by Guid or by an integer key,
 * and read all at once or per message.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace GenericMessagingAddin.Services.Repositories.Schedule
{
    public interface IMessageScheduleAgent
    {
        bool AddToSchedule(Guid messageId, DateTime scheduledDateTime);

        bool RemoveFromSchedule(Guid messageId);

        bool RemoveFromSchedule(int key);

        IEnumerable<ScheduledItem> GetAllScheduled();

        IEnumerable<ScheduledItem> GetSchedule(Guid messageId);
    }
}
