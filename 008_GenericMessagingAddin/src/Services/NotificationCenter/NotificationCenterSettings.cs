using System;
using Evritra.VantageService.Utilities.Addin;

namespace GenericMessagingAddin.Services.NotificationCenter
{
    /// <summary>
    /// Per-user notification center settings, in AddinSetting.CurrentUser.
    /// </summary>
    public class NotificationCenterSettings
    {
        private const string FirstGetNotificationRequestKey = "NotificationCenter.FirstGetNotificationRequest";
        private const string BadgeStateKey = "NotificationCenter.BadgeState";
        private const string BadgeCountKey = "NotificationCenter.BadgeCount";

        public static NotificationCenterSettings Instance { get; } = new NotificationCenterSettings();

        private NotificationCenterSettings() { }

        /// <summary>
        /// The time a client first asked for the notifications (UTC, round-trip format); empty
        /// before that.
        /// </summary>
        public string FirstGetNotificationRequest => AddinSetting.CurrentUser.Read(FirstGetNotificationRequestKey) ?? string.Empty;

        /// <summary>
        /// Records the first Get-Notifications request; later ones leave the time unchanged.
        /// </summary>
        public void SetFirstGetNotificationRequest()
        {
            if (string.IsNullOrEmpty(FirstGetNotificationRequest))
            {
                AddinSetting.CurrentUser.Write(FirstGetNotificationRequestKey, DateTime.UtcNow.ToString("o"));
            }
        }

        /// <summary>
        /// The badge is on until the user turns it off.
        /// </summary>
        public bool BadgeEnabled
        {
            get => !bool.TryParse(AddinSetting.CurrentUser.Read(BadgeStateKey), out bool enabled) || enabled;
            set => AddinSetting.CurrentUser.Write(BadgeStateKey, value.ToString());
        }

        /// <summary>
        /// The number the badge shows.
        /// </summary>
        public int BadgeCount
        {
            get => int.TryParse(AddinSetting.CurrentUser.Read(BadgeCountKey), out int count) ? count : 0;
            set => AddinSetting.CurrentUser.Write(BadgeCountKey, value.ToString());
        }
    }
}
