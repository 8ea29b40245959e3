/*
 * Store of PreferenceItem entries. It can add an entry, read all entries, or read or remove
 * entries by app id or by type string. Changes report success as bool.
 */
using System.Collections.Generic;
using System.Web;

namespace GenericMessagingAddin.Services.Repositories.Preference
{
    public interface IMessagePreferenceAgent
    {
        bool AddToPreference(PreferenceItem item);

        IEnumerable<PreferenceItem> GetAllPreferences();

        IEnumerable<PreferenceItem> GetPreferencesByApp(string appID);

        IEnumerable<PreferenceItem> GetPreferencesByType(string type);

        bool RemoveFromPreferenceByApp(string appID);

        bool RemoveFromPreferenceByType(string type);
    }
}
