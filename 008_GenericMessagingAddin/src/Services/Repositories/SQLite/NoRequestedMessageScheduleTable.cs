/*
 * Keeps a schedule of messages in the PromotionalMessageSchedule table, where each row holds a
 * message ID, the time the schedule was last set, the scheduled time and a session ID.
 * AddToSchedule first asks IsScheduleExists whether the message already has a row, then updates
 * that row's times or inserts a new row. Calls through that method therefore add at most one row
 * per message ID. Rows are removed by message ID or by their ID key, and reads map rows to
 * PromotionalMessageScheduledItem lists through GetTableInfo. All SQL runs through the shared
 * MessagingDatabase, and CreateTable must run before the other methods.
 */
using GenericMessagingAddin.Services.Repositories.Schedule;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;

namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    /// <summary>
    /// Singleton with no state beyond the table name; every call works directly on the database.
    /// </summary>
    public class NoRequestedMessageScheduleTable : INoRequestedMessageScheduleAgent
    {
        const string TABLENAME = "PromotionalMessageSchedule";
        private static readonly Lazy<NoRequestedMessageScheduleTable> Instance = new Lazy<NoRequestedMessageScheduleTable>(() => new NoRequestedMessageScheduleTable());

        private NoRequestedMessageScheduleTable()
        {

        }

        public static NoRequestedMessageScheduleTable GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Creates the table only when it is absent and then returns true; an existing table is
        /// left unchanged, and exceptions are logged and rethrown.
        /// </summary>
        public bool CreateTable()
        {
            try
            {
                if (!MessagingDatabase.GetInstance().IsTableExists(TABLENAME))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE PromotionalMessageSchedule(ID Integer PRIMARY KEY AUTOINCREMENT,MessageID TEXT,Requested TEXT, Scheduled TEXT, SessionId TEXT)"))
                    {
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        Logger.Info("MessageScheduleTable : PromotionalMessageSchedule sucessfully created.");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {

                Logger.Error($"{nameof(MessageScheduleTable)} : Exception while creating table. ErrMsg:" + ex.Message);
                throw ex;
            }

        }

        /// <summary>
        /// Returns true when a row was inserted or updated, and false for Guid.Empty, a failed
        /// update or any exception, which is logged.
        /// </summary>
        public bool AddToSchedule(Guid messageId, DateTime scheduledDateTime, string sessionIdText)
        {
            try
            {
                if (messageId != Guid.Empty)
                {
                    // When a schedule already exists, its Requested and Scheduled times are
                    // replaced, and the sessionIdText argument is not written on this path.
                    if (IsScheduleExists(messageId))
                    {
                        return UpdateSchedule(messageId, scheduledDateTime);
                    }
                    else
                    {
                        // Both times are written with four fractional digits in invariant culture;
                        // Requested is the call time in local time.
                        var currentDateTimeText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffff", CultureInfo.InvariantCulture);
                        var scheduledDateTimeText = scheduledDateTime.ToString("yyyy-MM-ddTHH:mm:ss.ffff", CultureInfo.InvariantCulture);

                        using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO PromotionalMessageSchedule (MessageID,Requested,Scheduled,SessionId) values(@messageId,@requestedTimeText,@scheduledTimeText,@SessionIdText)"))
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                            cmd.Parameters.Add(new SQLiteParameter("@requestedTimeText", currentDateTimeText));
                            cmd.Parameters.Add(new SQLiteParameter("@scheduledTimeText", scheduledDateTimeText));
                            cmd.Parameters.Add(new SQLiteParameter("@SessionIdText", sessionIdText));
                            MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                            return true;
                        }
                    }
                }

                // Reached when the message ID is empty.
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageScheduleTable)} : Exception while inserting record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when IsScheduleExists found a row before the delete; exceptions from
        /// either query are not caught here and reach the caller.
        /// </summary>
        public bool RemoveFromSchedule(Guid messageId)
        {
            if (messageId != Guid.Empty)
            {
                if (IsScheduleExists(messageId))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM PromotionalMessageSchedule WHERE MessageID= @messageId"))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);

                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Deletes by the ID key carried on each PromotionalMessageScheduledItem, and returns true
        /// whether or not any row had that key.
        /// </summary>
        public bool RemoveFromSchedule(Int32 key)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM PromotionalMessageSchedule WHERE ID=@schedKey"))
            {
                cmd.Parameters.AddWithValue("@schedKey", key);
                MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);

                return true;
            }
        }
        public IEnumerable<PromotionalMessageScheduledItem> GetAllScheduled()
        {
            try
            {
                // Every write path stores Scheduled starting with the same yyyy-MM-ddTHH:mm:ss
                // layout, so text order is chronological, earliest first.
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM PromotionalMessageSchedule order by Scheduled"))
                {
                    DataTable scheduleList = MessagingDatabase.GetInstance().ExecuteQuery(cmd);
                    return GetTableInfo(scheduleList);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageScheduleTable)} : Exception while retriving all history. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        public IEnumerable<PromotionalMessageScheduledItem> GetSchedule(Guid messageId)
        {
            try
            {
                // Matches the message ID ignoring case; usually zero or one row comes back, since
                // AddToSchedule updates rather than inserts for a known ID.
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM PromotionalMessageSchedule WHERE MessageID COLLATE nocase = @messageId"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));

                    DataTable scheduleInfo = MessagingDatabase.GetInstance().ExecuteQuery(cmd);

                    return GetTableInfo(scheduleInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageScheduleTable)} : Exception while retriving history by message id. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the same lookup as GetSchedule but only checks whether any row came back;
        /// exceptions are not caught here.
        /// </summary>
        private bool IsScheduleExists(Guid messageId)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM PromotionalMessageSchedule WHERE MessageID COLLATE nocase = @messageId"))
            {
                cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                DataTable scheduleInfo = MessagingDatabase.GetInstance().ExecuteQuery(cmd);

                if (scheduleInfo != null && scheduleInfo.Rows.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        private bool UpdateSchedule(Guid messageId, DateTime scheduledDateTime)
        {
            try
            {
                // Updates every row with this message ID, and Requested becomes the current time.
                using (SQLiteCommand cmd = new SQLiteCommand("UPDATE PromotionalMessageSchedule SET Requested=@requestedTimeText,Scheduled=@scheduledTimeText WHERE MessageID= @messageId"))
                {
                    // Unlike the insert path, these times are written to the second without a
                    // fractional part; Convert.ToDateTime in GetTableInfo reads both forms.
                    var currentDateTimeText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    var scheduleTime = scheduledDateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                    cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                    cmd.Parameters.Add(new SQLiteParameter("@requestedTimeText", currentDateTimeText));
                    cmd.Parameters.Add(new SQLiteParameter("@scheduledTimeText", scheduleTime));

                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    
                    Logger.Info($"{nameof(MessageScheduleTable)}: Schedule for message {messageId} has been successfully updated to time: '{scheduleTime}'");

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageScheduleTable)} : Exception while updating message {messageId} schedule. ErrMsg:{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Maps each row to a PromotionalMessageScheduledItem in result order; an empty result
        /// gives an empty list.
        /// </summary>
        private List<PromotionalMessageScheduledItem> GetTableInfo(DataTable messageSchedule)
        {
            List<PromotionalMessageScheduledItem> scheduleInfo = new List<PromotionalMessageScheduledItem>();

            if (messageSchedule.Rows.Count > 0)
            {
                foreach (DataRow row in messageSchedule.Rows)
                {
                    // Row IDs are read as 32-bit integers, matching RemoveFromSchedule(Int32).
                    var key = Convert.ToInt32(row["ID"]);
                    // A MessageID that is not GUID text throws here, and the calling read method
                    // logs it and rethrows it.
                    Guid messageId = new Guid(Convert.ToString(row["MessageID"]));
                    DateTime requestedTime = Convert.ToDateTime(row["Requested"]);
                    DateTime scheduledTime = Convert.ToDateTime(row["Scheduled"]);
                    // A NULL SessionId cell becomes an empty string.
                    string sessionIdText = Convert.ToString(row["SessionId"]);

                    PromotionalMessageScheduledItem record = new PromotionalMessageScheduledItem(key, messageId, requestedTime, scheduledTime, sessionIdText);
                    scheduleInfo.Add(record);
                }
            }

            return scheduleInfo;
        }
    }
}
