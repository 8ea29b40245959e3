/*
 * Passes the payload for the OOBE quiet-period toast-limit query straight to a synchronous
 * RequestResponder method and returns its Response unchanged and uncancellable.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.Messaging
{
    public class GetOobeQuietPeriodToastLimitStateCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().GetOobeQuietPeriodToastLimitState(payload, progressCallback, System.Threading.CancellationToken.None);
        }
    }
}
