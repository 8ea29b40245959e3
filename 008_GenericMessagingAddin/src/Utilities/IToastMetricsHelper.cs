/*
 * Contract for sending toast metrics. It covers display results from either ModernToast or
 * WindowsNotificationAgent, click metrics in two forms, turning a close reason into result
 * details, and a per-message check for enhanced action arguments.
 */
using System;
using System.Threading.Tasks;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services;
using GenericMessagingAddin.Services.Evaluation;
using GenericMessagingAddin.Services.Repositories.Messages;
using GenericMessagingAddin.Visualization.WindowsNotifications;
using Evritra.Modern.Notifications.Toast;

namespace GenericMessagingAddin.Utilities
{
    public interface IToastMetricsHelper
    {
        Task SendMessageDisplayResultMetrics(Message message, ModernToast.ToastResult toastResult, bool needSendAddNotificationMetrics = false, bool isReminderToast = false);
        Task SendMessageDisplayResultMetrics(Message message, WindowsNotificationAgent.ModernDisplayResult toastResult, bool needSendAddNotification = false);
        /// <summary>
        /// toastResult is passed by ref, so the details taken from closeReason are written into the
        /// caller's own ModernDisplayResult.
        /// </summary>
        void SetResultDetailsFromCloseReason(MessageCloseReason closeReason, ref WindowsNotificationAgent.ModernDisplayResult toastResult, bool isReminderToast = false);
        void SendMessageClickedMetrics(Message message, MessageCloseReason closeReason, WindowsNotificationAgent.ModernDisplayResult toastResult);
        void SendMessageClickedMetrics(Message message, string option, string clickArea, string showLocation);

        bool IsEnhanceActionArgumentEnabled(Guid msgId);
    }
}
