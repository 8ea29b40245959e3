/*
 * Routes each request to a responder by looking up its Contract and then its Command in a fixed
 * two-level table. Lookup misses and exceptions are turned into Response objects, so every path
 * returns a Response of type Result.
 */
using Evritra.Modern.Contracts.AppScenario;
using Evritra.VantageService.Utilities.Contract;
using MultimediaAddin.ContractHandlers.AppScenario;
using MultimediaAddin.ContractHandlers.Camera;
using MultimediaAddin.ContractHandlers.Dolby;
using MultimediaAddin.ContractHandlers.Microphone;
using MultimediaAddin.ContractHandlers.Support;
using System;
using System.Collections.Generic;

namespace MultimediaAddin.Entry
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// The signature every responder method must match. progressCallback defaults to null, and
        /// HandleRequest passes on whatever its caller supplied.
        /// </summary>
        public delegate Response CommandHandler(Request request, Action<Response> progressCallback = null);

        /// <summary>
        /// Outer keys are contract names and inner keys are command names. Command names are unique
        /// only within a contract, so Get-Capability resolves to the microphone, camera or Dolby
        /// responder depending on the contract. Every command of a contract maps to the same
        /// HandleCommand method, which receives the full Request, including its Command. Lookups
        /// use the default case-sensitive string comparison, so a command that differs only in case
        /// falls through to 404. A duplicate key within one initializer throws when the class is
        /// first initialized.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>
        {
            {
                "SystemManagement.Audio",
                new Dictionary<string, CommandHandler>
                {
                    { "Get-Capability", MicrophoneResponder.HandleCommand },
                    { "Get-MicrophoneSettings", MicrophoneResponder.HandleCommand },
                    { "Set-MicrophoneSettings", MicrophoneResponder.HandleCommand },
                    { "AppPromotionSet", MicrophoneResponder.HandleCommand },
                    { "Get-MicMuteCapability", MicrophoneResponder.HandleCommand },
                    { "LaunchSettingPanel", MicrophoneResponder.HandleCommand },
                }
            },
            {
                "SystemManagement.Camera",
                new Dictionary<string, CommandHandler>
                {
                    { "Get-Camera-Privacy", CameraResponder.HandleCommand },
                    { "Set-Camera-Privacy", CameraResponder.HandleCommand },
                    { "Get-CameraBGBlurSettings", CameraResponder.HandleCommand },
                    { "Set-CameraBGBlurSettings", CameraResponder.HandleCommand },
                    { "Get-Capability", CameraResponder.HandleCommand },
                    { "Get-CameraPermission", CameraResponder.HandleCommand },
                    { "Handle-AppUninstall", CameraResponder.HandleCommand },
                }
            },
            {
                "SystemManagement.AudioProfile",
                new Dictionary<string, CommandHandler>
                {
                    { "Get-Capability", DolbyResponder.HandleCommand },
                    { "Get-AudioProfileState", DolbyResponder.HandleCommand },
                    { "Get-AudioProfileStateChange", DolbyResponder.HandleCommand },
                    { "Set-AudioProfileState", DolbyResponder.HandleCommand },
                    { "Get-CapabilityMetrics", DolbyResponder.HandleCommand },
                    { "Get-DolbyConnection", DolbyResponder.HandleCommand },
                }
            },
            {
                AppScenarioContractConstants.Get.EvritraAppScenarioPluginContractName,
                new Dictionary<string, CommandHandler>
                {
                    { AppScenarioContractConstants.Get.CommandNameGetFeatureStatus, AppScenarioResponder.HandleCommand },
                    { AppScenarioContractConstants.Get.CommandNameSetFeatureStatus, AppScenarioResponder.HandleCommand },
                }
            },
            {
                "SystemManagement.SupportSchedule",
                new Dictionary<string, CommandHandler>
                {
                    {
                        "Set-HealthReportSchedule",
                        SupportScheduleResponder.HandleCommand
                    },
                    {
                        "Get-HealthReportSchedule",
                        SupportScheduleResponder.HandleCommand
                    },
                    {
                        "Delete-HealthReportSchedule",
                        SupportScheduleResponder.HandleCommand
                    },
                    {
                        "Get-WarrantyInfoScheduleInfo",
                        SupportScheduleResponder.HandleCommand
                    },
                    {
                        "Get-BatteryWarrantyScheduleInfo",
                        SupportScheduleResponder.HandleCommand
                    },
                    {
                        "Get-SmartAllOrdersScheduleInfo",
                        SupportScheduleResponder.HandleCommand
                    },
                    {
                        "Get-HardwareScanInfoScheduleInfo",
                        SupportScheduleResponder.HandleCommand
                    },
                    {
                        "Get-SUUpdateScheduleInfo",
                        SupportScheduleResponder.HandleCommand
                    },  
                    {
                        "Get-SecurityInformationScheduleInfo",
                        SupportScheduleResponder.HandleCommand
                    },
                    {
                        "Get-WiFiSecurityScheduleInfo",
                        SupportScheduleResponder.HandleCommand
                    },
                    {
                        "Get-BatteryInfo",
                        SupportScheduleResponder.HandleCommand
                    },
                }
            },
        };

        /// <summary>
        /// An unknown contract or command returns ErrorCode 404 with Type Result; the exception
        /// path below answers with Type Result too.
        /// </summary>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both levels are checked before indexing, so the indexers below cannot throw
                // KeyNotFoundException. A null Contract or Command makes ContainsKey throw
                // ArgumentNullException, which the catch turns into a Response. For example,
                // Contract SystemManagement.Camera with Command Get-Capability runs
                // CameraResponder.HandleCommand.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // The handler's Response is returned as it is, and exceptions thrown inside
                    // the handler are also caught below.
                    return ContractHandlerMap[req.Contract][req.Command].Invoke(req, progressCallback);
                }
                else
                {
                    // For example, Contract SystemManagement.Camera with Command Foo gives the
                    // ErrorDesc "SystemManagement.Camera-Foo is not supported".
                    return new Response
                    {
                        ErrorCode = 404,
                        ErrorDesc = $"{req.Contract}-{req.Command} is not supported",
                        Type = ResponseType.Result
                    };
                }
            }
            catch (Exception e)
            {
                // A null req also lands here, because reading req.Contract throws
                // NullReferenceException. The exception's HResult becomes the ErrorCode, which
                // keeps these failures apart from the 404 case.
                return new Response
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message,
                    Type = ResponseType.Result
                };
            }
        }
    }
}
