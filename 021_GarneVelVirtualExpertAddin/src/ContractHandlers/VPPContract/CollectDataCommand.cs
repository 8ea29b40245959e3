/*
 * Triggers VPP data collection for the active user session while sending periodic progress
 * replies. It reads the BFF base URI saved by session initiation and then runs a fixed chain of
 * checks: an active session, an Evritra device, and an access token. Only after all three does it
 * call CollectDataAsync. Each step runs only if every earlier step succeeded, so the first
 * failure's code is the one reported. The final code is also copied into a CollectDataResponse
 * JSON payload.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities;
using GarneVel.VirtualExpertAddin.PayloadTypes.VPPContract;
using GarneVel.VirtualExpertAddin.Common;
using GarneVel.VirtualExpertAddin.Utils;
using System;
using VPPWrapper;

namespace GarneVel.VirtualExpertAddin.ContractHandlers.VPPContract
{
    public static class CollectDataCommand
    {
        /// <summary>
        /// Interval handed to KeepLive between "onGoing" progress replies.
        /// </summary>
        private const int ProgressInterval = 5000;

        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Trace("CollectDataCommand handle()");

            int lastError = (int)ErrorCode.Success;

            // KeepLive fires this delegate repeatedly while the collection runs. The ?. lets
            // callers pass no callback, and the times argument is ignored.
            KeepLive keepLive = new KeepLive(delegate (int times) { progressCallback?.Invoke(new Response { Type = ResponseType.progress, Payload = "onGoing" }); }, ProgressInterval);
            keepLive.StartKeepLive();

            // This key is written by InitiateSessionCommand. A missing or empty value is treated
            // as no active session, not as a configuration error.
            string veBffBaseUri = AddinSettingHelper.Read(AddinSettingKeys.VeBffBaseUriKey);
            if (string.IsNullOrEmpty(veBffBaseUri))
            {
                LogUtil.Logger.Error("Failed to collect data. BFF base uri is null");
                lastError = (int)ErrorCode.UserSessionNotActive;
            }
            else
            {
                TokenManager tokenManager = new TokenManager(veBffBaseUri);
                VPPService vppService = new VPPService(veBffBaseUri);

                // Each later check is guarded by IsSuccess. For example, an inactive session
                // returns UserSessionNotActive without ever querying the device or fetching a
                // token.
                if (!tokenManager.IsUserSessionActive())
                {
                    LogUtil.Logger.Error("Failed to collect data. User session not active");
                    lastError = (int)ErrorCode.UserSessionNotActive;
                }

                if (ErrorUtils.IsSuccess(lastError))
                {
                    bool isEvritra = vppService.IsEvritraDevice();
                    if (!isEvritra)
                    {
                        LogUtil.Logger.Error("Failed to collect data. This is not a Evritra Device");
                        lastError = (int)ErrorCode.NonEvritraDevice;
                    }
                }

                if (ErrorUtils.IsSuccess(lastError))
                {
                    // An empty token is reported as VPPAuthFailure, and collection is skipped.
                    string udsToken = tokenManager.FetchAccessTokenAsync().GetAwaiter().GetResult();
                    if (string.IsNullOrEmpty(udsToken))
                    {
                        LogUtil.Logger.Error("Failed to collect data. Could not fetch access token");
                        lastError = (int)ErrorCode.VPPAuthFailure;
                    }
                    else
                    {
                        bool result = vppService.CollectDataAsync(udsToken).GetAwaiter().GetResult();
                        if (!result)
                        {
                            LogUtil.Logger.Error("Failed to collect data");
                            // A false result from the collection carries no specific code, so it
                            // maps to Unknown.
                            lastError = (int)ErrorCode.Unknown;
                        }
                    }
                }
            }

            // Progress replies are stopped before the complete response is built.
            keepLive.StopKeepLive();

            if (ErrorUtils.IsSuccess(lastError))
            {
                return new Response
                {
                    ErrorCode = (int)ErrorCode.Success,
                    ErrorDesc = ErrorUtils.ToMessage(ErrorCode.Success),
                    Payload = new CollectDataResponse { LastError = (int)ErrorCode.Success, LastErrorMessage = ErrorUtils.ToMessage(ErrorCode.Success) }.ToJson(),
                    Type = ResponseType.complete
                };
            }

            // The failure code appears twice: in the Response and inside the JSON payload.
            return new Response
            {
                ErrorCode = lastError,
                ErrorDesc = ErrorUtils.ToMessage(ErrorUtils.ToErrorCode(lastError)),
                Payload = new CollectDataResponse { LastError = lastError, LastErrorMessage = ErrorUtils.ToMessage(ErrorUtils.ToErrorCode(lastError)) }.ToJson(),
                Type = ResponseType.complete
            };
        }
    }
}
