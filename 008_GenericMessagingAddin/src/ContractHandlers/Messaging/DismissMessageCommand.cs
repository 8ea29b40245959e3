/*
 * Forwards the dismiss-message payload to RequestResponder's synchronous DismissMessage and
 * returns its Response, passing CancellationToken.None so the call cannot be cancelled.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.Messaging
{
    public class DismissMessageCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().DismissMessage(payload, progressCallback, System.Threading.CancellationToken.None);
        }
    }
}
