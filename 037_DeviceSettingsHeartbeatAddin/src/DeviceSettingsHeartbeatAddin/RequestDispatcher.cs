/*
 * Routes an incoming request to a handler chosen first by its Contract and then by its Command,
 * using the static ContractHandlerMap. A matching handler receives the payload and the optional
 * progress callback, and its Response is returned unchanged. An unknown pair yields a 404 Result,
 * and any exception becomes a Result carrying the exception's HResult and message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;

namespace DeviceSettingsHeartbeatAddin
{
    [ExcludeFromCodeCoverage]
    public static class RequestDispatcher
    {
        /// <summary>
        /// Handlers return their final Response and may report intermediate ones through
        /// progressCallback, which is null when the caller passes none.
        /// </summary>
        public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);

        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>()
            {
                { "DeviceSettingsHeartbeat.FileAssistantTag", new Dictionary<string, CommandHandler>
                    {
                        {"Enable-FileAssistantTag", Entry.FileAssistantTag.EnableFileAssitantTagHandler },
                        {"Delete-FileAssistantTag", Entry.FileAssistantTag.DeleteFileAssitantTagHandler }
                    }
                }
            };

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both lookups must succeed, so a known contract with an unknown command gets the
                // same 404 reply as an unknown contract. A null Contract makes ContainsKey throw,
                // and the catch below turns that into an error Response.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                else
                {
                    return new Response
                    {
                        ErrorDesc = $"{req.Contract}-{req.Command} is not supported",
                        ErrorCode = 404,
                        Type = ResponseType.Result
                    };
                }
            }
            catch (Exception ex)
            {
                // An exception response has Type Result, as the 404 has.
                return new Response
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.Message,
                    Type = ResponseType.Result
                };
            }
        }
    }
}
