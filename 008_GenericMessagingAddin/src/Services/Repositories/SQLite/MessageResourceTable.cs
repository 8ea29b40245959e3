/*
 * Persists key/value resources attached to messages in a SQLite table named MessageResources. Each
 * row links a message Guid, a resource type stored both as its number and as its name, a Key and a
 * Value. A single lazily built instance runs all SQL through the shared MessagingDatabase
 * instance. AddToResource is an upsert keyed on message id and Key: IsResourceExists picks between
 * UpdateResouce and an insert. Readers pass query results to GetTableInfo to rebuild ResourceItem
 * objects; reads rethrow after logging, while writes log and return false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Evritra.VantageService.Utilities.LogUtil;
using GenericMessagingAddin.Services.Repositories.Resources;

namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    class MessageResourceTable
    {
        /// <summary>
        /// Only CreateTable uses this constant; the SQL text names the table directly.
        /// </summary>
        private const string TABLENAME = "MessageResources";

        private MessageResourceTable()
        {

        }
        /// <summary>
        /// Built once, thread-safely, on the first GetInstance call.
        /// </summary>
        private static readonly Lazy<MessageResourceTable> Instance = new Lazy<MessageResourceTable>(
           () => new MessageResourceTable());

        public static MessageResourceTable GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Creates the table only when it is missing, and returns true in either case; errors are
        /// logged and rethrown. Nothing in the schema prevents two rows with the same MessageID and
        /// Key, so the existence check in AddToResource is what keeps them single.
        /// </summary>
        public bool CreateTable()
        {
            try
            {
                if (!MessagingDatabase.GetInstance().IsTableExists(TABLENAME))
                {
                    using (SQLiteCommand createCmd = new SQLiteCommand("CREATE TABLE MessageResources(ID Integer PRIMARY KEY AUTOINCREMENT,MessageID TEXT,ResourceTypeID INT,ResourceType VARCHAR(20),Key TEXT,Value TEXT)"))
                    {
                        MessagingDatabase.GetInstance().ExecuteNonQuery(createCmd);
                        Logger.Info("MessageResourceTable : MessageResources sucessfully created.");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("MessageResourceTable : Exception while creating table. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Guid.Empty is rejected with false. Existence depends only on message id and Key, so an
        /// item with the same key but a different Type updates the Value of the existing row and
        /// leaves its stored type unchanged.
        /// </summary>
        public bool AddToResource(ResourceItem item)
        {
            try
            {
                if (item.MessageId != Guid.Empty)
                {
                    if (IsResourceExists(item.MessageId, item.Key))
                    {
                        return UpdateResouce(item);
                    }
                    else
                    {
                        // Enum format 'd' gives the numeric value as text and 'g' gives the member
                        // name, so a member whose value is 2 is stored as 2 in ResourceTypeID and
                        // as its name in ResourceType. Because the number passes through
                        // Convert.ToInt16, a value outside the Int16 range throws, and the catch
                        // turns that into false.
                        int resourceId = Convert.ToInt16(item.Type.ToString("d"));
                        string resourceType = item.Type.ToString("g");
                        using (var cmd = new SQLiteCommand("INSERT INTO MessageResources (MessageID,ResourceTypeID,ResourceType,Key,Value) values(@messageId,@resourceTypeId,@resourceType,@itemKey,@itemValue)"))
                        {
                            // Guid.ToString() writes the hyphenated form; the nocase lookups also
                            // match ids stored in a different case.
                            cmd.Parameters.Add(new SQLiteParameter("@messageId", item.MessageId.ToString()));
                            cmd.Parameters.Add(new SQLiteParameter("@resourceTypeId", resourceId));
                            cmd.Parameters.Add(new SQLiteParameter("@resourceType", resourceType));
                            cmd.Parameters.Add(new SQLiteParameter("@itemKey", item.Key));
                            cmd.Parameters.Add(new SQLiteParameter("@itemValue", item.Value));
                            MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("MessageResourceTable : Exception while inserting record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        public IEnumerable<ResourceItem> GetAllResources()
        {
            try
            {
                using (var selectCmd = new SQLiteCommand("SELECT * FROM MessageResources"))
                {
                    DataTable messageResources = MessagingDatabase.GetInstance().ExecuteQuery(selectCmd);
                    return GetTableInfo(messageResources);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageResourceTable : Exception while retriving all message resources. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// A message with no resources yields an empty list.
        /// </summary>
        public IEnumerable<ResourceItem> GetResources(Guid messageId)
        {
            try
            {
                using (var selectCmd = new SQLiteCommand(@"SELECT * FROM MessageResources WHERE MessageID COLLATE nocase =@messageId"))
                {

                    selectCmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));

                    DataTable messageResources = MessagingDatabase.GetInstance().ExecuteQuery(selectCmd);
                    return GetTableInfo(messageResources);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageResourceTable : Exception while retriving resources by message Id. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Removes every resource of the message. The comparison is exact, not nocase, so it relies
        /// on ids written in Guid.ToString() form; true only means the statement ran.
        /// </summary>
        public bool RemoveFromResource(Guid messageId)
        {
            try
            {
                using (var cmd = new SQLiteCommand(@"DELETE FROM MessageResources WHERE MessageID=@messageId"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    Logger.Info("MessageResourceTable : Successfully deleted resource by message id.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageResourceTable : Exception while deleting resources by message Id. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Overwrites Value only. MessageID and Key are compared exactly here, and the id is bound
        /// in the same Guid.ToString() form that AddToResource writes.
        /// </summary>
        private bool UpdateResouce(ResourceItem item)
        {
            try
            {
                using (var cmd = new SQLiteCommand("UPDATE MessageResources SET Value= @itemValue WHERE MessageID= @messageId and Key= @itemKey"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@itemValue", item.Value));
                    cmd.Parameters.Add(new SQLiteParameter("@messageId", item.MessageId.ToString()));
                    cmd.Parameters.Add(new SQLiteParameter("@itemKey", item.Key));
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    Logger.Info($"MessageResourceTable: Message resource has been successfully updated for message id :'{item.MessageId}' key: '{item.Key}' ");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessageResourceTable : Exception while updating message resource. ErrMsg:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Rebuilds each ResourceItem by casting the numeric ResourceTypeID column to ResourceType;
        /// the ResourceType name column is not read. new Guid throws FormatException on a malformed
        /// MessageID, which the public readers log and rethrow.
        /// </summary>
        private List<ResourceItem> GetTableInfo(DataTable messageResources)
        {
            var resourceItems = new List<ResourceItem>();

            if (messageResources.Rows.Count > 0)
            {
                foreach (DataRow prefRow in messageResources.Rows)
                {
                    ResourceType resourceType = (ResourceType)prefRow["ResourceTypeID"];
                    Guid messageId = new Guid(Convert.ToString(prefRow["MessageID"]));
                    string key = Convert.ToString(prefRow["Key"]);
                    string value = Convert.ToString(prefRow["Value"]);
                    var newItem = new ResourceItem(messageId, resourceType, key, value);
                    resourceItems.Add(newItem);
                }
            }
            return resourceItems;
        }

        /// <summary>
        /// MessageID compares without case but Key compares exactly, so keys 'Title' and 'title'
        /// are two separate resources of one message. Has no try block, so errors reach the catch
        /// in AddToResource.
        /// </summary>
        private bool IsResourceExists(Guid messageId, string key)
        {
            using (var cmd = new SQLiteCommand("SELECT * FROM MessageResources WHERE MessageID COLLATE nocase = @messageId and Key= @itemKey"))
            {
                cmd.Parameters.Add(new SQLiteParameter("@messageId", messageId.ToString()));
                cmd.Parameters.Add(new SQLiteParameter("@itemKey", key));
                DataTable dt = MessagingDatabase.GetInstance().ExecuteQuery(cmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
