using System;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;
using GenericMessagingAddin.PayloadTypes.NotificationCenterContract;
using GenericMessagingAddin.Services.NotificationCenter;

namespace GenericMessagingAddin.Services.Badge
{
    /// <summary>
    /// The notification center badge: on or off (Get-State/Set-State), and the unread count it
    /// shows, kept in NotificationCenterSettings for the UI.
    /// </summary>
    public class BadgeServiceHelper
    {
        private static readonly Lazy<BadgeServiceHelper> Instance = new Lazy<BadgeServiceHelper>(() => new BadgeServiceHelper());

        private BadgeServiceHelper() { }

        public static BadgeServiceHelper GetInstance() => Instance.Value;

        public bool GetBadgeState()
        {
            return NotificationCenterSettings.Instance.BadgeEnabled;
        }

        public Task SetBadgeState(bool enable)
        {
            NotificationCenterSettings.Instance.BadgeEnabled = enable;
            UpdateBadges();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The badge shows the unread notifications of the client's version, or nothing when it
        /// is off.
        /// </summary>
        public void UpdateBadges()
        {
            try
            {
                var agent = NotificationCenterAgent.GetInstance();
                var messageType = agent.CurrentNotificationCenterVersion == "2" ? Constants.SearchNotificationMessageType.OnlyText : Constants.SearchNotificationMessageType.WindowsToastMessage;
                var count = GetBadgeState() ? agent.GetNotificationsCount(GetNotificationCategory.Unread, messageType) : 0;
                NotificationCenterSettings.Instance.BadgeCount = count;
                LogUtil.Logger.Info($"BadgeServiceHelper: badge count {count}");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("BadgeServiceHelper: UpdateBadges failed. ErrMsg: " + ex.Message);
            }
        }
    }
}
