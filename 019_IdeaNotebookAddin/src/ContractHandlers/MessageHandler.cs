/*
 * Parses a notification event's JSON arguments into a NotificationAction and logs it. If its ID
 * matches one fixed value, the notification goes to HandleNightChargeToast, which enables battery
 * night charge mode when the toast's arguments carry the turn-on choice. Any exception is logged
 * at Info level and swallowed, so the caller never sees a failure.
 */
using Evritra.Modern.Contracts.BatteryManagement;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using IdeaNotebookAddin.PayloadTypes;
using System;

namespace IdeaNotebookAddin.ContractHandlers
{
    public static class MessageHandler
    {
        public static void HandleNotification(Event @event)
        {
            try
            {
                // Blank or whitespace-only arguments, and JSON that yields null, end the handling
                // silently with no log entry.
                if (string.IsNullOrWhiteSpace(@event.EventArgs)) return;
                var notification = Serialization<NotificationAction>.FromJson(@event.EventArgs);
                if (notification == null)
                {
                    return;
                }

                Logger.Info($"Notification received. NotificationId: {notification.NotificationID}, Argument: {notification.NotificationArguments}");
                // The ID match ignores case; any other ID is logged but otherwise ignored.
                if (notification.NotificationID.Equals("1301F598-07FD-5624-9FD0-18DE1C2B6BE6", StringComparison.InvariantCultureIgnoreCase))
                {
                    HandleNightChargeToast(notification);
                }
            }
            catch (Exception ex)
            {
                Logger.Info($"Notification handling failed: {ex}");
            }
        }

        public static void HandleNightChargeToast(NotificationAction notification)
        {
            if (notification?.NotificationArguments == null) return;
            // This is a case-insensitive substring test, so "Choice=TurnOn" anywhere in the
            // arguments counts; any other choice changes nothing.
            if (-1 != (notification.NotificationArguments.IndexOf("choice=turnOn", StringComparison.InvariantCultureIgnoreCase)))
            {
                var nightChargeRequest = new BatteryMgmtRequest
                {
                    BatteryNightChargeMode = BatteryNightChargeModeType.Enable,
                };

                 BatteryMgmtHandler.SetBatteryNightChargeMode(nightChargeRequest.ToJson());
            }
        }
    }
}
