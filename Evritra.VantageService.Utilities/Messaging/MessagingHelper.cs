using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.VantageService.Utilities.Messaging
{
    /// <summary>
    /// Queues a message (a toast) with the messaging add-in through the service, which shows it
    /// later on the app's behalf.
    /// </summary>
    public static class MessagingHelper
    {
        /// <summary>
        /// True when the messaging add-in took the message; false when it refused it or the
        /// service could not be reached.
        /// </summary>
        public static bool QueueMessage(string messageId, Dictionary<string, string> substitutions, string associatedApp)
        {
            var payload = new
            {
                id = messageId,
                associatedApp,
                resources = substitutions?.Select(pair => new { key = pair.Key, value = pair.Value }).ToArray()
            };
            try
            {
                Response answer = new RpcClientWrapper().SendRequest("SystemManagement.Messaging", "Queue-Message", JsonConvert.SerializeObject(payload));
                // The add-in answers 0 also for a toast it refused; its payload's result tells which.
                return answer?.ErrorCode == 0 && (string)JObject.Parse(answer.Payload)["result"] == "Success";
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("QueueMessage failed: " + ex.Message);
                return false;
            }
        }
    }
}
