using System;
using System.Globalization;
using System.IO;
using Evritra.VantageService.Utilities.LogUtil;
using UsageReminder.Model;

namespace UsageReminder.Services
{
    /// <summary>
    /// Decides which privacy reminder is due. Each is shown once while the companion app is
    /// installed; one the user put off ("remind later", counted by VantageToolbarToastAgent) is
    /// shown again when RemindLaterDays have passed since it was last shown. The score reminder is
    /// due only while no privacy scan result exists.
    /// </summary>
    public class PrivacyAgent
    {
        private const int RemindLaterDays = 7;
        private readonly InformationStack _infoStack;
        private readonly PrivacyRegistryAgent _registryAgent = new PrivacyRegistryAgent();

        public PrivacyAgent(InformationStack infoStack)
        {
            _infoStack = infoStack;
        }

        public bool ShouldCalculateScoreRun()
        {
            string scanFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Constants.PrivacyScanFile);
            return !File.Exists(scanFile) && IsDue(Constants.PrivacyCalculateNotifiedDate, Constants.PrivacyCalculateReminderLaterCount);
        }

        public bool ShouldTakeControlRun()
        {
            return IsDue(Constants.PrivacyTakingControlNotifiedDate, null);
        }

        public bool ShouldBreachAccountRun()
        {
            return IsDue(Constants.PrivacyBreachAccountNotifiedDate, Constants.PrivacyBreachReminderLaterCount);
        }

        public bool ShouldTrackingToolRun()
        {
            return IsDue(Constants.PrivacyTrackingToolNotifiedDate, Constants.PrivacyTrackerReminderLaterCount);
        }

        public bool ShouldPasswordRun()
        {
            return IsDue(Constants.PrivacyPasswordNotifiedDate, Constants.PrivacyPasswordReminderLaterCount);
        }

        /// <summary>
        /// Once its toast is queued, the reminder is recorded as shown now and its remind-later
        /// request is taken up. Null for an id that is no privacy reminder.
        /// </summary>
        public Notification GetNotifications(string notificationId)
        {
            string dateKey, countKey;
            switch (notificationId)
            {
                case Constants.PrivacyCalculateScoreMessageID: dateKey = Constants.PrivacyCalculateNotifiedDate; countKey = Constants.PrivacyCalculateReminderLaterCount; break;
                case Constants.PrivacyTakingControlMessageID: dateKey = Constants.PrivacyTakingControlNotifiedDate; countKey = null; break;
                case Constants.PrivacyBreachAccountMessageID: dateKey = Constants.PrivacyBreachAccountNotifiedDate; countKey = Constants.PrivacyBreachReminderLaterCount; break;
                case Constants.PrivacyTrackingToolMessageID: dateKey = Constants.PrivacyTrackingToolNotifiedDate; countKey = Constants.PrivacyTrackerReminderLaterCount; break;
                case Constants.PrivacyPasswordMessageID: dateKey = Constants.PrivacyPasswordNotifiedDate; countKey = Constants.PrivacyPasswordReminderLaterCount; break;
                default: return null;
            }

            Action queued = () =>
            {
                _registryAgent.SetRegistryValues(dateKey, DateTime.Now.ToString(Constants.DateTimeFormat, CultureInfo.InvariantCulture));
                if (countKey != null)
                {
                    _registryAgent.SetRegistryValues(countKey, "0");
                }
            };
            _infoStack.Append("Privacy notification " + notificationId + " is shown");
            return new Notification { Id = notificationId, Queued = queued };
        }

        private bool IsDue(string dateKey, string countKey)
        {
            if (!Directory.Exists(Constants.AppLocalState))
            {
                _infoStack.Append("LocalState folder is not found, i.e., Companion is not installed");
                return false;
            }

            string notified = _registryAgent.GetRegistryValue(dateKey);
            if (string.IsNullOrEmpty(notified))
            {
                return true;
            }

            string count = countKey == null ? string.Empty : _registryAgent.GetRegistryValue(countKey);
            if (string.IsNullOrEmpty(count) || count == "0")
            {
                return false;
            }

            DateTime.TryParseExact(notified, Constants.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime notifiedDate);
            bool due = (DateTime.Now - notifiedDate).TotalDays >= RemindLaterDays;
            Logger.Log(Logger.Level.Debug, $"Privacy: {dateKey} {notified}, remind later {count}, due {due}");
            return due;
        }
    }
}
