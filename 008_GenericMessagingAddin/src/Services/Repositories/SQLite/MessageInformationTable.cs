using GenericMessagingAddin.Services.Repositories.Messages;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    /// <summary>
    ///   Meaasge Information Table
    ///   Handles operations against table MessageInformation
    /// </summary>
    internal class MessageInformationTable : IMessageInformationAgent
    {

        #region Member variables
        /// <summary>
        /// Used only by IsTableExists. Every SQL statement in this class spells the table name out.
        /// </summary>
        private const string TABLENAME = "MessageInformation";
        private static readonly Lazy<MessageInformationTable> Instance = new Lazy<MessageInformationTable>(() => new MessageInformationTable());
        #endregion
        #region Constructors
        /// <summary>
        /// constructor
        /// </summary>
        private MessageInformationTable()
        {

        }

        /// <summary>
        /// This will return the instance of this class
        /// </summary>
        /// <returns></returns>
        public static MessageInformationTable GetInstance()
        {
            return Instance.Value;
        }
        #endregion
        /// <summary>
        /// This will create the Table if not exists
        /// </summary>
        /// <returns></returns>
        public bool CreateTable()
        {
            try
            {
                // Starts true, so CreateTable returns true for a new table and for an existing
                // table that already has both columns. Each missing column's helper result is then
                // ANDed in.
                bool columnsAdded = true;
                if (!MessagingDatabase.GetInstance().IsTableExists(TABLENAME))
                {
                    // A new table already has both date columns, so the else branch only matters
                    // for tables created without them.
                    using (var command = new SQLiteCommand("CREATE TABLE MessageInformation(ID Integer PRIMARY KEY AUTOINCREMENT,MessageID TEXT,Association TEXT,FriendlyName TEXT,PreferenceType TEXT,Priority VARCHAR(20),DisplayStartDate TEXT,DateLastUpdated TEXT)"))
                    {
                        MessagingDatabase.GetInstance().ExecuteNonQuery(command);
                    }
                    Logger.Info("MessageInformationTable : MessageInformation sucessfully created.");
                }
                else //check for columns DisplayStartDate and DateLastUpdated and create if missing
                {
                    using (var command = new SQLiteCommand("SELECT COUNT(*) FROM pragma_table_info('MessageInformation') WHERE name='DisplayStartDate'"))
                    {
                        var columnExists = MessagingDatabase.GetInstance().GetCount(command);
                        if (columnExists == 0)
                        {
                            Logger.Info("MessageInformationTable : DisplayStartDate column not found.");
                            // Failures while adding a column are logged inside the helper, which
                            // returns false, so CreateTable then returns false.
                            columnsAdded &= CreateDisplayStartDateColumn();
                        }
                    }

                    // Checked separately from DisplayStartDate, so a table missing only one of the
                    // two columns gets only that column added.
                    using (var command = new SQLiteCommand("SELECT COUNT(*) FROM pragma_table_info('MessageInformation') WHERE name='DateLastUpdated'"))
                    {
                        var columnExists = MessagingDatabase.GetInstance().GetCount(command);
                        if (columnExists == 0)
                        {
                            Logger.Info("MessageInformationTable : DateLastUpdated column not found.");
                            // The & in &= does not short-circuit, so this column is still added
                            // even when adding DisplayStartDate failed. The method then returns
                            // false.
                            columnsAdded &= CreateDateLastUpdatedColumn();
                        }
                    }
                }

                return columnsAdded;
            }
            catch (Exception ex)
            {
                Logger.Error("MessageInformationTable : Exception while creating table. ErrMsg:" + ex.Message);
                // Only failures from IsTableExists, the CREATE statement or the two count queries
                // reach this catch. Failures while adding a column are caught inside the helpers.
                throw ex;
            }
        }

        /// <summary>
        /// This will add the MessageInformation into the MessageInformation database
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool AddToInformation(MessageInformationItem item)
        {
            try
            {
                // Both a non-empty message id and a non-empty association are required. Otherwise
                // nothing is written and false is returned.
                if (item.MessageId != Guid.Empty && !String.IsNullOrEmpty(item.Association))
                {
                    // This lookup is not wrapped in its own try, so a query failure here falls
                    // into the catch below and returns false.
                    if (IsMessageInformationExists(item.MessageId, item.Association))
                    {
                        // UpdateInformation does not set FriendlyName, so an existing row keeps
                        // the friendly name from its first insert.
                        return UpdateInformation(item);
                    }
                    Guid messageId = item.MessageId;
                    String priority = item.Priority;
                    // All seven fields are inserted, and ID is assigned by AUTOINCREMENT.
                    using (var insert = new SQLiteCommand("INSERT INTO MessageInformation (MessageID,Association,FriendlyName,Priority,PreferenceType,DisplayStartDate,DateLastUpdated) values(@messageId,@association,@friendlyName,@priority,@prefType,@displayStartDate,@dateLastUpdated)"))
                    {
                        insert.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                        insert.Parameters.Add(new SQLiteParameter("@association", item.Association));
                        insert.Parameters.Add(new SQLiteParameter("@friendlyName", item.FriendlyName));
                        insert.Parameters.Add(new SQLiteParameter("@priority", priority));
                        insert.Parameters.Add(new SQLiteParameter("@prefType", item.PreferenceType));
                        // The two date values are stored exactly as the item holds them.
                        // GetTableInfo reads them back as plain strings.
                        insert.Parameters.Add(new SQLiteParameter("@displayStartDate", item.DisplayStartDate));
                        insert.Parameters.Add(new SQLiteParameter("@dateLastUpdated", item.DateLastUpdated));

                        MessagingDatabase.GetInstance().ExecuteNonQuery(insert);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("MessageInformationTable : Exception while inserting record. ErrMsg:" + ex.Message);
                // Insert failures, lookup failures and UpdateInformation's own false result all
                // come back as false, with no further detail for the caller.
                return false;
            }
        }
        
        /// <summary>
        /// This will get all the messages from the MessageInformation database
        /// </summary>
        /// <returns></returns>
        public IEnumerable<MessageInformationItem> GetAllMessageInformation()
        {
            try
            {
                // There is no WHERE or ORDER BY clause, so every row comes back in whatever order
                // SQLite returns it.
                using (var select = new SQLiteCommand("SELECT * FROM MessageInformation"))
                {
                    DataTable messageInformation = MessagingDatabase.GetInstance().ExecuteQuery(select);
                    return GetTableInfo(messageInformation);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageInformationTable : Exception while retriving all message preferences. ErrMsg:" + ex.Message);
                throw ex;
            }
        }
        
        /// <summary>
        /// This will get the message information from MessageInformation database 
        /// </summary>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public IEnumerable<MessageInformationItem> GetMessageInformation(Guid messageId)
        {
            try
            {
                // Returns the rows for this message across every association.
                using (var select = new SQLiteCommand("SELECT * FROM MessageInformation WHERE MessageID COLLATE nocase = @messageId"))
                {
                    select.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                    DataTable messagingInformation = MessagingDatabase.GetInstance().ExecuteQuery(select);
                    return GetTableInfo(messagingInformation);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"MessageInformationTable : Exception while retriving message information MessageID:'{messageId}'. ErrMsg:{ex.Message}");
                throw ex;
            }
        }
        
        /// <summary>
        /// This will get the message information from MessageInformation database 
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="association"></param>
        /// <returns></returns>
        public IEnumerable<MessageInformationItem> GetMessageInformation(Guid messageId, string association)
        {
            try
            {
                // No unique constraint on MessageID and Association is declared, so the result is
                // a list even though AddToInformation only inserts when no match exists.
                using (var select = new SQLiteCommand("SELECT * FROM MessageInformation WHERE Association COLLATE nocase = @association AND MessageID COLLATE nocase = @messageId"))
                {
                    select.Parameters.Add(new SQLiteParameter("@association", association));
                    select.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                    DataTable messagingInformation = MessagingDatabase.GetInstance().ExecuteQuery(select);
                    return GetTableInfo(messagingInformation);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"MessageInformationTable : Exception while retriving message information MessageID:'{messageId}' and application id:'{association}'. ErrMsg:{ex.Message}");
                throw ex;
            }
        }
        
        /// <summary>
        /// This will remove the message from the MessageInformation table
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="association"></param>
        /// <returns></returns>
        public bool RemoveInformation(Guid messageId, string association)
        {
            try
            {
                // An empty id or association deletes nothing and returns false.
                if (messageId != Guid.Empty && !string.IsNullOrEmpty(association))
                {
                    // This delete compares message id and association ignoring case, like the
                    // lookups.
                    using (var delete = new SQLiteCommand("DELETE FROM MessageInformation WHERE Association COLLATE nocase = @association AND MessageID COLLATE nocase = @messageId"))
                    {
                        delete.Parameters.Add(new SQLiteParameter("@association", association));
                        delete.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                        MessagingDatabase.GetInstance().ExecuteNonQuery(delete);
                        Logger.Info($"MessageInformationTable : Successfully deleted message information MessageID:'{messageId}' and application id:'{association}'.");
                        // True means the DELETE ran, not that a row was removed. The affected-row
                        // count is not checked.
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error($"MessageInformationTable : Exception while deleting message information MessageID:'{messageId}' and application id:'{association}'. ErrMsg:{ex.Message}");
                return false;
            }
        }
    

        /// <summary>
        /// Called only from CreateTable when the column is missing. Rows that already exist get
        /// NULL in the new column, which GetTableInfo reads as an empty string.
        /// </summary>
        private bool CreateDisplayStartDateColumn()
        {
            try
            {
                using (var command = new SQLiteCommand("ALTER TABLE MessageInformation ADD COLUMN DisplayStartDate TEXT"))
                {
                    MessagingDatabase.GetInstance().ExecuteNonQuery(command);
                    Logger.Info("MessageInformationTable : Successfully add DisplayStartDate column.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageInformationTable : Exception while adding a new DisplayStartDate column. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The same as CreateDisplayStartDateColumn, but for DateLastUpdated. Failures are logged
        /// and returned as false so that CreateTable can combine the results.
        /// </summary>
        private bool CreateDateLastUpdatedColumn()
        {
            try
            {
                using (var command = new SQLiteCommand("ALTER TABLE MessageInformation ADD COLUMN DateLastUpdated TEXT"))
                {
                    MessagingDatabase.GetInstance().ExecuteNonQuery(command);
                    Logger.Info("MessageInformationTable : Successfully add DateLastUpdated column.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageInformationTable : Exception while adding a new DateLastUpdated column. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This will update the MessageInformation in the MessageInformation database
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool UpdateInformation(MessageInformationItem item)
        {
            try
            {
                // Only the association is checked here. The message id was already checked by
                // AddToInformation, which is the only caller.
                if (!String.IsNullOrEmpty(item.Association))
                {
                    string priority = item.Priority;
                    // Also compares ignoring case, matching the existence check.
                    using (var insert = new SQLiteCommand("UPDATE MessageInformation SET PreferenceType=@prefType,Priority=@priority,DisplayStartDate=@displayStartDate,DateLastUpdated=@dateLastUpdated WHERE MessageID COLLATE nocase = @messageId AND Association COLLATE nocase = @association"))
                    {
                        insert.Parameters.Add(new SQLiteParameter("@prefType", item.PreferenceType));
                        insert.Parameters.Add(new SQLiteParameter("@priority", priority));
                        insert.Parameters.Add(new SQLiteParameter("@messageId", item.MessageId.ToString()));
                        insert.Parameters.Add(new SQLiteParameter("@association", item.Association));
                        insert.Parameters.Add(new SQLiteParameter("@displayStartDate", item.DisplayStartDate));
                        insert.Parameters.Add(new SQLiteParameter("@dateLastUpdated", item.DateLastUpdated));

                        // Every row matching the id and association ignoring case is updated, so
                        // duplicate rows all receive the same values.
                        MessagingDatabase.GetInstance().ExecuteNonQuery(insert);
                        Logger.Info("MessageInformationTable: Message updated successfully for application :'" + item.Association + "' type: '" + item.PreferenceType + "' ");
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("MessageInformationTable : Exception while updating record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This will check the message exists in MessageInformation table or not
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="association"></param>
        /// <returns></returns>
        private bool IsMessageInformationExists(Guid messageId, string association)
        {
            // Full rows are selected only to count them. Any exception goes back to
            // AddToInformation's catch.
            using (var select = new SQLiteCommand("SELECT * FROM MessageInformation WHERE MessageID COLLATE nocase = @messageId And Association COLLATE nocase = @association"))
            {
                select.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                select.Parameters.Add(new SQLiteParameter("@association", association));
                DataTable messageHistory = MessagingDatabase.GetInstance().ExecuteQuery(select);

                // A null DataTable is treated as "not found", which leads AddToInformation to
                // insert.
                if (messageHistory != null && messageHistory.Rows.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }


        /// <summary>
        /// This will assign the messageInformation data into the respectivie variables
        /// </summary>
        /// <param name="messageInformation"></param>
        /// <returns></returns>
        private List<MessageInformationItem> GetTableInfo(DataTable messageInformation)
        {

            List<MessageInformationItem> objCollections = new List<MessageInformationItem>();


            // An empty result gives an empty list, never null.
            if (messageInformation.Rows.Count > 0)
            {
                foreach (DataRow row in messageInformation.Rows)
                {
                    // new Guid throws on a malformed stored id, and GetAllMessageInformation and
                    // both GetMessageInformation overloads then log and rethrow.
                    Guid messageId = new Guid(Convert.ToString(row["MessageID"]));
                    string association = Convert.ToString(row["Association"]);
                    string friendlyName = Convert.ToString(row["FriendlyName"]);
                    string priority = Convert.ToString(row["Priority"]);
                    string preferenceType = Convert.ToString(row["PreferenceType"]);
                    // Convert.ToString maps NULL to "", so rows from before the ALTER TABLE have
                    // empty date strings.
                    string displayStartDate = Convert.ToString(row["DisplayStartDate"]);
                    string dateLastUpdated = Convert.ToString(row["DateLastUpdated"]);
                    MessageInformationItem messageInformationItem = new MessageInformationItem(messageId, association, friendlyName, priority, preferenceType, displayStartDate, dateLastUpdated);
                    objCollections.Add(messageInformationItem);
                }
            }

            return objCollections;
        }
    }
}
