/*
 * Stores and reads a log of actions taken on messages in the MessageHistory table of the shared
 * SQLite database. Each row holds the message ID, the action type as both number and name, a
 * timestamp and a session ID. Every command goes through MessagingDatabase, which opens and closes
 * its one connection around each call, so the methods here only build parameterized commands.
 * CreateTable must run before the other methods, since it either creates the table or adds
 * SessionId to an older table. Read methods turn result rows into TransactionItem lists through
 * GetTableInfo and log and rethrow on failure, while the write methods log and return false.
 */
using GenericMessagingAddin.Services.Repositories.Transaction;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;

namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    /// <summary>
    /// Singleton reached through GetInstance; it keeps no state beyond the table name, so all data
    /// lives in the database.
    /// </summary>
    internal class MessageTransactionTable
    {
        const string TABLENAME = "MessageHistory";
        /// <summary>
        /// Lazy builds the instance on the first GetInstance call, and its default thread-safe mode
        /// gives concurrent first callers the same object.
        /// </summary>
        private static readonly Lazy<MessageTransactionTable> Instance = new Lazy<MessageTransactionTable>(() => new MessageTransactionTable());

        private MessageTransactionTable()
        {

        }

        public static MessageTransactionTable GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Returns true when the table ends up with a SessionId column, and false when that column
        /// had to be added and the ALTER failed; other exceptions are logged and rethrown.
        /// </summary>
        public bool CreateTable()
        {
            try
            {
                // An existing table skips CREATE and goes to the column check, which upgrades
                // tables made before SessionId was part of the schema.
                if (!MessagingDatabase.GetInstance().IsTableExists(TABLENAME))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE MessageHistory(ID Integer PRIMARY KEY AUTOINCREMENT,MessageID TEXT,ActionTypeID INT, ActionType VARCHAR(20), Occurance TEXT, SessionId TEXT)"))
                    {
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        Logger.Info("MessageTransactionTable : MessageHistory successfully created.");
                    }
                }
                else
                {
                    // check if SessionId column is existing.
                    using (SQLiteCommand columnQueryCmd = new SQLiteCommand(string.Format("SELECT COUNT(*) FROM pragma_table_info('{0}') WHERE name='SessionId'", TABLENAME)))
                    {
                        int count = MessagingDatabase.GetInstance().GetCount(columnQueryCmd);
                        
                        if (count == 0)
                        {
                            Logger.Info("MessageTransactionTable : SessionId column not found.");
                            // CreateSessionIdColumn logs its own errors and returns false, so
                            // CreateTable does not report success if the ALTER fails.
                            return CreateSessionIdColumn();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageTransactionTable)} : Exception while creating table. ErrMsg:" + ex.Message);
                throw ex;
            }

        }

        // Get latest message displayed recorded
        public IEnumerable<TransactionItem> GetLatestDisplayedFromHistory()
        {
            try
            {
                // Occurance is fixed-width text in yyyy-MM-ddTHH:mm:ss form, so descending text
                // order puts the newest first; the result has zero or one item, and rows stamped
                // in the same second tie.
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM MessageHistory WHERE ActionType = 'Displayed' ORDER BY Occurance DESC LIMIT 1"))
                {
                    DataTable actionHistory = MessagingDatabase.GetInstance().ExecuteQuery(cmd);

                    return GetTableInfo(actionHistory);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageTransactionTable)} : Exception while get latest displayed history.");
                throw ex;
            }
        }


        /// <summary>
        /// Inserts a record built elsewhere and keeps its own Occurance rather than the current
        /// time; Guid.Empty returns false without writing, and any exception is logged and gives
        /// false.
        /// </summary>
        public bool AddRecord(TransactionItem record)
        {
            try
            {
                if (record.MessageId != Guid.Empty)
                {
                    var occuranceTime = record.Occurance;
                    var messageId = record.MessageId;
                    var actionType = record.Type;
                    var sessionId = record.SessionId;

                    // Format "d" gives the enum's numeric value and "g" its member name, so a
                    // member with value 2 is stored as 2 in ActionTypeID and by name in
                    // ActionType.
                    var actionTypeId = Convert.ToInt16(actionType.ToString("d"));
                    var actionTypeText = actionType.ToString("g");

                    // Invariant culture keeps the separators fixed whatever the machine culture
                    // is, which the text ordering and datetime() comparisons in the queries rely
                    // on; fractions of a second are dropped.
                    var occuranceTimeText = occuranceTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                    using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO MessageHistory (MessageID,ActionTypeID,ActionType,Occurance,SessionId) values(@messageId,@actionTypeId,@actionType,@occuranceTimeText,@sessionId)"))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                        cmd.Parameters.Add(new SQLiteParameter("@actionTypeId", actionTypeId.ToString()));
                        cmd.Parameters.Add(new SQLiteParameter("@actionType", actionTypeText));
                        cmd.Parameters.Add(new SQLiteParameter("@occuranceTimeText", occuranceTimeText));
                        cmd.Parameters.Add(new SQLiteParameter("@sessionId", sessionId));
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageTransactionTable)} : Exception while inserting record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns every history row; with no ORDER BY the row order is whatever SQLite yields.
        /// </summary>
        public IEnumerable<TransactionItem> GetAllHistory()
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM MessageHistory"))
                {
                    DataTable actionHistory = MessagingDatabase.GetInstance().ExecuteQuery(cmd);

                    return GetTableInfo(actionHistory);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageTransactionTable)} : Exception while retriving all history. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        public IEnumerable<TransactionItem> GetHistory(Guid messageId)
        {
            try
            {
                // Guid.ToString gives lowercase hyphenated text, and COLLATE nocase lets it match
                // IDs stored in uppercase as well.
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM MessageHistory WHERE MessageID COLLATE nocase = @messageId"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));

                    DataTable actionHistory = MessagingDatabase.GetInstance().ExecuteQuery(cmd);

                    return GetTableInfo(actionHistory);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageTransactionTable)} : Exception while retriving history by message id. ErrMsg:" + ex.Message);
                throw ex;
            }

        }

        public IEnumerable<TransactionItem> GetHistory(Guid messageId, TransactionType action)
        {
            try
            {
                // The action number is bound as text, but because ActionTypeID has INT affinity
                // SQLite converts that text to a number before comparing, so "2" matches a stored
                // 2.
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM MessageHistory WHERE ActionTypeID COLLATE nocase = @action AND MessageID COLLATE nocase =@messageId"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@action", ((int)action).ToString("d")));
                    cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));

                    DataTable actionHistory = MessagingDatabase.GetInstance().ExecuteQuery(cmd);

                    return GetTableInfo(actionHistory);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageTransactionTable)} : Exception while retriving history by message id and history action. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        public IEnumerable<TransactionItem> GetHistory(Guid messageId, TransactionType action, string sessionId)
        {
            try
            {
                // SessionId uses plain equality, so the match is case-sensitive and rows whose
                // SessionId is NULL never match.
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM MessageHistory WHERE ActionTypeID COLLATE nocase = @action AND MessageID COLLATE nocase =@messageId AND SessionId = @sessionId"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@action", ((int)action).ToString("d")));
                    cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                    cmd.Parameters.Add(new SQLiteParameter("@sessionId", sessionId));

                    DataTable actionHistory = MessagingDatabase.GetInstance().ExecuteQuery(cmd);

                    return GetTableInfo(actionHistory);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageTransactionTable)} : Exception while retriving history by message id and history action. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Same insert as AddRecord, but the time is DateTime.Now at the call, in local time to the
        /// second; returns false for Guid.Empty or after logging an exception.
        /// </summary>
        public bool RecordTransaction(Guid messageId, TransactionType type, string sessionId)
        {
            try
            {
                if (messageId != Guid.Empty)
                {
                    var actionTypeId = Convert.ToInt16(type.ToString("d"));
                    var actionTypeText = type.ToString("g");
                    var occuranceTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO MessageHistory (MessageID,ActionTypeID,ActionType,Occurance,SessionId) values(@messageId,@actionTypeId,@actionType,@occurance,@sessionId)"))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                        cmd.Parameters.Add(new SQLiteParameter("@actionTypeId", actionTypeId.ToString()));
                        cmd.Parameters.Add(new SQLiteParameter("@actionType", actionTypeText));
                        cmd.Parameters.Add(new SQLiteParameter("@occurance", occuranceTime));
                        cmd.Parameters.Add(new SQLiteParameter("@sessionId", sessionId));

                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageTransactionTable)} : Exception while inserting record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        public IEnumerable<TransactionItem> GetHistoryForCategory(string categoryId, TransactionType type, string timespanStart, string timespanEnd)
        {
            try
            {
                // Joins each history row to MessageInformation by message ID, ignoring case, and
                // keeps rows whose PreferenceType matches categoryId and whose ActionType matches
                // the enum member name. datetime() normalizes both the stored text and the bounds,
                // and BETWEEN includes both ends. A bound that SQLite cannot parse becomes NULL,
                // and then no row matches.
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM MessageHistory MH JOIN MessageInformation MI on MI.MessageID = MH.MessageID COLLATE nocase WHERE PreferenceType COLLATE nocase = @categoryId AND ActionType COLLATE nocase = @transactionType AND datetime(Occurance) BETWEEN datetime(@timespanStart) AND datetime(@timespanEnd)"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@categoryId", categoryId));
                    cmd.Parameters.Add(new SQLiteParameter("@transactionType", type.ToString("g")));
                    cmd.Parameters.Add(new SQLiteParameter("@timespanStart", timespanStart));
                    cmd.Parameters.Add(new SQLiteParameter("@timespanEnd", timespanEnd));

                    DataTable actionHistory = MessagingDatabase.GetInstance().ExecuteQuery(cmd);

                    return GetTableInfo(actionHistory);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageTransactionTable)} : Exception while retriving history by category. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Failures are logged and return false, so a caller knows when the column was not added.
        /// </summary>
        private bool CreateSessionIdColumn()
        {
            try
            {
                // Rows that already exist get NULL in the new column.
                using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE MessageHistory ADD COLUMN SessionId TEXT"))
                {
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    Logger.Info("MessageTransactionTable : Successfully add SessionId column.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(MessageTransactionTable)} : Exception while adding a new SessionId column. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Maps each result row to a TransactionItem in row order; an empty result gives an empty
        /// list, never null.
        /// </summary>
        private List<TransactionItem> GetTableInfo(DataTable messageHistory)
        {
            List<TransactionItem> actionHistory = new List<TransactionItem>();

            if (messageHistory.Rows.Count > 0)
            {
                foreach (DataRow row in messageHistory.Rows)
                {
                    TransactionType actionType = (TransactionType)row["ActionTypeID"];
                    // new Guid throws FormatException on text that is not a GUID, and the calling
                    // read method logs it and rethrows it.
                    Guid messageId = new Guid(Convert.ToString(row["MessageID"]));
                    // Parses the stored timestamp text back into a DateTime that carries no time
                    // zone.
                    DateTime occurance = Convert.ToDateTime(row["Occurance"]);
                    // Convert.ToString turns a NULL cell, such as one in a row written before
                    // SessionId was added, into an empty string.
                    string sessionID = Convert.ToString(row["SessionId"]);

                    TransactionItem record = new TransactionItem(actionType, messageId, occurance, sessionID);
                    actionHistory.Add(record);
                }
            }

            return actionHistory;
        }
    }
}
