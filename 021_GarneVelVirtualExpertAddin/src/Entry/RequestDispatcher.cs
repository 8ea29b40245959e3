/*
 * Routes a host request to a handler through two string lookups, first by contract name and then
 * by command name, in a static map built once on first use of the class. Each handler gets the raw
 * payload and the progress callback, and its Response is returned unchanged. Unknown pairs and
 * thrown exceptions become Notification responses that carry an error code instead.
 */
using GarneVel.VirtualExpertAddin.RemoteDesktopContract;
using GarneVel.VirtualExpertAddin.ContractHandlers.VPPContract;
using GarneVel.VirtualExpertAddin.ContractHandlers.UserSessionContract;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Collections.Generic;

namespace GarneVel.VirtualExpertAddin.Entry
{
    public static class RequestDispatcher
    {
        /// <summary>  
        /// Defines a delegate type that takes a string and returns a Response object.  
        /// </summary>  
        /// <param name="payload">The input string parameter.</param>  
        /// <param name="progressCallback">A callback that gets the progress events.</param>  
        /// <returns>A Response object.</returns>  
        public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both lookups use the default case-sensitive comparer, so VPPContract with
                // command collectdata falls through to the 404 reply.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return ContractHandlerMap[req.Contract][req.Command].Invoke(req.Payload, progressCallback);
                }
                else
                {
                    // Example: contract VPPContract with command Scan gives ErrorDesc
                    // "VPPContract-Scan is not supported" and ErrorCode 404.
                    return new Response
                    {
                        ErrorDesc = $"{req.Contract}-{req.Command} is not supported",
                        ErrorCode = 404,
                        Type = ResponseType.Notification
                    };
                }
            }
            catch (Exception e)
            {
                // Catches exceptions from handlers and from a null request alike; the HResult
                // becomes the error code, for example -2147467261 for a NullReferenceException.
                return new Response() { ErrorCode = e.HResult, ErrorDesc = e.Message, Type = ResponseType.Notification };
            }
        }

        /// <summary>
        /// Adding a command means adding an entry here, and its handler must match the
        /// CommandHandler signature. This one Dictionary instance is shared by every caller.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>
        {
            {
                "RemoteDesktopContract", new Dictionary<string, CommandHandler>
                {
                    { "StartSession", StartSessionCommand.Handle },
                    { "StopSession", StopSessionCommand.Handle },
                    { "GetCurrentSession", GetCurrentSessionCommand.Handle },
                }
            },
            {
                "VPPContract", new Dictionary<string, CommandHandler>
                {
                    { "CollectData", CollectDataCommand.Handle },
                }
            },
            {
                "UserSessionContract", new Dictionary<string, CommandHandler>
                {
                    { "InitiateSession", InitiateSessionCommand.Handle },
                    { "ReadSetting", ReadSettingCommand.Handle },
                    { "EndSession", SessionEndCommand.Handle },
                }
            },
        };
    }
}
