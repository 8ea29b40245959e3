/*
 * Sets notification state through RequestResponder's async methods. Handle uses
 * SetStateCommandAsync and HandleEx uses SetStateCommandAsyncEx. Both block on .Result, so callers
 * wait for the finished Response, and neither can be cancelled.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.NotificationCenter
{
    public class SetStateCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().SetStateCommandAsync(payload, progressCallback, System.Threading.CancellationToken.None).Result;
        }

        public static Response HandleEx(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().SetStateCommandAsyncEx(payload, progressCallback, System.Threading.CancellationToken.None).Result;
        }
    }
}
