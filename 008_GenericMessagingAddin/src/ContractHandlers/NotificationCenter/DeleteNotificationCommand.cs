/*
 * Offers two entry points for deleting a notification. Handle calls the synchronous
 * DeleteNotification. HandleEx calls the async Ex variant and blocks on .Result. Both pass the raw
 * payload and CancellationToken.None.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.NotificationCenter
{
    public class DeleteNotificationCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().DeleteNotification(payload, progressCallback, System.Threading.CancellationToken.None);
        }

        public static Response HandleEx(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().DeleteNotificationAsyncEx(payload, progressCallback, System.Threading.CancellationToken.None).Result;
        }
    }
}
