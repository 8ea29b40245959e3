/*
 * Routes each request to a handler delegate through a two-level lookup: the request's Contract
 * picks a command table, and its Command picks the handler, which receives the payload and the
 * optional progress callback. An unknown contract or command pair becomes a 404 response instead
 * of an exception. Any exception raised during lookup or inside a handler is logged and turned
 * into an error response.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using SmartNoiseCancelledAddin.ContractHandlers;
using System;
using System.Collections.Generic;

namespace SmartNoiseCancelledAddin.Entry.Dispatcher
{
    /// <summary>
    /// Keeps no per-request state; every call reads the same static map.
    /// </summary>
    public static class RequestDispatcher
    {
        /// <summary>
        /// Lookups use the default string comparer, so names must match exactly, including case:
        /// "getbattery" would not reach GetBatteryCommand. A command name only counts within its
        /// contract, so Contract "Vantage.SmartEngine.EarphoneTWS" with Command "GetBattery"
        /// reaches EarphoneTwsResponder.GetBatteryCommand. The same name under the other contract
        /// gets a 404. Readonly fixes only the field's reference, so entries could still be added
        /// or removed at runtime.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>
        {
            {
                "Vantage.SmartNoiseCancelledAddin",
                new Dictionary<string, CommandHandler>()
                {
                    { "GetNoiseCancelledAbility",SmartNoiseCancelledResponder.GetNoiseCancelledAbilityCommand},
                    { "GetNoiseCancelledStatus",SmartNoiseCancelledResponder.GetNoiseCancelledStatusCommand},
                    { "SetMicrophoneStatus",SmartNoiseCancelledResponder.SetMicrophoneCommand},
                    { "SetSpeakerStatus",SmartNoiseCancelledResponder.SetSpeakerCommand},
                    { "SceneEvent",SmartNoiseCancelledResponder.SceneEventCommand},
                    { "SetMeetingStatus",SmartNoiseCancelledResponder.SetMeetingModeCommand},
                    { "RecordStatusCheck",SmartNoiseCancelledResponder.RecordCheckedCommand},
                    { "InterruptRecordVoiceId",SmartNoiseCancelledResponder.InterruptRecordProcessCommand},
                    { "BeginRecordVoiceId",SmartNoiseCancelledResponder.BeginRecordVoiceIdCommand},
                    { "StopRecordVoiceId",SmartNoiseCancelledResponder.StopRecordVoiceIdCommand},
                    { "FinishRecordVoiceId",SmartNoiseCancelledResponder.FinshRecordVoiceIdCommand},
                    { "RemoveVoiceId",SmartNoiseCancelledResponder.RemoveVoiceIdCommand},
                    { "BeginPlayVoiceId",SmartNoiseCancelledResponder.BeginPlayVoiceIdCommand},
                    { "SetPlayVoiceIdProgress",SmartNoiseCancelledResponder.SetPlayVoiceIdProgressCommand},
                    { "GetVendorID",SmartNoiseCancelledResponder.GetVendorIDCommand}
                }
            },
            {
                "Vantage.SmartEngine.EarphoneTWS",
                new Dictionary<string,CommandHandler>()
                {
                    {"Connect",EarphoneTwsResponder.ConnectCommand },
                    {"GetStatus",EarphoneTwsResponder.GetStatusCommand },
                    {"GetBattery",EarphoneTwsResponder.GetBatteryCommand },
                    {"SetEarphone",EarphoneTwsResponder.SetEarphoneCommand },
                    {"SimulateLowBattery",EarphoneTwsResponder.SimulateLowBatteryCommand },
                    {"SimulateLowBatteryEx",EarphoneTwsResponder.SimulateLowBatteryCommandEx },
                    {"ToastPopupMsg",EarphoneTwsResponder.ToastPopupMsgCommand },
                    {"FirstBtConnect",EarphoneTwsResponder.FirstBtConnectCommand },
                    {"AudioToSetting",EarphoneTwsResponder.AudioToSettingCommand },
                    {"GetFwVersion",EarphoneTwsResponder.GetFwVersionCommand },
                    {"DownloadInstallFW",EarphoneTwsResponder.DownloadInstallFWCommand },
                    {"GetEarphoneTWSAbility",EarphoneTwsResponder.GetEarphoneTWSAbilityCommand }
                }
            }
        };

        /// <summary>
        /// The handler's Response is returned unchanged, and progressCallback is passed through as
        /// given, including null.
        /// </summary>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both keys are checked before indexing, so the indexer below cannot throw
                // KeyNotFoundException. A null req, or a null Contract or Command, throws here
                // instead, and the catch turns that into an error response.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                // For example, Contract "Vantage.SmartNoiseCancelledAddin" with Command "Foo"
                // gives ErrorDesc "Vantage.SmartNoiseCancelledAddin-Foo is not supported". Unlike
                // the exception path, this path logs nothing.
                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.SingleResponse
                };
            }
            catch (Exception ex)
            {
                // The log gets the full exception text, including the stack trace, while the
                // caller only gets the message.
                LogUtil.Logger.Error(ex.ToString());
                // The error code is the exception's HResult, so callers see a negative number
                // here, distinct from the 404 used for unknown commands. Type is SingleResponse,
                // as for the 404.
                return new Response
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.Message,
                    Type = ResponseType.SingleResponse
                };
            }
        }
    }
}
