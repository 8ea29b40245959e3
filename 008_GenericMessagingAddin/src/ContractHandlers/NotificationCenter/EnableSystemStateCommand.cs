/*
 * Answers the enable-system-state call by invoking
 * NotificationSettingsHelper.EnableSystemNotification for the requesting client and returning its
 * result as lower-case text. Handle does this with no checks. HandleEx first deserializes the JSON
 * payload into EnableSystemStateRequestEx and requires its Version to equal "2". HandleEx reports
 * failures as Revert responses: error code 1 for a null parse or any caught exception, and -1 with
 * "Unrecognized version number" for any other version.
 */
using System;
using GenericMessagingAddin.PayloadTypes.NotificationCenterContract;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using GenericMessagingAddin.Utilities;

namespace GenericMessagingAddin.ContractHandlers.NotificationCenter
{
    public class EnableSystemStateCommand
    {
        /// <summary>
        /// Skips parsing and version checks, and ErrorCode is 0 whatever the helper returns; a
        /// result whose ToString is "True" is sent as "true".
        /// </summary>
        public static Response Handle(Request request, Action<Response> progressCallback = null)
        {
            return new Response
            {
                ErrorCode = 0,
                Payload = NotificationSettingsHelper.EnableSystemNotification(request.GetClientId()).ToString().ToLowerInvariant()
            };
        }

        public static Response HandleEx(Request request, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("Responding to Enable-SystemState");

            try
            {
                // A null result here is handled below. A payload that makes FromJson throw goes to
                // the catch block instead, and both paths end in the same invalid-parameter
                // response.
                var enableSystemNotification = SerializeUtil.Serialization<EnableSystemStateRequestEx>.FromJson(request.Payload);
                if (enableSystemNotification == null)
                {
                    return new Response
                    {
                        ErrorCode = 1,
                        ErrorDesc = "Parameter is invalid.",
                        Type = ResponseType.Revert
                    };
                }

                // Calling Equals on the literal means a null Version is simply unequal. The
                // request then gets the version error instead of throwing, so "1", "3" or a
                // missing version are all rejected.
                if (!("2").Equals(enableSystemNotification.Version))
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
                        Payload = NotificationSettingsHelper.EnableSystemNotification(request.GetClientId()).ToString()
                            .ToLowerInvariant()
                    };
                }
            }
            catch (Exception ex)
            {
                // The log line keeps the raw payload for diagnosis, and control then falls through
                // to the shared error response below.
                LogUtil.Logger.Error($"Exception while Enable-SystemState ({request.Payload}). ErrMsg: {ex.Message}");
            }
            
            // Reached only after an exception; it matches the null-parse response, so callers
            // cannot tell a throwing payload from one that deserialized to null.
            return new Response
            {
            ErrorCode = 1,
            ErrorDesc = "Parameter is invalid.",
            Type = ResponseType.Revert
            };
        }
    }
}
