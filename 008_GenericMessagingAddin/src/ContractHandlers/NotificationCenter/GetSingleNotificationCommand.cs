/*
 * Fetches one notification by passing the payload to RequestResponder's synchronous
 * GetSingleNotification and returning its Response, with cancellation never requested.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.NotificationCenter
{
    public class GetSingleNotificationCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().GetSingleNotification(payload, progressCallback, System.Threading.CancellationToken.None);
        }
    }
}
