/*
 * Marks notifications as read through RequestResponder. Handle calls the synchronous
 * ReadNotification, while HandleEx calls ReadNotificationAsyncEx and blocks on .Result. Both pass
 * the payload with CancellationToken.None.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.NotificationCenter
{
    public class ReadNotificationCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().ReadNotification(payload, progressCallback, System.Threading.CancellationToken.None);
        }

        public static Response HandleEx(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().ReadNotificationAsyncEx(payload, progressCallback, System.Threading.CancellationToken.None).Result;
        }
    }
}
