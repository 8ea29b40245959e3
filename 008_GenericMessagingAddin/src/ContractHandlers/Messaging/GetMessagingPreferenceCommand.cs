/*
 * Serves the get-messaging-preference call by passing the payload to GetMessagingPreferenceAsync
 * and blocking on .Result until the Response is ready, with no cancellation possible.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.Messaging
{
    public class GetMessagingPreferenceCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().GetMessagingPreferenceAsync(payload, progressCallback, System.Threading.CancellationToken.None).Result;
        }
    }
}
