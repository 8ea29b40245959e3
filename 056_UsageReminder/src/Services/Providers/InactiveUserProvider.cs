/*
 * Produces at most one recommended toast for a user who has not opened the app for some days.
 * GetNotificationsAsync checks the usage reminder agent and the days since last launch.
 * GetNotification then has GetNotifications pick, among the enabled embedded messages, the one
 * shown the fewest times. The chosen Notification carries a Queued callback, so its display count
 * and the last-launch registry date are written only after the toast is handed off. A one-slot
 * semaphore serializes calls on one instance, and lines gathered in infoStack are flushed after
 * every call.
 */
using Evritra.Modern.CoreTypes.Models.AppTagList;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UsageReminder.Model;

namespace UsageReminder.Services.Providers
{
    public class InactiveUserProvider : INotificationProvider
    {
        private readonly SemaphoreSlim _inactiveUserProviderSemaphore;

        private readonly UsageReminderAgent _usageReminderAgent;
        private readonly AppStateFileAgent _fileAgent;

        /// <summary>
        /// Used by IncrementDisplayCount to write counts, while GetNotifications reads counts
        /// through its own local NotificationSettingsAgent.
        /// </summary>
        private readonly NotificationSettingsAgent _notificationSettingsAgent;
        private readonly InformationStack infoStack;
        /// <summary>
        /// Formatted with an Id from EmbeddedNotifications; for CheckArticles the key becomes
        /// "TalviRio.Notifications.CheckArticles.IsEnabled".
        /// </summary>
        private const string notificationSetting = "TalviRio.Notifications.{0}.IsEnabled";

        /// <summary>
        /// Each Id is used twice: to build the add-in setting key that enables the message, and as
        /// the key for its display count. Each Protocol is a companion-app URI carrying referrer
        /// and messageId, plus FeatureId for three of the four.
        /// </summary>
        internal static class EmbeddedNotifications
        {
            public static class TryHardwareScan
            {
                public const string Id = "TryHardwareScan";

                public const string Protocol =
                    "evritra-companion:PARAM?" +
                    "FeatureId=CCCD4009-AAE7-4014-8F5D-5AEC2585F503&" +
                    "referrer=RecommendedNotifications&" +
                    "messageId=TryHardwareScan";
            }

            public static class CheckForSystemUpdates
            {
                public const string Id = "CheckForSystemUpdates";

                public const string Protocol =
                    "evritra-companion:PARAM?" +
                    "FeatureId=E40B12CE-C5DD-4571-BBC6-7EA5879A8472&" +
                    "referrer=RecommendedNotifications&" +
                    "messageId=CheckForSystemUpdates";
            }

            public static class CheckWhatsNew
            {
                public const string Id = "CheckWhatsNew";

                public const string Protocol =
                    "evritra-companion:PARAM?" +
                    "referrer=RecommendedNotifications&" +
                    "messageId=CheckWhatsNew";
            }

            public static class CheckArticles
            {
                public const string Id = "CheckArticles";

                public const string Protocol =
                    "evritra-companion:PARAM?" +
                    "FeatureId=4A2BD08F-15C4-49CA-BB7D-B0F18F4F7815&" +
                    "referrer=RecommendedNotifications&" +
                    "messageId=CheckArticles";
            }
        }

        /// <summary>
        /// IncrementDisplayCount stores counts under ToString() of these members, so each member
        /// name must equal the matching EmbeddedNotifications Id string, or reads and writes go to
        /// different keys. No member has value 0, the type's default.
        /// </summary>
        public enum EmbeddedNotificationsType
        {
            TryHardwareScan = 1,
            CheckForSystemUpdates = 2,
            CheckWhatsNew = 3,
            CheckArticles = 4
        }

        public InactiveUserProvider()
        {
            infoStack = new InformationStack(Constants.UsageReminder);
            _inactiveUserProviderSemaphore = new SemaphoreSlim(1);
            _usageReminderAgent = new UsageReminderAgent(infoStack);
            _fileAgent = new AppStateFileAgent(infoStack);
            _notificationSettingsAgent = new NotificationSettingsAgent();
        }

        private Tuple<Notification, EmbeddedNotificationsType> GenerateMessageQueueRequest(Notification messageQueueRequest, EmbeddedNotificationsType notificationType)
        {
            return Tuple.Create(messageQueueRequest, notificationType);
        }

