using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Messaging;

namespace Rendavan.Engine
{
    /// <summary>
    /// Toasts of the update engine, queued through the messaging add-in.
    /// </summary>
    public static class NotificationManager
    {
        public const string InstallCompleteMessageId = "SystemUpdate.UpdatesInstalled";

        public const string AssociatedApp = "Evritra Vantage";

        public static bool PopupToastMessageAfterInstall()
        {
            bool queued = MessagingHelper.QueueMessage(InstallCompleteMessageId, new Dictionary<string, string>(), AssociatedApp);
            LogUtil.Logger.Info("toast after install queued: " + queued);
            return queued;
        }
    }
}
