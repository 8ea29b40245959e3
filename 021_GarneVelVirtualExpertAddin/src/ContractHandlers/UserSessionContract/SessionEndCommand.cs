/*
 * Ends the user session by having TokenManager remove its stored token. The reply reports Success
 * or Unknown from the boolean result.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities;
using GarneVel.VirtualExpertAddin.Common;
using GarneVel.VirtualExpertAddin.Utils;
using System;

namespace GarneVel.VirtualExpertAddin.ContractHandlers.UserSessionContract
{
    public static class SessionEndCommand
    {
        public static Response Handle(string payload, Action<Response> callback = null)
        {
            LogUtil.Logger.Trace("SessionEndCommand handle()");

            // An empty base URI is passed because the handler only removes the token and does not
            // read the stored URI.
            var tokenManager = new TokenManager("");
            bool success = tokenManager.RemoveToken();

            // No ErrorDesc is set here. A false result from RemoveToken maps to Unknown with the
            // payload "Failed".
            return new Response
                    {
                        ErrorCode = success ? (int)ErrorCode.Success : (int)ErrorCode.Unknown,
                        Payload = success ? "Success" : "Failed",
                        Type = ResponseType.complete
                    };
        }
    }
}
