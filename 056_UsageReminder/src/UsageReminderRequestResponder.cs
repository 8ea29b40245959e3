/*
 * Routes daily events and notification actions for the usage reminder module. The daily event goes
 * to NotificationManager. An action event is parsed as a NotificationAction, and if its ID is one
 * of the toolbar or privacy notifications listed here, it is handed to VantageToolbarToastAgent on
 * a thread-pool thread. Other actions are only logged.
 */
using GenericMessagingAddin.PayloadTypes.Messaging;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.TelemetryClient;
using System;
using System.Threading.Tasks;
using UsageReminder.Services;

namespace UsageReminder
{
    public class UsageReminderRequestResponder
    {
        public readonly NotificationManager _notificationManager;
        private readonly VantageToolbarToastAgent _vantageToolbarToastAgent;

        public UsageReminderRequestResponder()
        {
            _notificationManager = new NotificationManager();
            _vantageToolbarToastAgent = new VantageToolbarToastAgent();
        }

        public async Task RespondToDailyEventAsync()
        {
            await _notificationManager.GetNotificationsToDisplayAsync();
        }

        public async Task LaunchMsgActionAsync(Event @event)
        {

            if (IsMessageForVttModule(@event))
            {
                // The handler's bool result is discarded; the awaited task completes once handling
                // has finished or has failed and been logged.
                await Task.Run(() =>
                {
                    HandleReceiveMessageFromVantageToolbarToast(@event);
                });
            }
            else
            {
                Logger.Log(Logger.Level.Info, "LaunchMsgActionAsync error: not IsMessageForVttModule");
            }

        }

        #region VTT

        /// <summary>
        /// An exception from the agent, such as a failed registry write or file launch, is logged
        /// as a warning here and becomes false, so it does not reach LaunchMsgActionAsync.
        /// </summary>
        private bool HandleReceiveMessageFromVantageToolbarToast(Event @event)
        {
            try
            {
                if (null != _vantageToolbarToastAgent)
                {
                    return _vantageToolbarToastAgent.HandleReceiveMessageFromVantageToolbarToast(@event);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Warn, "VTT 2 - Exception occured in HandleReceiveMessageFromVantageToolbarToast: " + ex.Message);
            }
            return false;
        }
        

        /// <summary>
        /// For VTT and privacy msg
        /// </summary>
        private bool IsMessageForVttModule(Event @event)
        {
            if (null == @event)
            {
                return false;
            }
            // The event arguments are JSON. A null result, like a null event, means the action is
            // not for this module.
            var receivedData = SerializeUtil.Serialization<NotificationAction>.FromJson(@event.EventArgs);
            if (null == receivedData)
            {
                return false;
            }
            // IDs are compared case-insensitively. The first three match the toolbar toast IDs in
            // VantageToolbarToastAgent and the last four match its privacy IDs, so the two lists
            // must change together.
            if (string.Equals(receivedData.NotificationID, "B5E6ED0C-3AE8-4435-B6F1-596F946450B6", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(receivedData.NotificationID, "529387D9-83A2-418E-90A7-3FBBF6E0A12D", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(receivedData.NotificationID, "7CC4E9F6-3753-5150-969D-242F57861FE6", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(receivedData.NotificationID, "D971231A-2525-45DB-8372-5A2AFFD024E3", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(receivedData.NotificationID, "863A8C52-30EB-4BEA-8B40-5DBCD354FDFA", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(receivedData.NotificationID, "97501F0D-DE1C-4274-B518-E8D745C193C9", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(receivedData.NotificationID, "29E9679E-5147-46FD-9C45-A7A52ECCAC34", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
