/*
 * Routes a toast reply event by turning the JSON in EventArgs into a NotificationAction. Replies
 * to the two metrics toasts from MetricsToastResponder are handled here and go no further; every
 * other reply goes to SurveyToastAgent and then, as the original event, to
 * UsageReminderRequestResponder. Agreeing to a metrics toast turns the matching setting on, and
 * any other choice changes nothing.
 */
using System;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using GenericMessagingAddin.PayloadTypes.Messaging;
using UsageReminder.Services;
using UsageReminder.Utilities;

namespace UsageReminder
{
    public class NotificationResponderAgent
    {
        /// <summary>
        /// One responder instance serves every event this agent handles.
        /// </summary>
        private readonly UsageReminderRequestResponder _usageRequestResponder = new UsageReminderRequestResponder();

        public async Task HandleNotificationAsync(Event @event)
        {
            // A null event, or EventArgs that are null, empty or whitespace, throws before any
            // parsing.
            if (string.IsNullOrWhiteSpace(@event?.EventArgs))
                throw new ArgumentNullException($"{nameof(NotificationResponderAgent)}: InvalidArgs for HandleNotificationAsync");

            NotificationAction message = SerializeUtil.Serialization<NotificationAction>.FromJson(@event.EventArgs);
            // When the JSON yields null, no routing happens, but the event still reaches
            // LaunchMsgActionAsync below.
            if (message != null)
            {
                Logger.Log(Logger.Level.DEBUG, $"Notification received. NotificationId: {message.NotificationID}, Argument: {message.NotificationArguments}");

                // Ids are compared without regard to case, so a lower-case id in the reply still
                // matches.
                if (MetricsToastResponder.VantageMetricsToastMsgId.Equals(message.NotificationID, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Returns void and runs synchronously, so there is nothing to await.
                    HandleVantageMetricsNotificationAsync(message);
                    // Returning here skips LaunchMsgActionAsync for metrics replies.
                    return;
                }
                else if (MetricsToastResponder.DeviceMetricsToastMsgId.Equals(message.NotificationID, StringComparison.InvariantCultureIgnoreCase))
                {
                    await HandleDeviceMetricsNotificationAsync(message);
                    return;
                }
                else
                {
                    var responder = new SurveyToastAgent();
                    responder.OnReceiveMessageAction(message);
                }
            }

            // Reached for non-metrics replies and for events whose JSON gave null.
            await _usageRequestResponder.LaunchMsgActionAsync(@event);
        }

        private void HandleVantageMetricsNotificationAsync(NotificationAction notification)
        {
            // Agreement is a case-insensitive substring search for choice=agree anywhere in the
            // arguments, so "action=x&choice=AGREE" counts; null arguments or no match leave the
            // setting unchanged.
            if (notification?.NotificationArguments != null && notification.NotificationArguments.IndexOf("choice=agree", StringComparison.OrdinalIgnoreCase) != -1)
            {
                Logger.Log(Logger.Level.DEBUG, $"{nameof(HandleVantageMetricsNotificationAsync)}: Agree button clicked for vantage metrics toast.");
                var registryAgent = new VantageMetricsRegistryAgent();
                // Writes "1" through VantageMetricsRegistryAgent.
                registryAgent.SetRegistryValue("1");
            }
        }

        private async Task HandleDeviceMetricsNotificationAsync(NotificationAction notification)
        {
            // Uses the same agreement test as the vantage handler, then sets the device metrics
            // state to StateOn.
            if (notification?.NotificationArguments != null && notification.NotificationArguments.IndexOf("choice=agree", StringComparison.OrdinalIgnoreCase) != -1)
            {
                Logger.Log(Logger.Level.DEBUG, $"{nameof(HandleVantageMetricsNotificationAsync)}: Agree button clicked for device metrics toast.");
                
                var deviceMetricsAgent = new DeviceMetricsAgent();
                await deviceMetricsAgent.SetDeviceMetricsStateAsync(DeviceMetricsAgent.StateOn);
            }
        }
    }
}
