using System.Collections.Generic;
using GenericMessagingAddin.Services.Repositories.SQLite;

namespace GenericMessagingAddin.Services.Repositories.Messages
{
    /// <summary>
    /// Pass-through to the Settings table, which is created before first use.
    /// </summary>
    public class SettingsRepository : ISettingsAgent
    {
        private readonly SettingsTable _settingsTable;

        public SettingsRepository()
        {
            _settingsTable = SettingsTable.GetInstance();
            _settingsTable.CreateTable();
        }

        public IEnumerable<SettingsItem> GetSettings(string appId, string key)
        {
            return _settingsTable.GetSettings(appId, key);
        }

        public bool SaveSettings(SettingsItem item)
        {
            return _settingsTable.AddSetting(item);
        }
    }
}
