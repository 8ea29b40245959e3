/*
 * Answers a setting lookup from AddinEnvironment.CloudSettings, the in-memory collection this
 * handler reads. The request key is matched against that collection and never against the stored
 * add-in settings. The handler returns the found value as a serialized ReadSettingResponse, or an
 * error code with an empty payload.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using GarneVel.VirtualExpertAddin.PayloadTypes.UserSessionContract;
using GarneVel.VirtualExpertAddin.Common;
using System;

namespace GarneVel.VirtualExpertAddin.ContractHandlers.UserSessionContract
{
    /// <summary>
    /// Returns one cloud-provided setting by key, as JSON, or SettingKeyNotFound with an empty payload.
    /// </summary>
    public static class ReadSettingCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Trace("ReadSettingCommand handle()");

            ReadSettingRequest request = Serialization<ReadSettingRequest>.FromJson(payload);
            ReadSettingResponse response = new ReadSettingResponse();

            // A null key from the request payload is treated as a missing key.
            if (request.Key != null && AddinEnvironment.CloudSettings.ContainsKey(request.Key))
            {
                response.Value = AddinEnvironment.CloudSettings[request.Key];
            }
            else
            {
                LogUtil.Logger.Info("ReadSettingCommand.Handle key " + request.Key + " does not exist.");
            }

            // Success depends on the value, not on whether the key exists. A key that is present
            // but maps to null also yields SettingKeyNotFound.
            int lastError = response.Value != null ? (int)ErrorCode.Success : (int)ErrorCode.SettingKeyNotFound;

            if (ErrorUtils.IsSuccess(lastError))
            {
                // On success the payload is the whole ReadSettingResponse as JSON, not the bare
                // value.
                return new Response
                {
                    ErrorCode = (int)ErrorCode.Success,
                    ErrorDesc = ErrorUtils.ToMessage(ErrorCode.Success),
                    Payload = response.ToJson(),
                    Type = ResponseType.complete
                };
            }

            return new Response
            {
                ErrorCode = lastError,
                ErrorDesc = ErrorUtils.ToMessage(ErrorUtils.ToErrorCode(lastError)),
                Payload = string.Empty,
                Type = ResponseType.complete
            };
        }
    }
}
