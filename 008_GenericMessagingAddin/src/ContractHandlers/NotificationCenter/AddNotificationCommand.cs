/*
 * Adds a notification by passing the payload to RequestResponder's synchronous AddNotification and
 * returning its Response unchanged, with no cancellation available.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.NotificationCenter
{
    public class AddNotificationCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().AddNotification(payload, progressCallback, System.Threading.CancellationToken.None);
        }
    }
}
