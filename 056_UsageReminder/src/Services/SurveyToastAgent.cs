using System;
using GenericMessagingAddin.PayloadTypes.Messaging;
using Evritra.VantageService.Utilities.LogUtil;
using UsageReminder.Model;
using UsageReminder.Utilities;

namespace UsageReminder.Services
{
    /// <summary>
    /// Sends the survey toast that the cloud setting describes (a SurveyInfo in JSON; its npsId is
    /// the toast's message id) every Days days until the user acts on it. Send and answer times
    /// are kept by SurveyRegistryAgent.
    /// </summary>
    public class SurveyToastAgent
    {
        public const string SurveySettingKey = "TalviRio.Notifications.Survey";
        private const string AnsweredSuffix = ".Answered";
        private readonly SurveyRegistryAgent _registryAgent = new SurveyRegistryAgent();

        /// <summary>
        /// True when the survey toast was queued.
        /// </summary>
        public bool SendNotification()
        {
            string setting = AddinSettingsAgent.GetSettings(SurveySettingKey);
            SurveyInfo survey = string.IsNullOrEmpty(setting) ? null : SurveyInfo.FromJson(setting);
            if (string.IsNullOrEmpty(survey?.NpsId))
            {
                Logger.Log(Logger.Level.Info, "Survey: no survey is set");
                return false;
            }

            if (_registryAgent.GetSendTime(survey.NpsId + AnsweredSuffix) != null)
            {
                Logger.Log(Logger.Level.Info, "Survey: " + survey.NpsId + " is answered already");
                return false;
            }

            DateTime? lastSent = _registryAgent.GetSendTime(survey.NpsId);
            if (lastSent != null && (DateTime.Now - lastSent.Value).TotalDays < survey.Days)
            {
                Logger.Log(Logger.Level.Info, "Survey: " + survey.NpsId + " was sent less than " + survey.Days + " days ago");
                return false;
            }

            bool sent = ToastMessageSender.SendNotification(new Notification { Id = survey.NpsId });
            if (sent)
            {
                _registryAgent.SetSendTime(survey.NpsId, DateTime.Now);
            }
            return sent;
        }

        /// <summary>
        /// An action on a survey toast that was sent marks the survey answered; others are not
        /// for this agent and give false.
        /// </summary>
        public bool OnReceiveMessageAction(NotificationAction action)
        {
            if (string.IsNullOrEmpty(action?.NotificationID) || _registryAgent.GetSendTime(action.NotificationID) == null)
            {
                return false;
            }

            Logger.Log(Logger.Level.Info, "Survey: action on " + action.NotificationID + ": " + action.NotificationArguments);
            return _registryAgent.SetSendTime(action.NotificationID + AnsweredSuffix, DateTime.Now);
        }
    }
}
