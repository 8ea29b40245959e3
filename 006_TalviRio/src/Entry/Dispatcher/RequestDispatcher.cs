/*
 * Routes a request to a handler by looking up its contract name and then its command name in a
 * two-level table. The handler's result, a not-found answer or any failure is returned as a
 * Response. The contracts cover support documents, the startup auto-launch toggle and desktop app
 * launching.
 */
using TalviRio.ContractHandlers.AppLauncher;
using TalviRio.ContractHandlers.AutoLaunch;
using TalviRio.ContractHandlers.SupportDocuments;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Collections.Generic;
using System.Net;

namespace TalviRio.Entry.Dispatcher
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// The outer key is the contract and the inner key the command; both use the default
        /// ordinal, case-sensitive comparer. Each CommandHandler receives the request payload and
        /// the progress callback and returns the response. A new command needs an entry here to be
        /// reachable.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>
        {
            {
                "SystemInformation.SupportDocuments", new Dictionary<string, CommandHandler>
                {
                    {"Get-SupportDocuments", new CommandHandler(GetSupportDocumentsCommand.Handle)},
                    {"Launch-SupportDocument", new CommandHandler(LaunchSupportDocumentCommand.Handle)},
                }
            },
            {
              "Feature.AutoLaunch", new Dictionary<string, CommandHandler>
                {
                    {"Set-StartupAutoLaunchToggleStatus", new CommandHandler(SetStartupAutoLaunchToggleStatusCommand.Handle)},
                    {"Get-StartupAutoLaunchToggleStatus", new CommandHandler(GetStartupAutoLaunchToggleStatusCommand.Handle)},
                }
            },
            {
                "SystemUtilities.AppLauncher",    new Dictionary<string, CommandHandler>    {
                    {"Launch-DesktopApp", new CommandHandler(LaunchDesktopAppCommand.Handle)},
                }
            },
        };

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            // A null request, or a null contract or command, also ends in the catch below, because
            // dereferencing req or passing a null key to ContainsKey throws.
            try
            {
                // Both levels must match. For example, contract "Feature.AutoLaunch" with command
                // "Get-SupportDocuments" falls through to the not-found response.
                if (ContractHandlerMap.ContainsKey(req.Contract) &&
                            ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }

                // An unknown pair gives a terminal 404 whose text joins contract and command, e.g.
                // "Feature.AutoLaunch-Get-X is not supported".
                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = (int)HttpStatusCode.NotFound,
                    Type = ResponseType.Terminal
                };
            }
            catch (Exception e)
            {
                // Any handler exception becomes a terminal response carrying its HResult and
                // message, as the 404 is.
                return new Response
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message,
                    Type = ResponseType.Terminal
                };
            }
        }
    }
}