        /// <summary>
        /// Returns the enabled message with the lowest display count, paired with its type, or null
        /// when none is enabled. An empty dictionary makes FirstOrDefault yield a null tuple. Each
        /// tuple holds a new Notification instance, so dictionary keys never collide.
        /// </summary>
        public Tuple<Notification, EmbeddedNotificationsType> GetNotifications()
        {
            AppAndTagCollection appTagList = _usageReminderAgent.GetAppTagCollection();
            Dictionary<Tuple<Notification, EmbeddedNotificationsType>, int> notificationDisplayCount = new Dictionary<Tuple<Notification, EmbeddedNotificationsType>, int>();
            NotificationSettingsAgent notificationSettingsAgent = new NotificationSettingsAgent();
            if (appTagList != null)
            {
                // TryHardwareScan and CheckForSystemUpdates are offered only when the tag list
                // exists and has no IsMsCiRequiredKey tag, compared ignoring case. A null tag list
                // therefore excludes both.
                if (!appTagList.Tags.Any(t => t.Key.Equals(Constants.IsMsCiRequiredKey, StringComparison.OrdinalIgnoreCase)))
                {
                    // The setting must equal "true" exactly; "True" or a missing setting leaves
                    // the message out.
                    if (AddinSettingsAgent.GetSettings(string.Format(notificationSetting, EmbeddedNotifications.TryHardwareScan.Id)) == "true")
                    {
                        var messageQueueRequestTryHardwareScan = GenerateMessageQueueRequest(
                            new Notification { Id = Constants.TryHardwareScanMessageId },
                            EmbeddedNotificationsType.TryHardwareScan);
                        var tryHardwareScanDisplayCount = notificationSettingsAgent.GetDisplayCount(EmbeddedNotifications.TryHardwareScan.Id);
                        notificationDisplayCount.Add(messageQueueRequestTryHardwareScan, tryHardwareScanDisplayCount);
                    }

                    if (AddinSettingsAgent.GetSettings(string.Format(notificationSetting, EmbeddedNotifications.CheckForSystemUpdates.Id)) == "true")
                    {
                        var messageQueueRequestCheckForSystemUpdates = GenerateMessageQueueRequest(
                            new Notification { Id = Constants.CheckForSystemUpdatesMessageId },
                            EmbeddedNotificationsType.CheckForSystemUpdates);
                        var checkForSystemUpdatesDisplayCount = notificationSettingsAgent.GetDisplayCount(EmbeddedNotifications.CheckForSystemUpdates.Id);
                        notificationDisplayCount.Add(messageQueueRequestCheckForSystemUpdates, checkForSystemUpdatesDisplayCount);
                    }
                }
            }

            // CheckWhatsNew and CheckArticles depend only on their settings, not on the app tag
            // list.
            if (AddinSettingsAgent.GetSettings(string.Format(notificationSetting, EmbeddedNotifications.CheckWhatsNew.Id)) == "true")
            {
                var messageQueueRequestCheckWhatsNew = GenerateMessageQueueRequest(
                    new Notification { Id = Constants.CheckWhatsNewMessageId },
                    EmbeddedNotificationsType.CheckWhatsNew);
                var checkWhatsNewDisplayCount = notificationSettingsAgent.GetDisplayCount(EmbeddedNotifications.CheckWhatsNew.Id);
                notificationDisplayCount.Add(messageQueueRequestCheckWhatsNew, checkWhatsNewDisplayCount);
            }

            if (AddinSettingsAgent.GetSettings(string.Format(notificationSetting, EmbeddedNotifications.CheckArticles.Id)) == "true")
            {
                var messageQueueRequestCheckArticles = GenerateMessageQueueRequest(
                    new Notification { Id = Constants.CheckArticlesMessageId },
                    EmbeddedNotificationsType.CheckArticles);
                var checkArticlesDisplayCount = notificationSettingsAgent.GetDisplayCount(EmbeddedNotifications.CheckArticles.Id);
                notificationDisplayCount.Add(messageQueueRequestCheckArticles, checkArticlesDisplayCount);
            }

            // OrderBy is a stable sort, so ties keep dictionary enumeration order. For example,
            // counts TryHardwareScan 3, CheckWhatsNew 1 and CheckArticles 1 select CheckWhatsNew.
            return notificationDisplayCount.OrderBy(x => x.Value).Select(x => x.Key).FirstOrDefault();
        }

