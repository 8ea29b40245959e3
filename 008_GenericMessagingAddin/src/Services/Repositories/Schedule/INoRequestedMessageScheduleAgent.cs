/*
 * Mirrors the message schedule agent but stores PromotionalMessageScheduledItem entries and takes
 * an extra session id text when adding. Removal is by Guid or by integer key.
 */
using System;
using System.Collections.Generic;

namespace GenericMessagingAddin.Services.Repositories.Schedule
{
    public interface INoRequestedMessageScheduleAgent
    {
        bool AddToSchedule(Guid messageId, DateTime scheduledDateTime, string sessionIdText);

        bool RemoveFromSchedule(Guid messageId);

        bool RemoveFromSchedule(int key);

        IEnumerable<PromotionalMessageScheduledItem> GetAllScheduled();

        IEnumerable<PromotionalMessageScheduledItem> GetSchedule(Guid messageId);
    }
}
