using System;
using System.Collections.Generic;
using GenericMessagingAddin.Services.Repositories.SQLite;

namespace GenericMessagingAddin.Services.Repositories.Schedule
{
    /// <summary>
    /// One schedule entry. Key identifies the row, so a single MessageId can have several entries.
    /// </summary>
    public struct ScheduledItem
    {
        public ScheduledItem(int key, Guid messageId, DateTime requested, DateTime scheduled)
        {
            Key = key;
            MessageId = messageId;
            Requested = requested;
            Scheduled = scheduled;
        }
        
        public int Key { get; }        
        public Guid MessageId { get; }
        public DateTime Requested { get; }
        public DateTime Scheduled { get; }
    }
    
    public class PromotionalMessageScheduledItem
    {
        public PromotionalMessageScheduledItem(int key, Guid messageId, DateTime requested, DateTime scheduled, string sessionId)
        {
            Key = key;
            MessageId = messageId;
            Requested = requested;
            Scheduled = scheduled;
            SessionId = sessionId;
        }

        public int Key { get; }
        public Guid MessageId { get; }
        public DateTime Requested { get; }
        public DateTime Scheduled { get; }
        public string SessionId { get; }
    }

    /// <summary>
    /// Thin facade over the MessageScheduleTable singleton. Only GetSchedule adds guarding and
    /// logging of its own.
    /// </summary>
    public class MessageScheduleRepository : IMessageScheduleAgent
    {
        private MessageScheduleTable _messageScheduleTable;

        /// <summary>
        /// The constructor creates the schedule table if needed. Any error from CreateTable escapes
        /// the constructor.
        /// </summary>
        public MessageScheduleRepository()
        {
            Initialize();
        }

        /// <summary>
        /// Adds a new message to the schedule table. This method will not remove any duplicate.
        /// </summary>
        /// <param name="messageId">Message id of the promo message.</param>
        /// <param name="scheduledDateTime">Time the message is scheduled for.</param>
        /// <returns></returns>
        public bool AddToSchedule(Guid messageId, DateTime scheduledDateTime)
        {
            return _messageScheduleTable.AddToSchedule(messageId, scheduledDateTime);
        }

        /// <summary>
        /// Removes a particular message from the schedule. This method may delete many scheduled task for a particular message id.
        /// </summary>
        /// <param name="messageId">Message id to be deleted.</param>
        /// <returns></returns>
        public bool RemoveFromSchedule(Guid messageId)
        {
           return _messageScheduleTable.RemoveFromSchedule(messageId);
        }


        /// <summary>
        /// Removes a particular message from the schedule.
        /// </summary>
        /// <param name="key">Key of the scheduled message</param>
        /// <returns></returns>
        public bool RemoveFromSchedule(int key)
        {
            return _messageScheduleTable.RemoveFromSchedule(key);
        }

        public IEnumerable<ScheduledItem> GetAllScheduled()
        {
            return _messageScheduleTable.GetAllScheduled();
        }

        /// <summary>
        /// An empty Guid or a failed lookup yields an empty list, never null.
        /// </summary>
        public IEnumerable<ScheduledItem> GetSchedule(Guid messageId)
        {
            IEnumerable<ScheduledItem> messageActionItems = new List<ScheduledItem>();

            try
            {
                if (messageId != Guid.Empty)
                {
                    // Assigns the table's result as returned, with no copy made.
                    messageActionItems = _messageScheduleTable.GetSchedule(messageId);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("MessageScheduleRepository : History not retrived by GetHistory. ErrMsg:" + ex.Message);
            }

            return messageActionItems;
        }

        /// <summary>
        /// Initialize the repository.
        /// </summary>
        private void Initialize()
        {
            _messageScheduleTable = MessageScheduleTable.GetInstance();
            _messageScheduleTable.CreateTable();
            LogUtil.Logger.Info("MessageScheduleRepository : Action history has sucessfully initialized.");
        }
    }
}
