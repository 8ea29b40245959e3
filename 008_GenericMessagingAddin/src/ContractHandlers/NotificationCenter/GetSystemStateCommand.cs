/*
 * Answers the get-system-state call by returning
 * NotificationSettingsHelper.GetSystemNotificationSettings for the requesting client, converted
 * with ToString but not lower-cased. Handle does this with no checks. HandleEx first deserializes
 * the JSON payload into GetSystemStateRequestEx and requires its Version to be "2". HandleEx
 * returns a Revert with code 1 when the parse yields null or throws, and a Revert with code -1 for
 * any other version.
 */
using System;
using GenericMessagingAddin.PayloadTypes.NotificationCenterContract;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using GenericMessagingAddin.Utilities;

namespace GenericMessagingAddin.ContractHandlers.NotificationCenter
{
    public class GetSystemStateCommand
    {
        /// <summary>
        /// Does no payload parsing, so any Request, even one with an empty payload, gets ErrorCode
        /// 0 and the helper's settings text.
        /// </summary>
        public static Response Handle(Request request, Action<Response> progressCallback = null)
        {
            return new Response
            {
                ErrorCode = 0,
                Payload = NotificationSettingsHelper.GetSystemNotificationSettings(request.GetClientId()).ToString()
            };
        }

        public static Response HandleEx(Request request, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("Responding to Get-SystemState");

            try
            {
                var getSystemNotification = SerializeUtil.Serialization<GetSystemStateRequestEx>.FromJson(request.Payload);

                if (getSystemNotification == null)
                {
                    return new Response
                    {
                        ErrorCode = 1,
                        ErrorDesc = "Parameter is invalid.",
                        Type = ResponseType.Revert
                    };
                }

                // Equals on the literal treats a null Version as a mismatch instead of throwing,
                // so only the exact string "2" reaches the settings lookup.
                if (!("2").Equals(getSystemNotification.Version))
                {
                    return new Response
                    {
                        ErrorCode = -1,
                        ErrorDesc = "Failed",
                        Payload = "Unrecognized version number",
                        Type = ResponseType.Revert
                    };
                }
                else
                {
                    return new Response
                    {
                        ErrorCode = 0,
                        Payload = NotificationSettingsHelper.GetSystemNotificationSettings(request.GetClientId()).ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                // The exception message and raw payload are logged, and execution then drops to
                // the shared invalid-parameter response below.
                LogUtil.Logger.Error($"Exception while Get-SystemState ({request.Payload}). ErrMsg: {ex.Message}");
            }
            
            // Reached only after an exception. It gives the same Revert with code 1 as a null
            // parse, so both failures look alike to the caller.
            return new Response
            {
            ErrorCode = 1,
            ErrorDesc = "Parameter is invalid.",
            Type = ResponseType.Revert
            };
        }
    }
}
