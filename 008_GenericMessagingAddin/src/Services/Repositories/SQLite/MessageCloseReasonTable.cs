/*
 * Stores and reads records of why a message was closed, in an SQLite table with one row per
 * message id, reason type, argument and timestamp. One lazily created instance is shared, and
 * every statement runs through the shared MessagingDatabase instance. CreateTable has to run
 * before RecordCloseReason or GetCloseReasons, because neither of them checks that the table
 * exists. GetTableInfo turns the DataTable a query returns back into CloseReasonItem values. A
 * failed insert is logged and reported as false, while a failed read or a failed table creation is
 * logged and rethrown.
 */
using GenericMessagingAddin.Services.Repositories.Messages;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    /// <summary>
    ///   MessageCloseReason Table
    ///   Handles operations against table MessageCloseReason
    /// </summary>
    internal class MessageCloseReasonTable
    {

        #region Member variables
        /// <summary>
        /// Used only in the existence check. The CREATE, INSERT and SELECT statements spell the
        /// table name out, so renaming the table means changing all of them.
        /// </summary>
        private const string TABLENAME = "MessageCloseReason";
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the private constructor once, even when the first
        /// calls to GetInstance come from several threads at the same time.
        /// </summary>
        private static readonly Lazy<MessageCloseReasonTable> Instance = new Lazy<MessageCloseReasonTable>(() => new MessageCloseReasonTable());
        #endregion
        #region Constructors
        /// <summary>
        /// constructor
        /// </summary>
        private MessageCloseReasonTable()
        {

        }

        /// <summary>
        /// This will return the instance of this class
        /// </summary>
        /// <returns></returns>
        public static MessageCloseReasonTable GetInstance()
        {
            return Instance.Value;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This will add the Message close reason into the database
        /// </summary>
        /// <param name="messageId">messageId</param>
        /// <param name="type">type</param>
        /// <param name="argument">argument</param>
        /// <returns></returns>
        public bool RecordCloseReason(Guid messageId, MessageCloseReasonType type, string argument)
        {
            try
            {
                // An empty Guid writes nothing and returns false, the same result as a failed
                // insert.
                if (messageId != Guid.Empty)
                {
                    // Local time in invariant culture, with a four-digit year, zero-padded fields,
                    // and no fractional seconds or offset. GetTableInfo later parses this value
                    // back with Convert.ToDateTime.
                    string dateAndTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    using (var insert = new SQLiteCommand("INSERT INTO MessageCloseReason (MessageID,ReasonType,Argument,Occurrence) values(@messageId,@reasonType,@argument,@occurence)"))
                    {
                        // Guid.ToString() writes the hyphenated lowercase form. GetCloseReasons
                        // compares with COLLATE nocase, so rows whose ids were stored in upper
                        // case still match.
                        insert.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                        // The reason is stored as the enum member name, and GetTableInfo reads it
                        // back with Enum.Parse. If an enum member is renamed, rows already stored
                        // under the old name can no longer be read.
                        insert.Parameters.Add(new SQLiteParameter("@reasonType", type.ToString()));
                        insert.Parameters.Add(new SQLiteParameter("@argument", argument));
                        insert.Parameters.Add(new SQLiteParameter("@occurence", dateAndTime));
                        MessagingDatabase.GetInstance().ExecuteNonQuery(insert);
                        return true;
                    }
                }
                // Reached only for Guid.Empty, so callers cannot tell this case apart from a
                // logged insert failure.
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("MessageCloseReasonTable : Exception while inserting record. ErrMsg:" + ex.Message);
                return false;
            }
        }
        
        public IEnumerable<CloseReasonItem> GetCloseReasons(Guid messageId, MessageCloseReasonType type)
        {
            try
            {
                // The message id is compared ignoring case, but ReasonType needs an exact match
                // with the enum name.
                using (var select = new SQLiteCommand("SELECT * FROM MessageCloseReason WHERE MessageID COLLATE nocase = @messageId and ReasonType=@reasonType"))
                {
                    select.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                    select.Parameters.Add(new SQLiteParameter("@reasonType", type.ToString()));
                    DataTable messageHistory = MessagingDatabase.GetInstance().ExecuteQuery(select);
                    // GetTableInfo fills a List before the command is disposed, so the caller gets
                    // a finished collection and not a deferred query.
                    return GetTableInfo(messageHistory);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageCloseReasonTable : Exception while GetCloseReason by message id. ErrMsg:" + ex.Message);
                // Unlike RecordCloseReason, a read failure reaches the caller as an exception,
                // including parse errors from GetTableInfo.
                throw ex;
            }
        }

        /// <summary>
        /// This will create the Table if not exists
        /// </summary>
        /// <returns></returns>
        public bool CreateTable()
        {
            try
            {
                // An existing table is never altered. False here means the table was already
                // present, not that something failed.
                if (!MessagingDatabase.GetInstance().IsTableExists(TABLENAME))
                {
                    // ID values come from AUTOINCREMENT. Occurrence is TEXT and holds the
                    // formatted timestamp string written by RecordCloseReason.
                    using (var command = new SQLiteCommand("CREATE TABLE MessageCloseReason(ID Integer PRIMARY KEY AUTOINCREMENT,MessageID TEXT, ReasonType VARCHAR(20),Argument VARCHAR(50), Occurrence TEXT)"))
                    {
                        MessagingDatabase.GetInstance().ExecuteNonQuery(command);
                        Logger.Info("MessageCloseReasonTable : MessageCloseReason successfully created.");
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("MessageCloseReasonTable : Exception while creating table. ErrMsg:" + ex.Message);
                // Rethrows after logging, so a failed creation stops whoever is initializing the
                // table.
                throw ex;
            }
        }

        /// <summary>
        /// This will assign the messageHistory data into the respectivie variables
        /// </summary>
        /// <param name="messageHistory"></param>
        /// <returns></returns>
        private List<CloseReasonItem> GetTableInfo(DataTable messageHistory)
        {

            List<CloseReasonItem> objCollections = new List<CloseReasonItem>();

            // An empty result gives an empty list, never null.
            if (messageHistory.Rows.Count > 0)
            {
                foreach (DataRow row in messageHistory.Rows)
                {
                    // Enum.Parse throws on a name that is not a member of MessageCloseReasonType,
                    // and that exception is rethrown from GetCloseReasons.
                    MessageCloseReasonType reasonType =(MessageCloseReasonType) Enum.Parse(typeof(MessageCloseReasonType),Convert.ToString(row["ReasonType"]));
                    // Convert.ToString turns a NULL column (DBNull) into an empty string, so a
                    // missing argument comes back as "".
                    string argument = Convert.ToString(row["Argument"]);
                    // new Guid throws FormatException if a stored id is not a valid Guid string.
                    Guid messageId = new Guid(Convert.ToString(row["MessageID"]));
                    // Convert.ToDateTime parses the text written by RecordCloseReason back into a
                    // DateTime.
                    DateTime occurence = Convert.ToDateTime(row["Occurrence"]);
                    CloseReasonItem closeReasonItem = new CloseReasonItem(reasonType, messageId, argument, occurence);
                    objCollections.Add(closeReasonItem);
                }
            }

            return objCollections;
        }
        #endregion
    }
}
