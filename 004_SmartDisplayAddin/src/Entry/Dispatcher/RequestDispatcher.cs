/*
 * Maps each incoming request to a handler, first by its contract name and then by its command
 * name. A known pair calls the handler with the payload and progress callback, and the handler's
 * Response is returned unchanged. An unknown pair, or any exception, is turned into an SDK_ERROR
 * response. The map is built once in a static initializer and is only read afterwards.
 */
namespace SmartDisplayAddin.Entry.Dispatcher
{
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.Contract;
    using SmartDisplayAddin.ContractHandlers;
    using SmartWirelessAddin.ContractHandlers;
    using System;
    using System.Collections.Generic;

    public static class RequestDispatcher
    {
        /// <summary>
        /// The outer key is the contract and the inner key the command, both compared with the
        /// default case-sensitive string comparer. "GetAbility" appears under two contracts and
        /// resolves to different responders. For example,
        /// "Vantage.SmartEnginePerformance"/"GetAbility" reaches SmartDispalyResponder.GetAbility,
        /// while "Vantage.SmartEngineAdaptiveRefreshRate"/"GetAbility" reaches
        /// SEARRResponder.GetAbility. The SmartAntenna commands sit under the
        /// SmartEnginePerformance contract, not a contract of their own. Command names are matched
        /// exactly as written, with mixed styles such as "Get-WifiQuality", "GetCameraState" and
        /// "get_arr". A new command needs an entry here before requests can reach it.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>
        {
            {
                "Vantage.SmartEnginePerformance",
                new Dictionary<string, CommandHandler>
                {
                    { "GetAbility", new CommandHandler(SmartDispalyResponder.GetAbility) },
                    { "SetOCState", new CommandHandler(SmartDispalyResponder.SetOCState) },
                    { "GetOCState", new CommandHandler(SmartDispalyResponder.GetOCState) },
                    { "SetSRState", new CommandHandler(SmartDispalyResponder.SetSRState) },
                    { "GetSRState", new CommandHandler(SmartDispalyResponder.GetSRState) },
                    { "GetSupportXPower", new CommandHandler(SmartDispalyResponder.GetSupportXPower) },
                    { "GetITSPowerMode", new CommandHandler(SmartDispalyResponder.GetITSPowerMode) },
                    { "GetIsSMBMachine", new CommandHandler(SmartDispalyResponder.GetIsSMBMachine) },
                    { "Luminous.Set-LightMode", new CommandHandler(SmartDispalyResponder.SetLightMode) },
                    { "Luminous.Get-LightMode", new CommandHandler(SmartDispalyResponder.GetLightMode) },
                    { "Get-SmartAntennaAbility", new CommandHandler(SmartAntennaResponder.GetSmartAntennaAbility) },
                    { "Get-SmartAntennaStatus", new CommandHandler(SmartAntennaResponder.GetSmartAntennaCommand) },
                    { "Set-SmartAntennaStatus", new CommandHandler(SmartAntennaResponder.SetSmartAntennaCommand) },
                    { "Set-SmartAntennaMonitor", new CommandHandler(SmartAntennaResponder.SetSmartAntennaMonitor) }
                }
            },
            {
                "Vantage.SmartEngineAdaptiveRefreshRate",
                new Dictionary<string, CommandHandler>
                {
                    { "GetAbility", new CommandHandler(SEARRResponder.GetAbility) },
                    { 
                        "get_arr",
                        new CommandHandler(SEARRResponder.get_arr)
                    },
                    { 
                        "set_arr",
                        new CommandHandler(SEARRResponder.set_arr)
                    }
                }
            },
            {
                "Vantage.SmartLuminousNB",
                new Dictionary<string, CommandHandler>
                {
                    { "Get-GetAbility", new CommandHandler(LuminousNBResponder.GetAbility) },
                    { "Get-KbdBasicInfo", new CommandHandler(LuminousNBResponder.GetKbdBasicInfo) },
                    { "Get-ProfileInfo", new CommandHandler(LuminousNBResponder.GetProfileInfo) },
                    { 
                        "Set-LightingProfileDetails",
                        new CommandHandler(LuminousNBResponder.SetProfileInfo)
                    },
                    { "Get-LightingProfileIndex", new CommandHandler(LuminousNBResponder.GetProfileIndex) },
                    { 
                        "Set-LightingProfileIndex",
                        new CommandHandler(LuminousNBResponder.SetProfileIndex)
                    },
                    { "Set-ResetLightingProfile", new CommandHandler(LuminousNBResponder.ResetProfile) },
                    { "Get-BrightnessLevel", new CommandHandler(LuminousNBResponder.GetBrightnessLevel) },
                    { 
                        "Set-BrightnessLevel",
                        new CommandHandler(LuminousNBResponder.SetBrightnessLevel)
                    },
                    { 
                        "Set-StartCurKeysColorCallback",
                        new CommandHandler(LuminousNBResponder.StartColosCallback)
                    },
                    { "Set-StopCurKeysColorCallback", new CommandHandler(LuminousNBResponder.StopColosCallback) },
                    { "Get-YLogoStatus", new CommandHandler(LuminousNBResponder.GetYLogoStatus) },
                    { "GetLightingSync", new CommandHandler(LuminousNBResponder.GetLightingSync) },
                    { 
                        "GetLightingSyncAbility",
                        new CommandHandler(LuminousNBResponder.GetLightingSyncAbility)
                    },
                    { "SetLightingSync", new CommandHandler(LuminousNBResponder.SetLightingSync) },
                    { "GetPower", new CommandHandler(LuminousNBResponder.GetPower) }
                }
            },
            {
                "Vantage.SmartFpsContract",
                new Dictionary<string, CommandHandler>
                {
                    { "Initialize", new CommandHandler(SmartFpsResponder.Initialize) }
                }
            },
            {
                "Vantage.SmartEngineCamera",
                new Dictionary<string, CommandHandler>
                {
                    { "GetCameraAbility", new CommandHandler(SECameraResponder.GetCameraAbility) },
                    { "GetCameraState", new CommandHandler(SECameraResponder.GetCameraState) },
                    { "SetGlareState", new CommandHandler(SECameraResponder.SetGlareState) },
                    { "SetAvatarState", new CommandHandler(SECameraResponder.SetAvatarState) }
                }
            },
            {
                "Vantage.SmartWireless",
                new Dictionary<string, CommandHandler>
                {
                    { "Get-RecoveryStatus", new CommandHandler(SmartWirelessResponder.GetRecoveryStatusCommand) },
                    { "Set-RecoveryStatus", new CommandHandler(SmartWirelessResponder.SetRecoveryStatusCommand) },
                    { 
                        "Do-DiagnoseAndFix",
                        new CommandHandler(SmartWirelessResponder.DoDiagnoseAndFixCommand)
                    },
                    { 
                        "Get-DiagnoseAndFixStatus",
                        new CommandHandler(SmartWirelessResponder.GetDiagnoseAndFixStatusCommand)
                    },
                    { "Do-RevokeAction", new CommandHandler(SmartWirelessResponder.DoRevokeActionCommand) },
                    { "Start-GameTool", new CommandHandler(SmartWirelessResponder.StartGameTool) },
                    { "Get-SwitchStatus", new CommandHandler(SmartWirelessResponder.GetSwitchStatusCommand) },
                    { "Set-SwitchStatus", new CommandHandler(SmartWirelessResponder.SetSwitchStatusCommand) },
                    { "Set-EnableSwitch", new CommandHandler(SmartWirelessResponder.SetEnableSwitchCommand) },
                    { 
                        "Get-WifiQuality",
                        new CommandHandler(SmartWirelessResponder.GetWifiQualityCommand)
                    }
                }
            }
        };

        /// <summary>
        /// Example: Contract "Vantage.SmartWireless" with Command "Get-WifiQuality" calls
        /// SmartWirelessResponder.GetWifiQualityCommand(req.Payload, progressCallback). The same
        /// contract with Command "Foo" returns ErrorCode 404 and ErrorDesc
        /// "Vantage.SmartWireless-Foo is not supported". progressCallback defaults to null and is
        /// passed to the handler as it is.
        /// </summary>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            Response response;
            try
            {
                LogUtil.Logger.Info("HandleRequest - start");
                // Both levels must contain the key before indexing, because the indexer would
                // throw KeyNotFoundException. A null Contract or Command makes ContainsKey throw
                // ArgumentNullException, which the catch below turns into an error response.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // The handler is called inside the try, so an exception it throws also becomes
                    // an error response and does not reach the host.
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                response = new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.SDK_ERROR
                };
            }
            catch (Exception exception)
            {
                // Any exception, from lookup or from the handler, becomes a response carrying its
                // HResult and message, with Type SDK_ERROR as in the 404 case.
                response = new Response
                {
                    ErrorCode = exception.HResult,
                    ErrorDesc = exception.Message,
                    Type = ResponseType.SDK_ERROR
                };
            }
            return response;
        }
    }
}
