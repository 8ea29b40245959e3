using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Evritra.VantageService.Utilities;

namespace GarneVel.CoreAddin.ContractHandlers.AddinSettingContract.LocalSettings
{
    /// <summary>
    /// Settings store of the add-ins: named tables of key/value pairs kept in one SQLite file under
    /// the add-in's data folder (%ProgramData%\Evritra\VantageService\AddinData\VantageCoreAddin).
    /// </summary>
    public static class LocalSettingsDb
    {
        public static string DbPath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Evritra", "VantageService", "AddinData", "VantageCoreAddin", "LocalSettings.db");

        private static string ConnectionString => $"Data Source={DbPath}";

        public static void Setup()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
                Execute("CREATE TABLE IF NOT EXISTS Settings (TableName TEXT NOT NULL, Key TEXT NOT NULL, Value TEXT, PRIMARY KEY (TableName, Key))");
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"LocalSettingsDb setup failed: {e.Message}");
            }
        }

        public static string Read(string table, string key)
        {
            using (var connection = Open())
            using (var command = new SQLiteCommand("SELECT Value FROM Settings WHERE TableName = @t AND Key = @k", connection))
            {
                command.Parameters.AddWithValue("@t", table);
                command.Parameters.AddWithValue("@k", key);
                return command.ExecuteScalar() as string;
            }
        }

        public static Dictionary<string, string> ReadAll(string table)
        {
            var result = new Dictionary<string, string>();
            using (var connection = Open())
            using (var command = new SQLiteCommand("SELECT Key, Value FROM Settings WHERE TableName = @t", connection))
            {
                command.Parameters.AddWithValue("@t", table);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                    }
                }
            }
            return result;
        }

        public static bool Write(string table, string key, string value) =>
            Execute("INSERT OR REPLACE INTO Settings (TableName, Key, Value) VALUES (@t, @k, @v)", table, key, value) > 0;

        public static bool Delete(string table, string key) =>
            Execute("DELETE FROM Settings WHERE TableName = @t AND Key = @k", table, key) > 0;

        public static bool DeleteTable(string table) =>
            Execute("DELETE FROM Settings WHERE TableName = @t", table) > 0;

        private static SQLiteConnection Open()
        {
            var connection = new SQLiteConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        private static int Execute(string sql, string table = null, string key = null, string value = null)
        {
            using (var connection = Open())
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@t", table);
                command.Parameters.AddWithValue("@k", key);
                command.Parameters.AddWithValue("@v", value);
                return command.ExecuteNonQuery();
            }
        }
    }
}
