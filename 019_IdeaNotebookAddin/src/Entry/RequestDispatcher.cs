/*
 * Routes each incoming Request to a handler by looking up its contract name and then its command
 * name in a fixed two-level table. Unknown pairs and thrown exceptions become COMPLETED error
 * responses. The table is filled once when the class initializes and ties the keyboard, battery
 * information, battery management, power and power profile contracts to static handler methods.
 * Handlers that catch their own exceptions call HandleException, which builds the same error shape
 * HandleRequest builds for exceptions that reach it, so callers see one format either way.
 */
using IdeaNotebookAddin.ContractHandlers;
using Evritra.Modern.Contracts.Keyboard;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Collections.Generic;
using BatteryInformationConstants = Evritra.Modern.Contracts.BatteryInformation.ContractConstants;
using BatteryManagementConstants = Evritra.Modern.Contracts.BatteryManagement.ContractConstants;
using PowerConstants = Evritra.Modern.Contracts.Power.ContractConstants;
using PowerProfileConstants = Evritra.Modern.Contracts.PowerProfile.ContractConstants;

namespace IdeaNotebookAddin.Entry
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Every handler receives the raw payload string and an optional callback for IN_PROGRESS
        /// updates, and returns the final Response. The default null lets Invoke be called without
        /// a callback.
        /// </summary>
        public delegate Response CommandHandler(String payload, Action<Response> progressCallback = null);

        /// <summary>
        /// The outer key is the contract name and the inner key is the command name, both compared
        /// with the default case-sensitive string comparer. The collection initializers call Add,
        /// so a repeated key at either level throws during class initialization and makes every use
        /// of RequestDispatcher fail with a TypeInitializationException. Several OnSystemChange
        /// commands share the handler of the matching plain command.
        /// </summary>
        public static readonly Dictionary<String, Dictionary<String, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>
        {
            {
                KeyboardContractConstants.Get.ContractName,
                new Dictionary<string, CommandHandler>
                {
                    {
                        KeyboardContractConstants.Get.CommandNameGetCapabilities,
                        KeyboardHandler.GetCapability
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameGetAllSettings,
                        KeyboardHandler.GetAllSettings
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameGetAllSettingsOnSystemChange,
                        KeyboardHandler.GetAllSettings
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameGetBacklight,
                        KeyboardHandler.GetBacklight
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameGetBacklightOnSystemChange,
                        KeyboardHandler.GetBacklight
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameSetBacklight,
                        KeyboardHandler.SetBacklight
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameSetBacklightReserve,
                        KeyboardHandler.SetBacklightReserve
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameSetBacklightAutoDim,
                        KeyboardHandler.SetBacklightAutoDim
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameGetPrimeKey,
                        KeyboardHandler.GetPrimeKey
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameGetFnLockStatus,
                        KeyboardHandler.GetFnLock
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameGetFnLockStatusOnSystemChange,
                        KeyboardHandler.GetFnLock
                    },
                    {
                        KeyboardContractConstants.Get.CommandNameSetFnLockStatus,
                        KeyboardHandler.SetFnLock
                    },
                }
            },
            {
                BatteryInformationConstants.Get.ContractName,
                new Dictionary<string, CommandHandler>
                {
                    {
                        BatteryInformationConstants.Get.CommandNameGetCapability,
                        BatteryInformationHandler.GetCapability
                    },
                    {
                        BatteryInformationConstants.Get.CommandNameGetBatteryInformation,
                        BatteryInformationHandler.GetBatteryInformation
                    },
                }
            },
            {
                BatteryManagementConstants.Get.ContractName,
                new Dictionary<String, CommandHandler>
                {
                    {
                        BatteryManagementConstants.Get.CommandNameGetCapability,
                        BatteryMgmtHandler.GetCapability
                    },
                    {
                        BatteryManagementConstants.Get.CommandNameGetBatteryStatus,
                        BatteryMgmtHandler.GetBatteryStatus
                    },
                    {
                        BatteryManagementConstants.Get.CommandNameGetBatteryChargeMode,
                        BatteryMgmtHandler.GetBatteryChargeMode
                    },
                    {
                        BatteryManagementConstants.Get.CommandNameGetBatteryChargeModeOnSystemChange,
                        BatteryMgmtHandler.GetBatteryChargeMode
                    },
                    {
                        BatteryManagementConstants.Get.CommandNameSetBatteryChargeMode,
                        BatteryMgmtHandler.SetBatteryChargeMode
                    },
                    {
                        BatteryManagementConstants.Get.CommandNameGetBatteryTemporaryMode,
                        BatteryMgmtHandler.GetBatteryTemporaryMode
                    },
                    {
                        BatteryManagementConstants.Get.CommandNameGetBatteryNightChargeMode,
                        BatteryMgmtHandler.GetBatteryNightChargeMode
                    },
                    {
                        BatteryManagementConstants.Get.CommandNameSetBatteryNightChargeMode,
                        BatteryMgmtHandler.SetBatteryNightChargeMode
                    },
                    {
                        BatteryManagementConstants.Get.CommandNameSetNeverPopNightChargeToast,
                        BatteryMgmtHandler.SetNeverPopNightChargeToast
                    },
                    {
                        BatteryManagementConstants.Get.CommandNameGetCapabilityMetrics,
                        MetricsHandler.GetCapabilityMetrics
                    }
                }
            },
            {
                PowerConstants.Get.ContractName,
                new Dictionary<String, CommandHandler>
                {
                    {
                        PowerConstants.Get.CommandNameGetCapability,
                        PowerHandler.GetCapability
                    },
                    {
                        PowerConstants.Get.CommandNameGetAllPowerSettings,
                        PowerHandler.GetAllPowerSettings
                    },
                    {
                        PowerConstants.Get.CommandNameGetItsMode,
                        PowerHandler.GetItsMode
                    },
                    {
                        PowerConstants.Get.CommandNameGetItsModeOnSystemChange,
                        PowerHandler.GetItsMode
                    },
                    {
                        PowerConstants.Get.CommandNameSetItsMode,
                        PowerHandler.SetItsMode
                    },
                    {
                        PowerConstants.Get.CommandNameSetItsAutoTransition,
                        PowerHandler.SetItsAutoTransition
                    }
                }
            },
            {
                PowerProfileConstants.Get.ContractName,
                new Dictionary<String, CommandHandler>
                {
                    {
                        PowerProfileConstants.Get.CommandNameGetCapability,
                        PowerProfileHandler.GetCapability
                    },
                    {
                        PowerProfileConstants.Get.CommandNameGetPowerPlan,
                        PowerProfileHandler.GetPowerPlan
                    },
                    {
                        PowerProfileConstants.Get.CommandNameGetUsbChargingMode,
                        PowerProfileHandler.GetUsbChargingMode
                    },
                    {
                        PowerProfileConstants.Get.CommandNameGetUsbChargingModeOnSystemChange,
                        PowerProfileHandler.GetUsbChargingMode
                    },
                    {
                        PowerProfileConstants.Get.CommandNameSetUsbChargingMode,
                        PowerProfileHandler.SetUsbChargingMode
                    }
                }
            }
        };

        /// <summary>
        /// Example: Contract "Bar" with Command "Foo", absent from the table, gives ErrorCode 404
        /// and ErrorDesc "Bar-Foo is not supported", with Payload left unset. A null req, a null
        /// Contract, or a null Command on a known contract throws inside the try and becomes an
        /// HResult-coded reply instead. The handler runs inside the same try, so handlers without
        /// their own catch, such as KeyboardHandler's pass-throughs, are covered too.
        /// </summary>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both levels are checked before indexing, so a missing key leads to the 404 reply
                // rather than a KeyNotFoundException.
                if (ContractHandlerMap.ContainsKey(req.Contract) &&
                    ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // The handler's Response goes back unchanged; any IN_PROGRESS updates have
                    // already gone out through progressCallback before it returns.
                    return ContractHandlerMap[req.Contract][req.Command].Invoke(req.Payload, progressCallback);
                }

                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.COMPLETED
                };
            }
            catch (Exception ex)
            {
                // Exceptions carry their HResult as the error code, and are COMPLETED like the
                // 404 so the caller stops waiting.
                return new Response
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.Message,
                    Type = ResponseType.COMPLETED
                };
            }
        }

        /// <summary>
        /// Used by the handlers' catch blocks. HResult becomes the error code and Message the
        /// description, with no payload, matching the reply HandleRequest builds in its own catch.
        /// </summary>
        public static Response HandleException(Exception ex)
        {
            return new Response
            {
                ErrorCode = ex.HResult,
                ErrorDesc = ex.Message,
                Type = ResponseType.COMPLETED
            };
        }
    }
}
