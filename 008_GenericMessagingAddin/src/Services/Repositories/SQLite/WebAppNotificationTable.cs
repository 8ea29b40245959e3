/*
 * Keeps web-app notifications in the SQLite WebAppNotification table, reached through one lazily
 * built instance and the shared MessagingDatabase singleton. CreateTable runs first. It either
 * creates the table or, on an existing table, adds whichever of Launch, Image, MessageType,
 * Category and LastUpdateTime is missing, so the readers and writers can rely on the full column
 * set. Writers bind notification fields as parameters and key rows by the string form of the
 * MessageId Guid. Readers turn rows into WebAppNotification objects through FromDataRow, going
 * through GetTableInfo for lists. Most methods log failures and answer false, an empty list, null
 * or zero, but CreateTable and ExistsNotifications let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using GenericMessagingAddin.Model;

namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    class WebAppNotificationTable
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode creates the single instance on the first
        /// GetInstance call. The private constructor below prevents any other instances.
        /// </summary>
        private static readonly Lazy<WebAppNotificationTable> Instance = new Lazy<WebAppNotificationTable>(() => new WebAppNotificationTable());
        private const string TABLENAME = "WebAppNotification";

        private WebAppNotificationTable()
        {
        }

        /// <summary>
        /// Gets the instance of WebAppNotificationTable
        /// </summary>
        /// <returns></returns>
        public static WebAppNotificationTable GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Creates table or add columns if not exists.
        /// </summary>
        /// <returns></returns>
        public bool CreateTable()
        {
            try
            {
                // Starts true so that a newly created table, or an existing one that already has
                // every column, reports success.
                bool columnsAdded = true;
                if (!MessagingDatabase.GetInstance().IsTableExists(TABLENAME))
                {
                    // A freshly created table already has all twelve columns, so none of the
                    // column checks in the else branch run. Nothing in the schema makes MessageID
                    // unique.
                    using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE WebAppNotification(ID Integer PRIMARY KEY AUTOINCREMENT, MessageID TEXT, Title TEXT, Content TEXT, Initiative TEXT, TimeStamp TEXT, Read INTEGER, Launch TEXT, Image TEXT, MessageType TEXT, Category TEXT, LastUpdateTime TEXT)"))
                    {
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        LogUtil.Logger.Info($"WebAppNotificationTable : WebAppNotification successfully created.");
                    }
                }
                else
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT COUNT(*) FROM pragma_table_info('WebAppNotification') WHERE name='Launch'"))
                    {
                        if (MessagingDatabase.GetInstance().GetCount(cmd) == 0)
                        {
                            LogUtil.Logger.Info($"WebAppNotificationTable : Launch column not found.");
                            // The Create*Column helpers log their own errors and return false. A
                            // failed ALTER does not stop the other checks, and CreateTable then
                            // returns false.
                            columnsAdded &= CreateLaunchColumn();
                        }
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT COUNT(*) FROM pragma_table_info('WebAppNotification') WHERE name='Image'"))
                    {
                        if (MessagingDatabase.GetInstance().GetCount(cmd) == 0)
                        {
                            LogUtil.Logger.Info($"WebAppNotificationTable : Image column not found.");
                            columnsAdded &= CreateImageColumn();
                        }
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT COUNT(*) FROM pragma_table_info('WebAppNotification') WHERE name='MessageType'"))
                    {
                        if (MessagingDatabase.GetInstance().GetCount(cmd) == 0)
                        {
                            LogUtil.Logger.Info($"WebAppNotificationTable : MessageType column not found.");
                            columnsAdded &= CreateMessageTypeColumn();
                        }
                    }

                    using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM pragma_table_info('WebAppNotification') WHERE name='Category'"))
                    {
                        if (MessagingDatabase.GetInstance().GetCount(cmd) == 0)
                        {
                            LogUtil.Logger.Info($"WebAppNotificationTable : Category column not found.");
                            columnsAdded &= CreateCategoryColumn();
                        }
                    }

                    using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM pragma_table_info('WebAppNotification') WHERE name='LastUpdateTime'"))
                    {
                        if (MessagingDatabase.GetInstance().GetCount(cmd) == 0)
                        {
                            LogUtil.Logger.Info($"WebAppNotificationTable : LastUpdateTime column not found.");
                            columnsAdded &= CreateLastUpdateTimeColumn();
                        }
                    }
                }
                return columnsAdded;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while creating table. ErrMsg:" + ex.Message);
                // A failure in the existence check, in a column count or in the CREATE is logged
                // and propagated. ALTER failures are different: they only turn the result false.
                throw ex;
            }
        }

        /// <summary>
        /// Adds a new web app notification.
        /// </summary>
        /// <param name="notification">New notification.</param>
        /// <returns></returns>
        public bool AddNotification(WebAppNotification notification)
        {
            try
            {
                LogUtil.Logger.Debug("WebAppNotificationTable: Adding a new notification: " + notification.ToJson());
                // An empty MessageId skips the insert and falls through to the final false. No
                // existing row is looked up, so adding the same MessageId twice stores two rows;
                // ExistsNotifications answers whether one is already there.
                if (notification.MessageId != Guid.Empty)
                {
                    Guid msgId = notification.MessageId;

                    using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO WebAppNotification (MessageID, Title, Content, Initiative, TimeStamp, Read, Launch, Image, MessageType, Category, LastUpdateTime) values(@messageId,@title,@content,@initiative,@timestamp,@read,@launch,@image,@messageType,@category,@lastUpdateTime)"))
                    {
                        // The Guid is stored through ToString(), which gives the lowercase
                        // hyphenated form. The other id-based methods bind it the same way, so
                        // their comparisons line up with what is stored here.
                        cmd.Parameters.Add(new SQLiteParameter("@messageId", msgId.ToString()));
                        cmd.Parameters.Add(new SQLiteParameter("@title", notification.Title));
                        cmd.Parameters.Add(new SQLiteParameter("@content", notification.Content));
                        cmd.Parameters.Add(new SQLiteParameter("@initiative", notification.Initiative));
                        cmd.Parameters.Add(new SQLiteParameter("@timestamp", notification.Timestamp));
                        // Read is taken from the notification here. UpdateNotification, by
                        // contrast, always writes false and SetNotificationToRead always writes
                        // true.
                        cmd.Parameters.Add(new SQLiteParameter("@read", notification.Read));
                        cmd.Parameters.Add(new SQLiteParameter("@launch", notification.Launch));
                        cmd.Parameters.Add(new SQLiteParameter("@image", notification.Image));
                        cmd.Parameters.Add(new SQLiteParameter("@messageType", notification.MessageType));
                        cmd.Parameters.Add(new SQLiteParameter("@category", notification.Category));
                        cmd.Parameters.Add(new SQLiteParameter("@lastUpdateTime", notification.LastUpdateTime));

                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while inserting record. ErrMsg:" + ex.Message);
            }

            // This false covers both the empty-Guid case and a caught exception.
            return false;
        }

        /// <summary>
        /// Update a notification.
        /// </summary>
        /// <param name="notification">Notification</param>
        /// <returns></returns>
        public bool UpdateNotification(WebAppNotification notification)
        {
            try
            {
                LogUtil.Logger.Debug("WebAppNotificationTable: Updating a notification: " + notification.ToJson());
                if (notification.MessageId != Guid.Empty)
                {
                    Guid msgId = notification.MessageId;

                    // Every column except ID and MessageId is overwritten from the notification.
                    // The WHERE clause uses plain =, which is case-sensitive, unlike the COLLATE
                    // nocase lookups in GetSingleNotification and ExistsNotifications. A MessageID
                    // stored in a different casing is therefore not matched here.
                    using (SQLiteCommand cmd = new SQLiteCommand("UPDATE WebAppNotification SET Title=@title, Content=@content, Initiative=@initiative, TimeStamp=@timestamp, Read=@read, Launch=@launch, Image=@image, MessageType=@messageType, Category=@category, LastUpdateTime=@lastUpdateTime WHERE MessageId=@messageId "))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@messageId", msgId.ToString()));
                        cmd.Parameters.Add(new SQLiteParameter("@title", notification.Title));
                        cmd.Parameters.Add(new SQLiteParameter("@content", notification.Content));
                        cmd.Parameters.Add(new SQLiteParameter("@initiative", notification.Initiative));
                        cmd.Parameters.Add(new SQLiteParameter("@timestamp", notification.Timestamp));
                        // Read is set to false whatever notification.Read holds, so an updated
                        // notification counts as unread again in GetNotifications and
                        // GetNotificationCount.
                        cmd.Parameters.Add(new SQLiteParameter("@read", false));
                        cmd.Parameters.Add(new SQLiteParameter("@launch", notification.Launch));
                        cmd.Parameters.Add(new SQLiteParameter("@image", notification.Image));
                        cmd.Parameters.Add(new SQLiteParameter("@messageType", notification.MessageType));
                        cmd.Parameters.Add(new SQLiteParameter("@category", notification.Category));
                        cmd.Parameters.Add(new SQLiteParameter("@lastUpdateTime", notification.LastUpdateTime));

                        // The affected row count is not checked. True comes back even when no row
                        // has this MessageId, and every row sharing the id is updated.
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);

                        LogUtil.Logger.Info($"WebAppNotificationTable: Notification updated successfully for notification id :'{msgId}'");
                        return true;
                    }
                }
                // Reached only when MessageId is Guid.Empty, in which case nothing is written.
                return false;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while updating record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets notification read status.
        /// </summary>
        /// <param name="messageId">MessageID of the notification.</param>
        /// <returns></returns>
        public bool SetNotificationToRead(Guid messageId)
        {
            try
            {
                LogUtil.Logger.Debug($"WebAppNotificationTable: Setting read status messageId: {messageId}");
                if (messageId != Guid.Empty)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("UPDATE WebAppNotification SET Read=@read WHERE MessageId=@messageId "))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                        // Only Read changes; every other column keeps its value. As with the other
                        // updates, true is returned whether or not a row matched.
                        cmd.Parameters.Add(new SQLiteParameter("@read", true));

                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        LogUtil.Logger.Info($"WebAppNotificationTable: Notification updated successfully for message id :'{messageId}'");
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while updating record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes a notification from the table.
        /// </summary>
        /// <param name="messageId">MessageID of the notification to be deleted.</param>
        /// <returns></returns>
        public bool DeleteNotification(Guid messageId)
        {
            try
            {
                LogUtil.Logger.Debug($"WebAppNotificationTable: Deleting a notification messageId: {messageId}");
                if (messageId != Guid.Empty)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM WebAppNotification WHERE MessageId = @messageId"))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                        // Removes every row with this MessageId and reports true even if none
                        // existed.
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        LogUtil.Logger.Info($"WebAppNotificationTable : Successfully deleted message id:'{messageId}'.");
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"WebAppNotificationTable : Exception while deleting message id:'{messageId}'. ErrMsg:{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Gets notifications based on the status
        /// </summary>
        /// <param name="read">Read status. True to get the read ones, false to get the unread ones, null to get all.</param>
        /// <returns></returns>
        public IEnumerable<WebAppNotification> GetNotifications(bool? read = null, Constants.WebAppNotificationMessageType msgType = Constants.WebAppNotificationMessageType.All)
        {
            try
            {
                LogUtil.Logger.Debug($"WebAppNotificationTable: Getting notifications, read: {read}, msg type: {msgType.ToString()}");

                // An enum value outside the three cases below leaves query empty, so an empty list
                // is returned without touching the database.
                string query = string.Empty;
                switch (msgType)
                {
                    case Constants.WebAppNotificationMessageType.All:
                        // When read is null the parameter binds NULL, so "@read is null" holds for
                        // every row and the read filter drops out; with a value, only the first
                        // clause can match. LIMIT 100 without ORDER BY leaves the choice of which
                        // 100 rows to SQLite.
                        query = "SELECT * FROM WebAppNotification WHERE (Read = @read or @read is null) LIMIT 100";
                        break;
                    case Constants.WebAppNotificationMessageType.OnlyText:
                        // "not like" on a NULL MessageType evaluates to NULL, not true. The "is
                        // null" clause is therefore needed to keep rows whose MessageType was
                        // never set, such as rows already present when CreateMessageTypeColumn
                        // added the column. LIKE with no wildcard acts as an equality test here.
                        query = "SELECT * FROM WebAppNotification WHERE (Read = @read or @read is null) and (MessageType not like '2' or MessageType is null) LIMIT 100";
                        break;
                    case Constants.WebAppNotificationMessageType.OnlyImage:
                        // Unlike the other two cases, this one has no row limit and is ordered by
                        // LastUpdateTime. That column is TEXT, so DESC sorts by string value, and
                        // rows with NULL come last.
                        query = "SELECT * FROM WebAppNotification WHERE (Read = @read or @read is null) and MessageType like '2' ORDER BY LastUpdateTime DESC";
                        break;
                }

                if (string.IsNullOrEmpty(query))
                {
                    return new List<WebAppNotification>();
                }

                using (SQLiteCommand cmd = new SQLiteCommand(query))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@read", read));
                    DataTable messageInformation = MessagingDatabase.GetInstance().ExecuteQuery(cmd);
                    // If ExecuteQuery gave back a null DataTable, GetTableInfo would throw. The
                    // catch below would then turn that into an empty list.
                    return GetTableInfo(messageInformation);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while retrieving all notifications. ErrMsg:" + ex.Message);
            }

            // Errors and no matches both end as an empty list, never as null.
            return new List<WebAppNotification>();
        }

        /// <summary>
        /// Gets InappPromoTile notifications 
        /// </summary>
        /// <returns></returns>
        public IEnumerable<WebAppNotification> GetInappPromoTileNotifications()
        {
            try
            {
                LogUtil.Logger.Debug($"WebAppNotificationTable: Getting InappPromoTile notifications");

                // Category must equal 'InappPromoTile' exactly under SQLite's default
                // case-sensitive comparison. Read status is ignored, and at most 100 rows come
                // back, in no fixed order.
                string query = "SELECT * FROM WebAppNotification WHERE (Category = 'InappPromoTile') LIMIT 100";
                using (SQLiteCommand cmd = new SQLiteCommand(query))
                {
                    DataTable messageInformation = MessagingDatabase.GetInstance().ExecuteQuery(cmd);
                    return GetTableInfo(messageInformation);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while retrieving all notifications. ErrMsg:" + ex.Message);
            }

            return new List<WebAppNotification>();
        }

        /// <summary>
        /// Gets notification count
        /// </summary>
        /// <param name="read">Read status. True to count the read ones, false to count the unread ones, null to count all.</param>
        /// <returns></returns>
        public int GetNotificationCount(bool? read = null)
        {
            try
            {
                LogUtil.Logger.Debug($"WebAppNotificationTable: Getting count notifications, read: {read}");

                // Uses the same read filter as GetNotifications but with no type filter and no
                // limit. The count can therefore exceed the 100 rows GetNotifications returns for
                // All.
                string query = "SELECT COUNT(*) FROM WebAppNotification WHERE (Read = @read or @read is null)";
                using (SQLiteCommand cmd = new SQLiteCommand(query))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@read", read));
                    return MessagingDatabase.GetInstance().GetCount(cmd);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while retrieving all notifications count. ErrMsg:" + ex.Message);
            }

            // Zero is also returned on error, so a failure cannot be told apart from an empty
            // table.
            return 0;
        }

        /// <summary>
        /// Gets single notification.
        /// </summary>
        /// <param name="messageId">MessageID of the notification.</param>
        /// <returns></returns>
        public WebAppNotification GetSingleNotification(Guid messageId)
        {
            try
            {
                LogUtil.Logger.Debug($"WebAppNotificationTable: Getting single notification messageId: {messageId}");

                if (messageId != Guid.Empty)
                { 
                    // COLLATE nocase lets an id stored with uppercase hex digits match the
                    // lowercase string produced by ToString().
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM WebAppNotification WHERE MessageId COLLATE nocase = @messageId"))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                        DataTable messageInformation = MessagingDatabase.GetInstance().ExecuteQuery(cmd);
                        if (messageInformation != null && messageInformation.Rows.Count > 0)
                        {
                            // If several rows share the id, only the first row the query returns
                            // is used.
                            DataRow row = messageInformation.Rows[0];
                            return WebAppNotification.FromDataRow(row);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while retrieving single notification. ErrMsg:" + ex.Message);
            }

            // Null covers three cases: an empty Guid, no matching row, or a caught exception.
            return null;
        }

        /// <summary>
        /// To Check if notification already exists
        /// </summary>
        /// <param name="messageId">messageId of the notification.</param>
        /// <returns></returns>
        public bool ExistsNotifications(Guid messageId)
        {

            // This method has no try/catch and no Guid.Empty check. Database exceptions reach the
            // caller, and an empty Guid is queried like any other id. Full rows are fetched even
            // though only their presence is used.
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM WebAppNotification WHERE MessageId COLLATE nocase = @messageId"))
            {
                cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                DataTable messageInformation = MessagingDatabase.GetInstance().ExecuteQuery(cmd);

                if (messageInformation != null && messageInformation.Rows.Count > 0)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Adds a new column LastUpdateTime to the WebAppNotification table.
        /// </summary>
        private bool CreateLastUpdateTimeColumn()
        {
            try
            {
                // ADD COLUMN without a default leaves the new column NULL in every existing row.
                // Those rows then sort last in the OnlyImage query, which is ordered by
                // LastUpdateTime descending.
                using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE WebAppNotification ADD COLUMN LastUpdateTime TEXT"))
                {
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    LogUtil.Logger.Info($"WebAppNotificationTable : Successfully add LastUpdateTime column.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while adding a new LastUpdateTime column. ErrMsg:" + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Adds a new column Launch to the WebAppNotification table.
        /// </summary>
        private bool CreateLaunchColumn()
        {
            try
            {
                // The column is appended after the existing columns, and rows already in the table
                // read NULL for Launch until they are updated or replaced.
                using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE WebAppNotification ADD COLUMN Launch TEXT"))
                {
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    LogUtil.Logger.Info($"WebAppNotificationTable : Successfully add Launch column.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while adding a new Launch column. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds a new column Image to the WebAppNotification table.
        /// </summary>
        private bool CreateImageColumn()
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE WebAppNotification ADD COLUMN Image TEXT"))
                {
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    LogUtil.Logger.Info($"WebAppNotificationTable : Successfully add Image column.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while adding a new Image column. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds a new column MessageType to the WebAppNotification table.
        /// </summary>
        private bool CreateMessageTypeColumn()
        {
            try
            {
                // Rows present before this ALTER get a NULL MessageType, which is why the OnlyText
                // query also accepts "MessageType is null".
                using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE WebAppNotification ADD COLUMN MessageType TEXT"))
                {
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    LogUtil.Logger.Info($"WebAppNotificationTable : Successfully add MessageType column.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while adding a new MessageType column. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds a new column Category to the WebAppNotification table.
        /// </summary>
        private bool CreateCategoryColumn()
        {
            try
            {
                // Existing rows get a NULL Category, so GetInappPromoTileNotifications does not
                // return them until an update sets one.
                using (var cmd = new SQLiteCommand("ALTER TABLE WebAppNotification ADD COLUMN Category TEXT"))
                {
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    LogUtil.Logger.Info($"WebAppNotificationTable : Successfully add Category column.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebAppNotificationTable : Exception while adding a new Category column. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Helper method which retrieves the table information.
        /// </summary>
        /// <param name="messageInformation">DataTable</param>
        /// <returns></returns>
        private List<WebAppNotification> GetTableInfo(DataTable messageInformation)
        {
            List<WebAppNotification> result = new List<WebAppNotification>();

            // Rows map one to one and keep the order of the DataTable, and FromDataRow decides how
            // each column is read. A table with no rows yields an empty list.
            if (messageInformation.Rows.Count > 0)
            {
                foreach (DataRow record in messageInformation.Rows)
                {
                    var notification = WebAppNotification.FromDataRow(record);
                    result.Add(notification);
                }
            }
            return result;
        }
    }
}
