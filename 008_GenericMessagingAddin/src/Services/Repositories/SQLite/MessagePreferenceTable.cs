/*
 * Stores per-application message preferences in a SQLite table named MessagePreference, with one
 * row per AppID and PreferenceType pair plus an IsEnabled flag. A single lazily built instance
 * sends every statement through the shared MessagingDatabase instance, and the table must exist
 * before the other methods run, which CreateTable ensures. AddToPreference works as an upsert:
 * IsPreferenceExists decides between UpdatePreference and a plain insert. The three readers run a
 * SELECT and pass the resulting DataTable to GetTableInfo, which turns each row into a
 * PreferenceItem. Create and read failures are logged and rethrown, while write failures are
 * logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Evritra.VantageService.Utilities.LogUtil;
using GenericMessagingAddin.Services.Repositories.Preference;

namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    /// <summary>
    /// Message Preference field in SQLite database
    /// </summary>
    internal class MessagePreferenceTable : IMessagePreferenceAgent
    {
        /// <summary>
        /// Only CreateTable uses this constant; the SQL strings spell the table name literally, so
        /// renaming the table means editing every statement too.
        /// </summary>
        private const string TABLENAME = "MessagePreference";
        /// <summary>
        /// Private so that GetInstance is the only way to obtain the object.
        /// </summary>
        private MessagePreferenceTable()
        {
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the instance once, on the first
        /// access to Value, even when several threads call GetInstance together.
        /// </summary>
        private static readonly Lazy<MessagePreferenceTable> Instance = new Lazy<MessagePreferenceTable>(
         () => new MessagePreferenceTable());

        public static MessagePreferenceTable GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Does nothing when the table already exists and still returns true. The schema has no
        /// unique constraint on AppID and PreferenceType, so that pair stays unique only because
        /// AddToPreference checks before it inserts. Any exception is logged and rethrown, so a
        /// returned value is always true.
        /// </summary>
        public bool CreateTable()
        {
            try
            {
                if (!MessagingDatabase.GetInstance().IsTableExists(TABLENAME))
                {
                    using (SQLiteCommand createCmd = new SQLiteCommand("CREATE TABLE MessagePreference(ID Integer PRIMARY KEY AUTOINCREMENT,AppID TEXT, PreferenceType TEXT,IsEnabled INT)"))
                    {
                        MessagingDatabase.GetInstance().ExecuteNonQuery(createCmd);
                        Logger.Info("MessagePreferenceTable : MessagePreference sucessfully created.");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("MessagePreferenceTable : Exception while creating table. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Upsert keyed on AppID and Type, both compared case-insensitively. A null or empty AppID
        /// yields false without touching the database. For example, if a row for 'Mail'/'Sound'
        /// exists and the item is 'mail'/'SOUND', it matches, so only that row's IsEnabled is
        /// overwritten and the stored spelling is kept. Exceptions, including those from
        /// IsPreferenceExists or a null item, are logged and turned into false.
        /// </summary>
        public bool AddToPreference(PreferenceItem item)
        {
            try
            {
                if (!string.IsNullOrEmpty(item.AppID))
                {
                    if (IsPreferenceExists(item.AppID, item.Type))
                    {
                        if (!UpdatePreference(item))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        var preferenceType = item.Type;
                        using (var cmd = new SQLiteCommand("INSERT INTO MessagePreference (AppID,PreferenceType,IsEnabled) values(@appId,@prefType,@isEnabled)"))
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@appId", item.AppID));
                            cmd.Parameters.Add(new SQLiteParameter("@prefType", preferenceType));
                            // The column is declared INT, and GetTableInfo reads it back as a
                            // number.
                            cmd.Parameters.Add(new SQLiteParameter("@isEnabled", item.IsEnabled));
                            MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("MessagePreferenceTable : Exception while inserting record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns every row, or an empty list when there are none; on failure the exception is
        /// logged and rethrown instead of an empty result being returned.
        /// </summary>
        public IEnumerable<PreferenceItem> GetAllPreferences()
        {
            try
            {
                using (var selectCmd = new SQLiteCommand("SELECT * FROM MessagePreference"))
                {
                    DataTable messagePreferences = MessagingDatabase.GetInstance().ExecuteQuery(selectCmd);
                    return GetTableInfo(messagePreferences);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessagePreferenceTable : Exception while retriving all message preferences. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        public IEnumerable<PreferenceItem> GetPreferencesByApp(string appID)
        {
            try
            {
                // COLLATE nocase makes the match case-insensitive, so asking for 'App1' also
                // returns rows stored as 'app1'.
                using (var selectCmd = new SQLiteCommand(@"SELECT * FROM MessagePreference WHERE AppID COLLATE nocase = @appId"))
                {
                    selectCmd.Parameters.Add(new SQLiteParameter("@appId", appID));

                    DataTable messagePreferences = MessagingDatabase.GetInstance().ExecuteQuery(selectCmd);
                    return GetTableInfo(messagePreferences);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessagePreferenceTable : Exception while retriving message preferences by app id. ErrMsg:" + ex.Message);
                throw ex;
            }
        }
        public IEnumerable<PreferenceItem> GetPreferencesByType(string type)
        {
            try
            {
                using (var selectCmd = new SQLiteCommand(@"SELECT * FROM MessagePreference WHERE PreferenceType COLLATE nocase = @type"))
                {
                    selectCmd.Parameters.Add(new SQLiteParameter("@type", type));
                    DataTable messagePreferences = MessagingDatabase.GetInstance().ExecuteQuery(selectCmd);
                    return GetTableInfo(messagePreferences);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessagePreferenceTable : Exception while retriving message preferences by preference type. ErrMsg:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes every row for the app, whatever its type. Unlike the lookups, this comparison
        /// has no nocase collation, so the case must match the stored AppID. True means the
        /// statement ran, not that a row was removed; a null or empty AppID gives false.
        /// </summary>
        public bool RemoveFromPreferenceByApp(string appID)
        {
            try
            {
                if (!string.IsNullOrEmpty(appID))
                {
                    using (var cmd = new SQLiteCommand(@"DELETE FROM MessagePreference WHERE AppID= @appId"))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@appId", appID));
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        Logger.Info("MessagePreferenceTable : Successfully deleted perference by message id.");
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("MessagePreferenceTable : Exception while deleting perference by app Id. ErrMsg:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Unlike the app-based removal, there is no empty check on type. The comparison is exact,
        /// and true is returned once the statement runs, even if no row matched.
        /// </summary>
        public bool RemoveFromPreferenceByType(string type)
        {
            try
            {
                using (var cmd = new SQLiteCommand(@"DELETE FROM MessagePreference WHERE PreferenceType= @type"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@type", type));
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    Logger.Info("MessagePreferenceTable : Successfully deleted perference by preference type.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MessagePreferenceTable : Exception while deleting perference by preference type. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Has no try block, so a query failure reaches the caller's catch. Both columns compare
        /// case-insensitively, as in UpdatePreference's WHERE clause, so a row found here is the
        /// one that UpdatePreference then changes.
        /// </summary>
        private bool IsPreferenceExists(string appID, string type)
        {
            using (var selectCmd = new SQLiteCommand(@"SELECT * FROM MessagePreference WHERE AppID COLLATE nocase = @appId AND PreferenceType COLLATE nocase = @type"))
            {
                selectCmd.Parameters.Add(new SQLiteParameter("@appId", appID));
                selectCmd.Parameters.Add(new SQLiteParameter("@type", type));
                DataTable dt = MessagingDatabase.GetInstance().ExecuteQuery(selectCmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Changes only IsEnabled, so AppID and PreferenceType keep their stored spelling. Returns
        /// true once the statement runs, even if no row matched.
        /// </summary>
        private bool UpdatePreference(PreferenceItem item)
        {
            try
            {
                if (!string.IsNullOrEmpty(item.AppID))
                {
                    using (var cmd = new SQLiteCommand("UPDATE MessagePreference SET IsEnabled= @isEnabled WHERE AppID COLLATE nocase = @appId AND PreferenceType COLLATE nocase = @prefType"))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@isEnabled", item.IsEnabled));
                        cmd.Parameters.Add(new SQLiteParameter("@appId", item.AppID));
                        cmd.Parameters.Add(new SQLiteParameter("@prefType", item.Type));
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        Logger.Info($"MessagePreferenceTable: Message updated successfully for application :'{item.AppID}' type: '{item.Type}' ");
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("MessagePreferenceTable : Exception while updating record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Maps rows to PreferenceItem by column name, so the SELECT * queries must keep the ID,
        /// AppID, PreferenceType and IsEnabled columns. A DBNull in AppID or PreferenceType becomes
        /// an empty string through Convert.ToString.
        /// </summary>
        private List<PreferenceItem> GetTableInfo(DataTable messagePreferences)
        {
            var preferenceItems = new List<PreferenceItem>();

            if (messagePreferences.Rows.Count > 0)
            {
                foreach (DataRow prefRow in messagePreferences.Rows)
                {
                    int id = Convert.ToInt32(prefRow["ID"]);
                    string prefType = Convert.ToString(prefRow["PreferenceType"]);
                    string appID = Convert.ToString(prefRow["AppID"]);
                    // Convert.ToInt16 narrows the stored integer, so a value outside the Int16
                    // range, such as 40000, throws OverflowException here.
                    int isEnabled = Convert.ToInt16(prefRow["IsEnabled"]);
                    var newItem = new PreferenceItem(appID, prefType, isEnabled);
                    preferenceItems.Add(newItem);
                }
            }
            return preferenceItems;
        }
    }
}
