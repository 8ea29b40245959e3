/*
 * Keeps one schedule per message in a SQLite table named MessageSchedule, holding the message
 * Guid, the time the request was made and the time it is scheduled for, both stored as text. A
 * single lazily built instance sends all SQL to the shared MessagingDatabase instance.
 * AddToSchedule either rewrites an existing schedule through UpdateSchedule or inserts a new row,
 * and in both cases stamps Requested with the current local time. GetTableInfo parses the stored
 * text back into ScheduledItem objects, including the row ID that RemoveFromSchedule(int) takes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Evritra.VantageService.Utilities.LogUtil;
using System.Data.SQLite;
using GenericMessagingAddin.Services.Repositories.Schedule;

namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    internal class MessageScheduleTable : IMessageScheduleAgent
    {
        private const string TABLENAME = "MessageSchedule";
        private MessageScheduleTable()
        {
        }
        /// <summary>
        /// Built once, thread-safely, on the first GetInstance call.
        /// </summary>
        private static readonly Lazy<MessageScheduleTable> Instance = new Lazy<MessageScheduleTable>(
            () => new MessageScheduleTable());
        public static MessageScheduleTable GetInstance()
        {
            return Instance.Value;
        }
        /// <summary>
        /// Without braces, the using block is the whole body of the if, so when the table already
        /// exists the method goes straight to returning true. Errors are logged and rethrown.
        /// </summary>
        public bool CreateTable()
        {
            try
            {
                if (!MessagingDatabase.GetInstance().IsTableExists(TABLENAME))
                    using (SQLiteCommand createCmd = new SQLiteCommand("CREATE TABLE MessageSchedule(ID Integer PRIMARY KEY AUTOINCREMENT,MessageID TEXT,Requested TEXT, Scheduled TEXT)"))
                    {
                        MessagingDatabase.GetInstance().ExecuteNonQuery(createCmd);
                        Logger.Info("MessageScheduleTable : MessageSchedule sucessfully created.");
                    }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("MessageScheduleTable : Exception while creating table. ErrMsg:" + ex.Message);
                throw ex;
            }
        }
        /// <summary>
        /// Guid.Empty gives false. If a row for the message already exists it is rewritten instead
        /// of a second row being added, so two calls for one message leave a single row holding the
        /// later call's times.
        /// </summary>
        public bool AddToSchedule(Guid messageId, DateTime scheduledDateTime)
        {
            try
            {
                if (messageId != Guid.Empty)
                {
                    if (IsScheduleExists(messageId))
                    {
                        return UpdateSchedule(messageId, scheduledDateTime);
                    }
                    else
                    {  
                        // Both times use a fixed invariant pattern with second precision and no
                        // zone offset, so fractional seconds are dropped; Requested is local time
                        // from DateTime.Now, while scheduledDateTime is written as given, whatever
                        // its Kind.
                        string requestedTimeText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        string scheduledTimeText = scheduledDateTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                        using (var cmd = new SQLiteCommand("INSERT INTO MessageSchedule (MessageID,Requested,Scheduled) values(@messageId,@requestedTimeText,@scheduledTimeText)"))
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                            cmd.Parameters.Add(new SQLiteParameter("@requestedTimeText", requestedTimeText));
                            cmd.Parameters.Add(new SQLiteParameter("@scheduledTimeText", scheduledTimeText));
                            MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("MessageScheduleTable : Exception while inserting record. ErrMsg:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns true only when an existing row was deleted; an empty id, no matching schedule or
        /// an exception each return false. The existence check ignores case, but the DELETE
        /// compares exactly.
        /// </summary>
        public bool RemoveFromSchedule(Guid messageId)
        {
            try
            {
                if (messageId != Guid.Empty)
                {
                    if (IsScheduleExists(messageId))
                    {
                        using (var cmd = new SQLiteCommand("DELETE FROM MessageSchedule WHERE MessageID= @messageId"))
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                            MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageScheduleTable : Exception while removing record. msg id:" + messageId.ToString() + ",  ErrMsg:" + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Deletes by the row ID carried in ScheduledItem. There is no try block, so database
        /// errors reach the caller, and true is returned even when no row had that ID.
        /// </summary>
        public bool RemoveFromSchedule(int key)
        {
            using (var cmd = new SQLiteCommand("DELETE FROM MessageSchedule WHERE ID = @schedKey"))
            {
                cmd.Parameters.AddWithValue("@schedKey", key);
                MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                return true;
            }
        }
        /// <summary>
        /// Returns every stored schedule with no filtering by time; failures are logged and
        /// rethrown.
        /// </summary>
        public IEnumerable<ScheduledItem> GetAllScheduled()
        {
            try
            {
                using (var selectCmd = new SQLiteCommand("SELECT * FROM MessageSchedule"))
                {
                    DataTable messageSchedule = MessagingDatabase.GetInstance().ExecuteQuery(selectCmd);
                    return GetTableInfo(messageSchedule);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageScheduleTable : Exception while retriving all history. ErrMsg:" + ex.Message);
                throw ex;
            }
        }
        /// <summary>
        /// Returns a list, although it normally holds at most one item, because AddToSchedule
        /// updates rather than inserts for a message that already has a row; the list is empty when
        /// the message has no schedule.
        /// </summary>
        public IEnumerable<ScheduledItem> GetSchedule(Guid messageId)
        {
            try
            {
                using (var selectCmd = new SQLiteCommand(@"SELECT * FROM MessageSchedule WHERE MessageID COLLATE nocase = @messageId"))
                {

                    selectCmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                    DataTable messageSchedule = MessagingDatabase.GetInstance().ExecuteQuery(selectCmd);
                    return GetTableInfo(messageSchedule);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageScheduleTable : Exception while retriving history by message id. ErrMsg:" + ex.Message);
                throw ex;
            }
        }
        /// <summary>
        /// Has no try block, so errors reach the calling method's catch.
        /// </summary>
        private bool IsScheduleExists(Guid messageId)
        {
            using (var selectCmd = new SQLiteCommand(@"SELECT * FROM MessageSchedule WHERE MessageID COLLATE nocase = @messageId"))
            {
                selectCmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                DataTable dt = MessagingDatabase.GetInstance().ExecuteQuery(selectCmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Resets Requested to the current time along with Scheduled, so Requested reflects the
        /// latest scheduling call, not the first one. MessageID is compared exactly here.
        /// </summary>
        private bool UpdateSchedule(Guid messageId, DateTime scheduledDateTime)
        {
            try
            {
                using (var cmd = new SQLiteCommand("UPDATE MessageSchedule SET Requested=@requestedTimeText,Scheduled=@scheduledTimeText WHERE MessageID= @messageId"))
                {
                    string requestedTimeText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    string scheduledTimeText = scheduledDateTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                    cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                    cmd.Parameters.Add(new SQLiteParameter("@requestedTimeText", requestedTimeText));
                    cmd.Parameters.Add(new SQLiteParameter("@scheduledTimeText", scheduledTimeText));
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    Logger.Info($"MessageScheduleTable: Schedule for message {messageId} has been successfully updated to time: '{scheduledTimeText}'");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"MessageScheduleTable : Exception while updating message {messageId} schedule. ErrMsg:{ex.Message}");
                return false;
            }
        }
        /// <summary>
        /// Convert.ToDateTime parses the text written by AddToSchedule or UpdateSchedule; a value
        /// it cannot parse throws FormatException, which the public readers log and rethrow.
        /// </summary>
        private List<ScheduledItem> GetTableInfo(DataTable messageSchedule)
        {
            var scheduledItems = new List<ScheduledItem>();

            if (messageSchedule.Rows.Count > 0)
            {
                foreach (DataRow row in messageSchedule.Rows)
                {
                    int id = Convert.ToInt32(row["ID"]);
                    Guid messageId = new Guid(Convert.ToString(row["MessageID"]));

                    DateTime requested = Convert.ToDateTime(row["Requested"]);
                    DateTime scheduled = Convert.ToDateTime(row["Scheduled"]);
                    
                    var newItem = new ScheduledItem(id,messageId,requested,scheduled);
                    scheduledItems.Add(newItem);
                }
            }
            return scheduledItems;
        }
    }
}
