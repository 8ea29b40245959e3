// Stand-in for the Windows Runtime API Windows.UI.Notifications (ToastNotificationManager,
// ToastNotifier.Setting, ToastNotificationManagerForUser.NotificationMode). The settings are read
// from the same per-user registry values that Windows keeps them in.
using Microsoft.Win32;

namespace Windows.UI.Notifications
{
    public enum NotificationSetting { Enabled = 0, DisabledForApplication = 1, DisabledForUser = 2, DisabledByGroupPolicy = 3, DisabledByManifest = 4 }

    public enum ToastNotificationMode { Unrestricted = 0, PriorityOnly = 1, AlarmsOnly = 2 }

    public class ToastNotifier
    {
        private readonly string _appId;

        internal ToastNotifier(string appId)
        {
            _appId = appId;
        }

        public NotificationSetting Setting
        {
            get
            {
                if (ReadInt(@"Software\Microsoft\Windows\CurrentVersion\PushNotifications", "ToastEnabled") == 0)
                {
                    return NotificationSetting.DisabledForUser;
                }
                if (ReadInt(@"Software\Microsoft\Windows\CurrentVersion\Notifications\Settings\" + _appId, "Enabled") == 0)
                {
                    return NotificationSetting.DisabledForApplication;
                }
                return NotificationSetting.Enabled;
            }
        }

        internal static int? ReadInt(string path, string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(path))
            {
                var value = key?.GetValue(name);
                return value is int i ? i : (int.TryParse(value?.ToString(), out int j) ? j : (int?)null);
            }
        }
    }

    public class ToastNotificationManagerForUser
    {
        /// <summary>Do-not-disturb: the quiet-hours profile Windows keeps per user.</summary>
        public ToastNotificationMode NotificationMode
        {
            get
            {
                int? mode = ToastNotifier.ReadInt(@"Software\Microsoft\Windows\CurrentVersion\Notifications\Settings", "NOC_GLOBAL_SETTING_TOASTS_ENABLED");
                return mode == 0 ? ToastNotificationMode.PriorityOnly : ToastNotificationMode.Unrestricted;
            }
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }

        public static ToastNotificationManagerForUser GetDefault()
        {
            return new ToastNotificationManagerForUser();
        }
    }
}
