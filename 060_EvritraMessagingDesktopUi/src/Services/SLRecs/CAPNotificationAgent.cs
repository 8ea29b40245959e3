using System;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Messaging.Desktop.Agent.Model;
using Evritra.Modern.CoreTypes.Contracts.Messaging.v2;
using Evritra.Modern.CoreTypes.Contracts.Messaging.v2.Commands;
using Evritra.Modern.CoreTypes.Utilities;
using Evritra.Modern.ImController.ImClient;
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.ImController.ImClient.Services;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.Messaging.Desktop.Ui.Services.SLRecs
{
  public class CAPNotificationAgent
  {
    private static CAPNotificationAgent _instance;
    public CAPNotificationAgent()
    {
    }
    
    public static CAPNotificationAgent GetInstance()
    {
      return _instance ?? (_instance = new CAPNotificationAgent());
    }

    public async Task<bool> InvokePluginAsync(DesktopResult result, string notificationId)
    {
      var wasSuccessful = false;
      
      try
      {
        // A null result, or a blank plugin name or notification ID, returns false without sending
        // anything.
        if (result != null && !string.IsNullOrWhiteSpace(result.EventPlugin) &&
          (!string.IsNullOrWhiteSpace(notificationId)))
        {
          var actionCommandParameter = Serializer.Serialize(new NotificationAction
          {
            PluginName = result.EventPlugin,
            NotificationID = notificationId,
            NotificationArguments = result.EventParamForPlugin
          });

          var contractRequest = new ContractRequest
          {
            PluginName = result.EventPlugin,
            Name = ContractConstants.Get.ContractName,
            Command = new ContractCommandRequest
            {
              Name = ContractConstants.Get.CommandNameReceiveMessageAction,
              Parameter = actionCommandParameter,
              RequestType = string.Empty
            }
          };

          var requestAgent = new BrokerRequestAgent();

          using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
          {
            // Waits at most ten seconds before cancelling. No response callback is passed.
            await requestAgent.MakeRequestAsync(contractRequest, (Func<BrokerResponseTask, bool>)null, cts.Token);
          }

          // Reached only if the request completed without throwing. The broker's response is not
          // inspected.
          wasSuccessful = true;
        }
      }
      catch (Exception ex)
      {
        // Any exception can only come from inside the guarded block, where result is non-null, so
        // reading its fields here is fine. The failure is logged and false is returned.
        Logger.Log(ex, $"InvokePlugin: error invoking plugin {result.EventPlugin} with param {result.EventParamForPlugin} for notification ID {notificationId}");
      }

      return wasSuccessful;
    }
  }
}
