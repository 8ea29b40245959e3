/*
 * Serves the set-messaging-preference call by passing the payload to SetMessagingPreferenceAsync
 * and blocking on .Result for the Response, with CancellationToken.None so it cannot be cancelled.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.Messaging
{
    public class SetMessagingPreferenceCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().SetMessagingPreferenceAsync(payload, progressCallback, System.Threading.CancellationToken.None).Result;
        }
    }
}
