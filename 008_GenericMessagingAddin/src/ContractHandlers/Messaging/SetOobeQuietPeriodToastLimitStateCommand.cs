/*
 * Passes the payload that updates the OOBE quiet-period toast-limit state to a synchronous
 * RequestResponder method and returns its Response as is, with no cancellation.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.Messaging
{
    public class SetOobeQuietPeriodToastLimitStateCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().SetOobeQuietPeriodToastLimitState(payload, progressCallback, System.Threading.CancellationToken.None);
        }
    }
}
