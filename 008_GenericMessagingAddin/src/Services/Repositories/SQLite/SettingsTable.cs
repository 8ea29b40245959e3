/*
 * Stores per-app key/value settings in the SQLite Settings table through the shared
 * MessagingDatabase singleton. CreateTable must run before the other methods, because they assume
 * the table exists. AddSetting first looks up the AppID/Key pair with IsSettingExists. It then
 * either inserts a new row or rewrites only the Value of the row it found. As long as writes go
 * through AddSetting, each pair (compared without case) keeps a single row. GetSettings reads the
 * matching rows, and GetTableInfo turns them into SettingsItem objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using GenericMessagingAddin.Services.Repositories.Messages;

namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    class SettingsTable
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the one instance on the first
        /// GetInstance call. The private constructor keeps other code from creating more instances.
        /// </summary>
        private static readonly Lazy<SettingsTable> Instance = new Lazy<SettingsTable>(() => new SettingsTable());
        private const string TABLENAME = "Settings";

        private SettingsTable() { }

        /// <summary>
        /// Gets the instance of SettingsTable
        /// </summary>
        /// <returns></returns>
        public static SettingsTable GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Creates table if not exists.
        /// </summary>
        /// <returns></returns>
        public bool CreateTable()
        {
            try
            {
                if (!MessagingDatabase.GetInstance().IsTableExists(TABLENAME))
                {
                    // The schema has no unique constraint on AppID and Key, so uniqueness rests on
                    // AddSetting checking before it writes. ID is never read by this class.
                    using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE Settings(ID Integer PRIMARY KEY AUTOINCREMENT,AppID TEXT, Key TEXT,Value TEXT)"))
                    {
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        LogUtil.Logger.Info("SettingsTable : Settings sucessfully created.");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SettingsTable : Exception while creating table. ErrMsg:" + ex.Message);
                // Unlike the other public methods, a failure here is logged and then passed on to
                // the caller instead of being turned into a return value.
                throw ex;
            }
        }

        /// <summary>
        /// Adds a single setting item. If item with same key exists in the same app, it will update the value.
        /// </summary>
        /// <param name="item">SettingsItem with AppID, Key, and Value</param>
        /// <returns></returns>
        public bool AddSetting(SettingsItem item)
        {
            try
            {
                // A null or empty AppID or Key is refused with false before any database call,
                // while a null Value is passed through. A null item throws inside the try and is
                // also reported as false.
                if (string.IsNullOrEmpty(item.AppID) || string.IsNullOrEmpty(item.Key))
                {
                    return false;
                }

                // The lookup ignores case. For example, adding AppID "Mail" with Key "Theme" when
                // "mail"/"theme" is already stored takes the update path. The row keeps its
                // original casing because only Value is rewritten.
                if (IsSettingExists(item.AppID, item.Key))
                {
                    return UpdateSetting(item);
                }
                else
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Settings (AppID, Key, Value) VALUES (@appID, @key, @value)"))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@appID", item.AppID));
                        cmd.Parameters.Add(new SQLiteParameter("@key", item.Key));
                        cmd.Parameters.Add(new SQLiteParameter("@value", item.Value));
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        LogUtil.Logger.Info($"SettingsTable : Setting added for AppID: {item.AppID}, Key: {item.Key}");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SettingsTable : Exception while inserting record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Gets settings based on AppID and Key.
        /// </summary>
        /// <param name="appId">AppID of the settings.</param>
        /// <param name="key">Key of the settings.</param>
        /// <returns></returns>
        public IEnumerable<SettingsItem> GetSettings(string appId, string key)
        {
            try
            {
                // COLLATE nocase makes both comparisons ignore ASCII case. Any failure, including
                // one inside GetTableInfo, is logged and yields an empty list, so a caller cannot
                // tell an error from no match.
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM Settings WHERE AppID COLLATE nocase = @appID AND Key COLLATE nocase = @key"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@appID", appId));
                    cmd.Parameters.Add(new SQLiteParameter("@key", key));
                    DataTable dt = MessagingDatabase.GetInstance().ExecuteQuery(cmd);
                    return GetTableInfo(dt);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SettingsTable : Exception while fetching settings. ErrMsg:" + ex.Message);
                return new List<SettingsItem>();
            }
        }

        private bool IsSettingExists(string appID, string key)
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM Settings WHERE AppID COLLATE nocase = @appID AND Key COLLATE nocase = @key"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@appID", appID));
                    cmd.Parameters.Add(new SQLiteParameter("@key", key));
                    DataTable dt = MessagingDatabase.GetInstance().ExecuteQuery(cmd);
                    // If the query fails, the exception is rethrown and AddSetting returns
                    // false without inserting.
                    return dt != null && dt.Rows.Count > 0;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SettingsTable : Exception while checking setting existence. ErrMsg:" + ex.Message);
                throw;
            }
        }

        private bool UpdateSetting(SettingsItem item)
        {
            try
            {
                // The WHERE clause uses the same case-insensitive match as IsSettingExists, so the
                // row found there is the one rewritten. A true result means the command ran, not
                // that a row changed.
                using (SQLiteCommand cmd = new SQLiteCommand("UPDATE Settings SET Value = @value WHERE AppID COLLATE nocase = @appID AND Key COLLATE nocase = @key"))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@value", item.Value));
                    cmd.Parameters.Add(new SQLiteParameter("@appID", item.AppID));
                    cmd.Parameters.Add(new SQLiteParameter("@key", item.Key));
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    LogUtil.Logger.Info($"SettingsTable : Setting updated for AppID: {item.AppID}, Key: {item.Key}");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SettingsTable : Exception while updating record. ErrMsg:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Helper method which retrieves the table information.
        /// </summary>
        /// <param name="messageHistory">DataTable</param>
        /// <returns></returns>
        private List<SettingsItem> GetTableInfo(DataTable messageHistory)
        {
            List<SettingsItem> result = new List<SettingsItem>();

            if (messageHistory.Rows.Count > 0)
            {
                foreach (DataRow record in messageHistory.Rows)
                {
                    // Convert.ToString turns a NULL column into an empty string, so a setting
                    // stored with a null Value comes back as "" rather than null.
                    string appId = Convert.ToString(record["AppID"]);
                    string key = Convert.ToString(record["Key"]);
                    string value = Convert.ToString(record["Value"]);
                    
                    SettingsItem item = new SettingsItem(appId, key, value);
                    result.Add(item);
                }
            }
            return result;
        }
    }
}
