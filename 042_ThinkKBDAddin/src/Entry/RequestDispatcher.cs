/*
 * Routes each incoming request to a handler by looking up its contract name and then its command
 * name in a static two-level map, logging start and end times around the call. HandleRequest
 * copies a non-empty request ClientId into the static clientID before invoking the handler.
 * DialogInvoker later passes that value to the application selector, so the most recent request
 * carrying a client ID sets it for the whole process. Unknown contract/command pairs yield a 404
 * Invalid response. Exceptions from the lookup or the handler become Invalid responses carrying
 * the exception's HResult and message.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using ThinkKBDAddin.ContractHandlers;
using KBDManagerHandler = ThinkKBDAddin.ContractHandlers.KBDManagerHandler;
using QuickCleanHandler = ThinkKBDAddin.ContractHandlers.QuickCleanHandler;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.PayloadTypes.QuickClean;
using System;
using System.Collections.Generic;

namespace ThinkKBDAddin.Entry
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Every map entry is a static Handle method with this shape. It receives the raw payload
        /// string and an optional progress callback, and returns the final Response.
        /// </summary>
        public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);

        /// <summary>
        /// Holds "Commercial" until a request supplies a non-empty ClientId. After that it keeps
        /// the last value received.
        /// </summary>
        public static string clientID = "Commercial";

        /// <summary>
        /// The outer key is the contract name and the inner key is the command name. A new command
        /// is registered by adding an entry under its contract. The initializers use Add, so a
        /// duplicate key throws when the class is first initialised.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>
            {
                {
                    KBDManagerContractConstants.Get.ContractName,
                    new Dictionary<string, CommandHandler>
                    {
                        {
                            KBDManagerContractConstants.Get.CommandNameGetCapabilities,
                            KBDManagerHandler.GetKBDCapability.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameGetKBDManagerSettings,
                            KBDManagerHandler.GetKBDManagerSettings.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameSetKBDManagerSettings,
                            KBDManagerHandler.SetKBDManagerSettings.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameSetKBDManagerSettingsLong,
                            KBDManagerHandler.SetKBDManagerSettingsLong.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameDeleteUserDefinedKeyApplication,
                            KBDManagerHandler.DeleteUserDefinedKeyApplication.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameRestartMachine,
                            KBDManagerHandler.RestartMachine.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameInitialize,
                            KBDManagerHandler.Initialize.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameStartSpecialKeyMonitor,
                            KBDManagerHandler.StartSpecialKeyMonitor.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameEndSpecialKeyMonitor,
                            KBDManagerHandler.EndSpecialKeyMonitor.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNamePrivacyGetCapabilities,
                            KBDManagerHandler.GetPrivacyGuardCapability.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameGetPrivacyGuardSettings,
                            KBDManagerHandler.GetPrivacyGuardSettings.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameSetPrivacyGuardSettings,
                            KBDManagerHandler.SetPrivacyGuardSettings.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameGetHotkeyVOIPSettings,
                            KBDManagerHandler.GetHotkeyVOIPSettings.Handle
                        },
                        {
                            KBDManagerContractConstants.Get.CommandNameSetHotkeyVOIPSettings,
                            KBDManagerHandler.SetHotkeyVOIPSettings.Handle
                        },
                        { KBDManagerContractConstants.Get.CommandNameGetF4MuteKeyCapability,
                            KBDManagerHandler.GetF4MuteKeyCapability.Handle
                        },
                        { KBDManagerContractConstants.Get.CommandNameGetF4MuteKeyStatus,
                            KBDManagerHandler.GetF4MuteKeyStatus.Handle
                        },
                        { KBDManagerContractConstants.Get.CommandNameSetF4MuteKeyStatus,
                            KBDManagerHandler.SetF4MuteKeyStatus.Handle
                        },
                    }
                },
                {
                    QuickCleanConstants.Get.ContractName,
                    new Dictionary<string, CommandHandler>
                    {
                        {
                            QuickCleanConstants.Get.CommandName_GetLockState,
                            QuickCleanHandler.GetLockState.Handle
                        },
                        {
                            QuickCleanConstants.Get.CommandName_GetTimeRemaining,
                            QuickCleanHandler.GetTimeRemaining.Handle
                        },
                        {
                            QuickCleanConstants.Get.CommandName_SetLockTime,
                            QuickCleanHandler.SetLockTime.Handle
                        },
                        {
                            QuickCleanConstants.Get.CommandName_GetIsSupport,
                            QuickCleanHandler.GetIsSupport.Handle
                        }
                    }
                },
            };

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                Logger.Info(req.Command + "!Debug!StartTime:" + DateTime.Now.ToString());
                // Both levels are checked before indexing, so an unknown pair gets a response
                // instead of KeyNotFoundException. A null Contract or Command makes ContainsKey
                // throw, which the catch turns into an Invalid response.
                if (ContractHandlerMap.ContainsKey(req.Contract) &&
                    ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // The ID is stored before the handler runs, so the handler and anything it
                    // calls see this request's client ID.
                    if (!string.IsNullOrEmpty(req.ClientId))
                    {
                        clientID = req.ClientId;
                    }

                    // The handler's Response is returned unchanged, and the progress callback is
                    // forwarded as given.
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                else
                {
                    // For contract "X" and command "Y", the description reads "X-Y is not
                    // supported".
                    return new Response
                    {
                        ErrorDesc = $"{req.Contract}-{req.Command} is not supported",
                        ErrorCode = 404,
                        Type = ResponseType.Invalid
                    };
                }
            }
            catch (Exception ex)
            {
                Logger.Info(req.Command + "ExceptionEndTime:" + DateTime.Now.ToString());
                // The exception's HResult becomes the error code, so callers get a negative code
                // here instead of 404.
                return new Response { ErrorCode = ex.HResult, ErrorDesc = ex.Message, Type = ResponseType.Invalid };
            }
            finally
            {
                // The finally block runs after every return path. A failed request therefore logs
                // both the exception line and this end line.
                Logger.Info(req.Command + "EndTime:" + DateTime.Now.ToString());
            }
        }
    }
}
