using Evritra.VantageService.Utilities;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging;
using GenericMessagingAddin.Shared.Utilities;
using GenericMessagingAddin.Utilities;
using Newtonsoft.Json;

namespace SLRecs
{
    /// <summary>
    /// Tells the companion app plugin what the user did with the SLRecs pop-up (continue, finish,
    /// close, or a display error). Every answer but "continue" ends the pop-up, so the SLRecs pop-up
    /// is no longer queued.
    /// </summary>
    public class SLRecsNotificationResponder
    {
        public const string PluginName = "EvritraCompanionAppPlugin";

        public void ReceiveNotification(string action, string result)
        {
            LogUtil.Logger.Info($"SLRecsNotificationResponder: {action} {result}");
            if (action != "continue")
            {
                AddinLifetimeManager.HasSLRecsPopupInQueue = false;
            }
            var payload = JsonConvert.SerializeObject(new { Action = action, Result = result });
            new ImcRequestAgent().MakeRequest(PluginName, ContractConstants.Get.ContractName,
                ContractConstants.Get.CommandNameReceiveMessageAction, payload);
        }
    }
}
