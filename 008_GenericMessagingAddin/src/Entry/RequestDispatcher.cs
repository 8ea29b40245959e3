/*
 * Routes each Request to a handler through a two-level lookup, first by contract name and then by
 * command name. There are two maps: one whose handlers take only the payload string, and one whose
 * handlers take the whole Request. The payload map is checked first, so a pair registered in both
 * maps goes to the payload handler. A pair not found in either map gets a JSON 404 response. Any
 * exception thrown synchronously during the call becomes a JSON error response instead of
 * propagating to the caller.
 */
using GenericMessagingAddin.ContractHandlers.Messaging;
using GenericMessagingAddin.ContractHandlers.NotificationCenter;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Collections.Generic;
using static GenericMessagingAddin.ContractHandlers.NotificationCenter.GetNotificationCommand;

namespace GenericMessagingAddin.Entry
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Signature for handlers that need only the request payload; matches the static Handle and
        /// HandleEx methods listed below.
        /// </summary>
        public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
        /// <summary>
        /// The outer key is the contract and the inner key is the command; both use the default
        /// string comparer, so matching is case-sensitive. Each Ex command name is a separate entry
        /// pointing to that command's HandleEx.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>
        {
            {
                "SystemManagement.Messaging",
                new Dictionary<string, CommandHandler>
                {
                    { "Queue-Message", QueueMessageCommand.Handle },
                    { "Trigger-Message", TriggerMessageCommand.Handle },
                    { "Dismiss-Message", DismissMessageCommand.Handle },
                    { "Forward-MessageInvocation", ForwardMessageInvocationCommand.Handle },
                    { "Get-MessagingPreference", GetMessagingPreferenceCommand.Handle },
                    { "Set-MessagingPreference", SetMessagingPreferenceCommand.Handle },
                    { "Get-OobeQuietPeriodToastLimitState", GetOobeQuietPeriodToastLimitStateCommand.Handle },
                    { "Set-OobeQuietPeriodToastLimitState", SetOobeQuietPeriodToastLimitStateCommand.Handle }
                }
            },
            {
                "NotificationCenter",
                new Dictionary<string, CommandHandler>
                {
                    { "Get-Notifications", GetNotificationCommand.Handle },
                    { "Read-Notifications", ReadNotificationCommand.Handle },
                    { "Delete-Notifications", DeleteNotificationCommand.Handle },
                    { "Get-State", GetStateCommand.Handle },
                    { "Set-State", SetStateCommand.Handle },
                    { "Add-Notification", AddNotificationCommand.Handle },
                    { "Add-CMSNotification", AddCMSNotificationCommand.Handle },
                    { "Get-SingleNotification", GetSingleNotificationCommand.Handle },

                    { "Get-NotificationsEx", GetNotificationCommand.HandleEx },
                    { "Read-NotificationsEx", ReadNotificationCommand.HandleEx },
                    { "Delete-NotificationsEx", DeleteNotificationCommand.HandleEx },
                    { "Get-StateEx", GetStateCommand.HandleEx },
                    { "Set-StateEx", SetStateCommand.HandleEx }
                }
            }
        };

        /// <summary>
        /// Signature for handlers that receive the whole Request rather than only its payload.
        /// </summary>
        public delegate Response CompleteCommandHandler(Request res, Action<Response> progressCallback = null);
        public static readonly Dictionary<string, Dictionary<string, CompleteCommandHandler>> CompleteContractHandlerMap = new Dictionary<string, Dictionary<string, CompleteCommandHandler>>
        {
            {
                "NotificationCenter",
                new Dictionary<string, CompleteCommandHandler>
                {
                    { "Get-SystemState", GetSystemStateCommand.Handle },
                    { "Enable-SystemState", EnableSystemStateCommand.Handle },

                    { "Get-SystemStateEx", GetSystemStateCommand.HandleEx },
                    { "Enable-SystemStateEx", EnableSystemStateCommand.HandleEx }
                }
            },
            {
                "SystemManagement.Messaging",
                new Dictionary<string, CompleteCommandHandler>
                {
                    { "Popup-Message", PopupMessageComand.Handle }
                }
            }
        };

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Example: Contract "NotificationCenter" with Command "Get-SystemState" is not in
                // the first map's inner dictionary, so it falls through to
                // CompleteContractHandlerMap.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return ContractHandlerMap[req.Contract][req.Command].Invoke(req.Payload, progressCallback);
                }
                else if (CompleteContractHandlerMap.ContainsKey(req.Contract) && CompleteContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return CompleteContractHandlerMap[req.Contract][req.Command].Invoke(req, progressCallback);
                }

                return new Response
                {
                    ErrorDesc = $"{req.Contract}-{req.Command} is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.Json,
                };
            }
            catch (Exception ex)
            {
                return new Response
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.Message,
                    Type = ResponseType.Json,
                };
            }
        }
    }
}
