/*
 * Contract for per-user widget state: status, current entry, raw key-value access, startup
 * registration and wiping all of the user's settings.
 */
using WidgetShared.LocalEnum;

namespace WidgetShared.Utilities
{
    public interface ILocalSettingsManager
    {
        bool SetStatus(WidgetStatus status);
        WidgetStatus GetStatus();
        bool IsWidgetEnabled();
        bool RecordEntry(string entry);
        bool WriteCurrentUser(string key, string value);
        string ReadCurrentUser(string key);
        void EnableWidgetAtStartup();
        void DisableWidgetAtStartup();

        void ClearAllCurrentUserSettings();
    }
}