        public async Task<IEnumerable<Notification>> GetNotificationsAsync()
        {
            List<Notification> notificationToDisplay = new List<Notification>();
            try
            {
                await _inactiveUserProviderSemaphore.WaitAsync();

                // If ShouldRun fails, no day counts are read and the list stays empty.
                if (_usageReminderAgent.ShouldRun())
                {
                    Logger.Log(Logger.Level.Info, "Recommended Notifications : The check to displaty Toast Notifications is successfull");
                    var daysSince = _fileAgent.GetDaysSinceLastAppLaunch();
                    var firstMessage = _fileAgent.WhetherFirstTimeLaunched();

                    // The first-time flag picks the threshold. When it reads true, the gap must
                    // reach InactiveThrosholdFrequency. When false, it must reach
                    // FirstMessageFrequency, for example 7 days against a threshold of 7
                    // qualifies.
                    if (firstMessage && daysSince >= Constants.InactiveThrosholdFrequency)
                    {
                        var notification = GetNotification();
                        if (notification != null)
                        {
                            notificationToDisplay.Add(notification);
                        }
                    }
                    else if (!firstMessage && daysSince >= Constants.FirstMessageFrequency)
                    {
                        var notification = GetNotification();
                        if (notification != null)
                        {
                            notificationToDisplay.Add(notification);
                        }
                        // Written after the attempt whether or not a notification was built, so
                        // the next call takes the other branch only if WhetherFirstTimeLaunched
                        // reflects this value.
                        var registryAgent = new RegistryAgent();
                        registryAgent.SetRegistryValues(Constants.IsFirstTimeLaunched, "true");
                    }
                    else
                    {
                        Logger.Log(Logger.Level.Info, "Recommended Notifications : The days elapsed to display the Toast Notification ditn't reached the threshold");
                        infoStack.Append("The days elapsed to display the Toast Notification ditn't reached the threshold");
                    }
                }
                else
                {
                    Logger.Log(Logger.Level.Info, "Recommended Notifications : The check to displaty Toast Notifications is not successfull");
                    infoStack.Append("The check to displaty Toast Notifications is not successfull");
                }
            }
            catch (Exception ex)
            {
                // Unlike the other providers, the exception text is logged but not appended to
                // infoStack.
                Logger.Log(Logger.Level.Error, ex.Message);
            }
            finally
            {
                infoStack.PrintLogs();
                _inactiveUserProviderSemaphore.Release();
            }

            return notificationToDisplay;
        }

        /// <summary>
        /// Wraps GetNotifications and attaches the deferred bookkeeping. It returns null, with a
        /// log line, when no message is enabled.
        /// </summary>
        private Notification GetNotification()
        {
            var notificationInfo = GetNotifications();
            var notification = notificationInfo?.Item1;
            // The default type (0) appears only when notificationInfo is null, and that case
            // returns before the type is used.
            var notificationType = notificationInfo?.Item2 ?? default(EmbeddedNotificationsType);
            if (notification == null)
            {
                Logger.Log(Logger.Level.Info, "Recommended Notifications : None of the Notifications are enabled in IMController Subscription file to display");
                infoStack.Append("None of the Notifications are enabled in IMController Subscription file to display");
                return null;
            }

            // The lambda captures this instance and the chosen type. Counting happens when the
            // toast is queued, not when it is chosen, so a toast that never reaches the add-in
            // does not raise its count.
            notification.Queued = () => this.IncrementDisplayCount(notificationType);

            return notification;
        }

        /// <summary>
        /// Raises the count stored under the enum name, which matches the Id read in
        /// GetNotifications, then stamps the current time in Constants.DateTimeFormat as the last
        /// app launch date.
        /// </summary>
        private void IncrementDisplayCount(EmbeddedNotificationsType notificationType)
        {
            _notificationSettingsAgent.IncrementDisplayCount(notificationType.ToString());

            var registryAgent = new RegistryAgent();
            registryAgent.SetRegistryValues(Constants.RegistryLastAppLaunchDate, DateTime.Now.ToString(Constants.DateTimeFormat));
        }
    }
}
