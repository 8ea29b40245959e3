/*
 * Offers two ways to fetch notifications: Handle calls RequestResponder's GetNotification, and
 * HandleEx calls GetNotificationEx. Both are synchronous, pass the payload unchanged and use
 * CancellationToken.None.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.NotificationCenter
{
    public class GetNotificationCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().GetNotification(payload, progressCallback, System.Threading.CancellationToken.None);
        }

        public static Response HandleEx(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().GetNotificationEx(payload, progressCallback, System.Threading.CancellationToken.None);
        }
    }
}
