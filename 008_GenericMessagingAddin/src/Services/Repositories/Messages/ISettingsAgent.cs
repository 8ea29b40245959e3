/*
 * Reads SettingsItem entries by app id and key, and saves one item, reporting success as bool.
 */
using System.Collections.Generic;
using System.Web;

namespace GenericMessagingAddin.Services.Repositories.Messages
{
    public interface ISettingsAgent
    {
        IEnumerable<SettingsItem> GetSettings(string appId, string key);

        bool SaveSettings(SettingsItem item);
    }
}
