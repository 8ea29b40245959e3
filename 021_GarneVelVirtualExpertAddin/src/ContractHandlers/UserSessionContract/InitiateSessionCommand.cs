/*
 * Starts a user session from a JSON payload. It saves the BFF base URI and the client id to add-in
 * settings, then has TokenManager exchange the Wust value for a UDS token. Each step returns an
 * int error code, and the first failure decides the result. The token exchange runs only after
 * both writes succeed. The reply payload is the literal "Success" or "Failure", and the code and
 * description carry the detail.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using GarneVel.VirtualExpertAddin.PayloadTypes.UserSessionContract;
using GarneVel.VirtualExpertAddin.Common;
using System;
using GarneVel.VirtualExpertAddin.Utils;

namespace GarneVel.VirtualExpertAddin.ContractHandlers.UserSessionContract
{
    public static class InitiateSessionCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Trace("InitiateSessionCommand handle()");
            UserSessionInformation userInfo = Serialization<UserSessionInformation>.FromJson(payload);
            LogUtil.Logger.Info("InitiateSessionCommand handle() bff base - " + userInfo.VeBffBaseUri);

            // The URI is written before the client id. Both writes are attempted even when the
            // first fails, so an invalid URI can still leave a newly stored client id.
            int lastError = StoreVEBaseUri(userInfo.VeBffBaseUri);

            var clientLastError = StoreClientId(userInfo.ClientId);
            // The URI error outranks the client id error. An invalid URI together with a failed
            // client id write returns InvalidUriFormat, not StorageError.
            if (ErrorUtils.IsSuccess(lastError))
                lastError = clientLastError;

            // A failed client id write blocks the exchange, and its error becomes the result.
            if (ErrorUtils.IsSuccess(lastError) && ErrorUtils.IsSuccess(clientLastError))
            {
                var tokenManager = new TokenManager(userInfo.VeBffBaseUri);
                // The async exchange is blocked on synchronously, and its int result replaces
                // lastError as the final code.
                lastError = tokenManager.ExchangeAndStoreUdsTokenAsync(userInfo.Wust, userInfo.ClientId).GetAwaiter().GetResult();  
            }
            
            if (ErrorUtils.IsSuccess(lastError))
            {
                return new Response
                {
                    ErrorCode = (int)ErrorCode.Success,
                    ErrorDesc = ErrorUtils.ToMessage(ErrorCode.Success),
                    Payload = "Success",
                    Type = ResponseType.complete
                };
            }

            // The raw int is returned as ErrorCode, and ToErrorCode maps it back to the enum only
            // to look up the message text.
            return new Response
            {
                ErrorCode = lastError,
                ErrorDesc = ErrorUtils.ToMessage(ErrorUtils.ToErrorCode(lastError)),
                Payload = "Failure",
                Type = ResponseType.complete
            };
        }

        /// <summary>
        /// Only an absolute, well-formed URI is written; anything else returns InvalidUriFormat without
        /// touching the stored value.
        /// </summary>
        private static int StoreVEBaseUri(string baseUri)
        {
            if (Uri.IsWellFormedUriString(baseUri, UriKind.Absolute))
            {
                bool writeResult = AddinSettingHelper.Write(AddinSettingKeys.VeBffBaseUriKey, baseUri);
                if (!writeResult)
                {
                    LogUtil.Logger.Debug("Failed to store ve bff base uri");
                    return (int)ErrorCode.StorageError;
                }
            }
            else
                return (int)ErrorCode.InvalidUriFormat;

            return (int)ErrorCode.Success;
        }

        /// <summary>
        /// A null or empty client id is logged and counted as success without a write, so any
        /// client id stored earlier stays in place.
        /// </summary>
        private static int StoreClientId(string clientId)
        {
            if (!string.IsNullOrEmpty(clientId))
            {
                bool writeResult = AddinSettingHelper.Write(AddinSettingKeys.VeClientIdKey, clientId);
                if (!writeResult)
                {
                    LogUtil.Logger.Debug("Failed to store client id");
                    return (int)ErrorCode.StorageError;
                }
            }
            else
                LogUtil.Logger.Info("No client id received");

            return (int)ErrorCode.Success;
        }
    }
}
