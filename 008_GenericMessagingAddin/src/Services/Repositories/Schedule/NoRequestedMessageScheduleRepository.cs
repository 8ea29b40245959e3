/*
 * Records message schedule entries, each with a date and time and a session ID text, in the
 * schedule table. It reads them back as PromotionalMessageScheduledItem values. The constructor
 * obtains the table from GetInstance and calls CreateTable. Reads catch, log and return an empty
 * list, while add and both removals pass straight to the table, so their exceptions propagate.
 */
using GenericMessagingAddin.Services.Repositories.SQLite;
using Evritra.VantageService.Utilities;
using System;
using System.Collections.Generic;

namespace GenericMessagingAddin.Services.Repositories.Schedule
{
    public class NoRequestedMessageScheduleRepository : INoRequestedMessageScheduleAgent
    {
        private NoRequestedMessageScheduleTable _messageScheduleTable;

        public NoRequestedMessageScheduleRepository()
        {
            Initialize();
        }

        /// <summary>
        /// The session ID arrives as text and is passed to the table together with the scheduled
        /// date and time.
        /// </summary>
        public bool AddToSchedule(Guid messageId, DateTime scheduledDateTime, string sessionIdText)
        {
            return _messageScheduleTable.AddToSchedule(messageId, scheduledDateTime, sessionIdText);
        }

        public bool RemoveFromSchedule(Guid messageId)
        {
            return _messageScheduleTable.RemoveFromSchedule(messageId);
        }

        /// <summary>
        /// This overload removes by an int key, while the one above removes by message ID.
        /// </summary>
        public bool RemoveFromSchedule(int key)
        {
            return _messageScheduleTable.RemoveFromSchedule(key);
        }

        public IEnumerable<PromotionalMessageScheduledItem> GetAllScheduled()
        {
            IEnumerable<PromotionalMessageScheduledItem> scheduleList = new List<PromotionalMessageScheduledItem>();

            try
            {
                scheduleList = _messageScheduleTable.GetAllScheduled();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"{nameof(NoRequestedMessageScheduleRepository)} : schedule not retrived by {nameof(GetAllScheduled)}. ErrMsg:{ex.Message}");
            }

            return scheduleList;
        }

        /// <summary>
        /// Guid.Empty returns an empty list without querying; otherwise the table's entries for
        /// that message are returned.
        /// </summary>
        public IEnumerable<PromotionalMessageScheduledItem> GetSchedule(Guid messageId)
        {
            IEnumerable<PromotionalMessageScheduledItem> scheduleList = new List<PromotionalMessageScheduledItem>();
            try
            {
                if (messageId != Guid.Empty)
                {
                    scheduleList = _messageScheduleTable.GetSchedule(messageId);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"{nameof(NoRequestedMessageScheduleRepository)} : schedule not retrived by {nameof(GetSchedule)}. ErrMsg:{ex.Message}");
            }
            return scheduleList;
        }

        private void Initialize()
        {
            _messageScheduleTable = NoRequestedMessageScheduleTable.GetInstance();
            _messageScheduleTable.CreateTable();
            LogUtil.Logger.Info($"{nameof(NoRequestedMessageScheduleRepository)} : Action schedule has sucessfully initialized.");
        }
    }
}
