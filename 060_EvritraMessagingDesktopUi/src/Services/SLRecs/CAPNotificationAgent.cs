/*
 * Sends a notification action to a named plugin and reports whether the request went through
 * without an exception. Callers obtain a shared instance from GetInstance and call
 * InvokePluginAsync with a result and a notification ID. The method packs the plugin name, ID and
 * arguments into a serialized NotificationAction and sends it on a worker thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Messaging.Desktop.Agent.Model;
using Evritra.VantageService.Utilities;
using GenericMessagingAddin.PayloadTypes.Messaging;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging;
using GenericMessagingAddin.Shared.Utilities;
using GenericMessagingAddin.Shared.Utilities.Services;

namespace Evritra.Messaging.Desktop.Ui.Services.SLRecs
{
  public class CAPNotificationAgent
  {
    /// <summary>
    /// Created on the first GetInstance call and returned on every later call.
    /// </summary>
    private static CAPNotificationAgent _instance;
    public CAPNotificationAgent()
    {
    }
    
    public static CAPNotificationAgent GetInstance()
    {
      return _instance ?? (_instance = new CAPNotificationAgent());
    }

    /// <summary>
    /// Returns true only when the guard passes and MakeRequest returns. It returns false for
    /// missing input or any exception.
    /// </summary>
    public async Task<bool> InvokePluginAsync(DesktopResult result, string notificationId)
    {
      var wasSuccessful = false;
      
      try
      {
        // A null result, a blank plugin name or a blank ID skips the request.
        if (result != null && !string.IsNullOrWhiteSpace(result.EventPlugin) &&
          (!string.IsNullOrWhiteSpace(notificationId)))
        {
          var actionCommandParameter = Serializer.Serialize(new NotificationAction
          {
            PluginName = result.EventPlugin,
            NotificationID = notificationId,
            NotificationArguments = result.EventParamForPlugin
          });

          // Sent through the add-in's plugin request agent (ImcRequestAgent).
          await Task.Run(() => new ImcRequestAgent().MakeRequest(result.EventPlugin, ContractConstants.Get.ContractName,
            ContractConstants.Get.CommandNameReceiveMessageAction, actionCommandParameter));

          // Reached only if the request completed without throwing. The plugin's answer is not
          // inspected.
          wasSuccessful = true;
        }
      }
      catch (Exception ex)
      {
        // Exceptions can only arise after the guard passes, so result is non-null when read here.
        LogUtil.Logger.Error($"InvokePlugin: error invoking plugin {result.EventPlugin} with param {result.EventParamForPlugin} for notification ID {notificationId}. ErrMsg: {ex.Message}");
      }

      return wasSuccessful;
    }
  }
}
