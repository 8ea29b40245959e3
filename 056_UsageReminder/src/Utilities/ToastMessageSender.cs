using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Messaging;
using UsageReminder.Model;

namespace UsageReminder.Utilities
{
    /// <summary>
    /// Queues a notification as a toast with the messaging add-in, on the companion app's behalf.
    /// </summary>
    public static class ToastMessageSender
    {
        private const string AssociatedApp = "E046963F.EvritraCompanion_k1h2ywk1493x8";

        /// <summary>
        /// True when the messaging add-in took the toast.
        /// </summary>
        public static bool SendNotification(Notification notification)
        {
            bool queued = MessagingHelper.QueueMessage(notification.Id, notification.Resources, AssociatedApp);
            Logger.Log(Logger.Level.Info, $"ToastMessageSender: message {notification.Id} queued: {queued}");
            if (queued)
            {
                notification.Queued?.Invoke();
            }
            return queued;
        }
    }
}
