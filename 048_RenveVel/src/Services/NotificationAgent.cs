using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Messaging;

namespace RenveVel.Services
{
    /// <summary>
    /// Queues the add-in's toasts with the messaging add-in, on behalf of the companion app; the
    /// toast's action comes back as the custom event PluginConstants.Get.CustomeMessageActionName.
    /// </summary>
    public class NotificationAgent : INotificationAgent
    {
        public void PopupGreenNetworkConnected(string networkName)
        {
            Popup(PluginConstants.Get.NotificationIDGreenNetworkConnected, networkName);
        }

        public void PopupYellowNetworkConnected(string networkName)
        {
            Popup(PluginConstants.Get.NotificationIDYellowNetworkConnected, networkName);
        }

        public void PopupRedNetworkConnected(string networkName)
        {
            Popup(PluginConstants.Get.NotificationIDRedNetworkConnected, networkName);
        }

        public void PopupPromoteToEnable2Notification(string networkName)
        {
            Popup(PluginConstants.Get.NotificationIDPromoteToEnable2, networkName);
        }

        public void PopupTurnedOffAlertNotification()
        {
            Popup(PluginConstants.Get.NotificationIDTurnedOffAlert, null);
        }

        private static void Popup(string notificationId, string networkName)
        {
            var substitutions = new Dictionary<string, string>();
            if (networkName != null)
            {
                substitutions["ssid"] = networkName;
            }
            bool queued = MessagingHelper.QueueMessage(notificationId, substitutions, PluginConstants.Get.VantageFamilyName);
            LogUtil.Logger.Info($"Popup notification {notificationId}, queued: {queued}");
        }
    }
}
