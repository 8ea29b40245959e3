/*
 * Takes the whole Request instead of only the payload, so the caller's process id reaches
 * PopupMessageAsync with the payload; it blocks on .Result.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace GenericMessagingAddin.ContractHandlers.Messaging
{
    public class PopupMessageComand
    {
        public static Response Handle(Request request, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().PopupMessageAsync(request.CallerPid, request.Payload, progressCallback).Result;
        }
    }
}
