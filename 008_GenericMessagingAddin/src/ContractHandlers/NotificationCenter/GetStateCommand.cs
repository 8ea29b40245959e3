/*
 * Reads notification state through one of two synchronous RequestResponder methods. Handle uses
 * GetStateCommand and HandleEx uses GetStateCommandEx. Each forwards the payload unchanged and
 * cannot be cancelled.
 */
using System;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.NotificationCenter
{
    public class GetStateCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().GetStateCommand(payload, progressCallback, System.Threading.CancellationToken.None);
        }
        
        public static Response HandleEx(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().GetStateCommandEx(payload, progressCallback, System.Threading.CancellationToken.None);
        }
    }
}
