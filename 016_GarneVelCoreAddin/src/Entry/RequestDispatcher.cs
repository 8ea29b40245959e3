/*
 * Requests are routed by contract name and then command name through two static two-level tables
 * built at type initialization. Handlers in the first table receive only the payload string;
 * handlers in the second receive the whole Request. The first table is checked first, so a
 * contract and command pair present in both always resolves to the first. A pair found in neither
 * produces a 404 response, and any exception raised during lookup or handling is turned into an
 * error response instead of reaching the caller.
 */
using GarneVel.CoreAddin.ContractHandlers.AddinSettingContract;
using GarneVel.CoreAddin.ContractHandlers.BiosAssistant;
using GarneVel.CoreAddin.ContractHandlers.BleDeviceContract;
using GarneVel.CoreAddin.ContractHandlers.CommonShell;
using GarneVel.CoreAddin.ContractHandlers.ConfigInfo;
using GarneVel.CoreAddin.ContractHandlers.RegContract;
using GarneVel.CoreAddin.ContractHandlers.RegEventContract;
using GarneVel.CoreAddin.ContractHandlers.Vantage.Components;
using GarneVel.CoreAddin.ContractHandlers.WlanInfoContract;
using GarneVel.CoreAddin.ContractHandlers.DeviceInfo.CommandHandlers;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Collections.Generic;
using GarneVel.CoreAddin.ContractHandlers.UpdateOffline;
using GarneVel.CoreAddin.ContractHandlers.OOBEContract;
using GarneVel.CoreAddin.ContractHandlers.UdcContract;
using GarneVel.CoreAddin.ContractHandlers.SelfSelectContract;
using GarneVel.CoreAddin.CustomEvents.IdleEvent;

namespace GarneVel.CoreAddin.Entry
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Handlers of this shape see only the payload string; the progress callback defaults to
        /// null, and the dispatcher passes on whatever callback its caller supplied.
        /// </summary>
        public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);

        /// <summary>
        /// Keys use the default string comparer, which is ordinal and case-sensitive, so "list-all"
        /// does not match "List-All". A duplicate key in either initializer throws
        /// ArgumentException during type initialization, and every later use of RequestDispatcher
        /// then throws TypeInitializationException. The field is readonly, but the dictionaries it
        /// holds can still be changed at run time.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>
            {
                {
                    "GarneVel.RegistryEvent",
                    new Dictionary<string, CommandHandler>
                    {
                        { "SubscribeRegChange", SubscribeCommand.Handle },
                        {
                            "UnSubscribeRegChange", UnSubscribeCommand.Handle
                        }
                    }
                },
                {
                    "GarneVel.AddinSetting",
                    new Dictionary<string, CommandHandler>
                    {
                        {
                            "DeleteSetting",
                            DeleteSettingCommand.Handle
                        },
                        {
                            "ReadAllSettings",
                            ReadAllSettingsCommand.Handle
                        },
                        {
                            "ReadSetting", ReadSettingCommand.Handle
                        },
                        {
                            "WriteSetting",
                            WriteSettingCommand.Handle
                        },
                        {
                            "DeleteTable",
                            DeleteTableCommand.Handle
                        }
                    }
                },
                {
                    "CustomerInfo.SelfSelect",
                    new Dictionary<string, CommandHandler>
                    {
                        {
                            "Update-Config",
                            UpdateSelfSelectCommand.Handle
                        },
                        {
                            "Get-Config",
                            GetSelfSelectCommand.Handle
                        }
                    }
                },
                {
                    "SystemUtilities.Registry-Get-KeyChildren",
                    new Dictionary<string, CommandHandler>
                    {
                        {
                            "Get-KeyChildren",
                            RequestKeyChildrenCommand.Handle
                        },
                        {
                            "Set-KeyChildren",
                            RequestSetKeyChildrenCommand.Handle
                        }
                    }
                },
                {
                    "VantageService.DeviceInfo",
                    new Dictionary<string, CommandHandler>
                    {
                        {"Get-DiskInfo", DiskInfoCommand.Handle},
                        {"Get-DeviceInfo", MachineInfoCommand.Handle},
                        {"Get-MemoryUsage", MemoryInfoCommand.Handle},
                        {
                            "Monitor-SystemPerformance",
                            SystemMonitorCommand.Handle
                        },
                        {"Monitor-PerformanceInfo", PerformanceInfoCommand.Handle}
                    }
                },
                {
                    "VantageService.OOBE",
                    new Dictionary<string, CommandHandler>
                    {
                        {"Calc-QuietPeriod", QuietPeriodCommand.Handle}
                    }
                },
                {
                    "GarneVel.ConfigInfo", new Dictionary<string, CommandHandler>
                    {
                        {"Get-ABParams", ABParamsCommand.Handle}
                    }
                },
                {
                    "Vantage.Components",
                    new Dictionary<string, CommandHandler>
                    {
                        {"List-All", ListAllComponentsCommand.Handle}
                    }
                },
                {
                    "Vantage.CoreBiosAssistant",
                    new Dictionary<string, CommandHandler>
                    {
                        {"Get-SupportFunction", BiosAssistantHandler.GetBiosCapability}
                    }
                },
                {
                    "Vantage.CommonShell", new Dictionary<string, CommandHandler>
                    {
                        {"Get-RunningShellInfo", RunningShellInfoCommand.GetRunningShellInfoHandle},
                        { "Set-RunningShellInfo", RunningShellInfoCommand.SetRunningShellInfoHandle}
                    }
                },
                {
                    "Vantage.BleDeviceMonitor", new Dictionary<string, CommandHandler>
                    {
                        {"Start", BleDeviceMonitorCommand.StartMonitorHandle},
                        {"Stop", BleDeviceMonitorCommand.StopMonitorHandle},
                        {"GetMonitorDevices", BleDeviceMonitorCommand.GetMonitorHandle},
                        {"ResetBleScan", BleScanCommand.ResetScanHandle},
                        {"StartBleScan", BleScanCommand.StartScanHandle},
                        {"StopBleScan", BleScanCommand.StopScanHandle}
                    }
                },
                {
                    "System.Utilities.CoreWlan", new Dictionary<string, CommandHandler>
                    {
                        {"Get-WlanBSSList", WlanInfoCommand.GetWlanBssListHandle}
                    }
                },
                {
                    "Vantage2Udc",
                    new Dictionary<string, CommandHandler>
                    {
                        {"MakeRequest", UdcMakeRequestCommand.MakeRequestHandle}
                    }
                }
            };

        /// <summary>
        /// A null request, or a null Contract or Command, makes the lookup throw; the catch below
        /// turns that into an error response rather than letting it escape.
        /// </summary>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both levels must match; a known contract with an unknown command falls through
                // to the second table instead of failing here.
                if (ContractHandlerMap.ContainsKey(req.Contract) &&
                    ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // The handler's response is returned unchanged; the caller's progress callback
                    // is forwarded so the handler can send intermediate responses.
                    return ContractHandlerMap[req.Contract][req.Command].Invoke(req.Payload, progressCallback);
                }

                // Example: contract "Vantage.BleDeviceMonitor" with command "NotifyIdle" exists as
                // a contract in the first table but lacks that command there, so the request
                // reaches ProcessExitCommand.Handle here.
                if (CompleteContractHandlerMap.ContainsKey(req.Contract) &&
                    CompleteContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // Handlers in this table get the full Request, including fields beyond the
                    // payload.
                    return CompleteContractHandlerMap[req.Contract][req.Command].Invoke(req, progressCallback);
                }

                // Example: contract "Vantage.Components" with command "List" gives ErrorCode 404
                // and ErrorDesc "Vantage.Components-List is not supported".
                return new Response
                {
                    ErrorDesc = $"{req.Contract}-{req.Command} is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.Response
                };
            }
            catch (Exception e)
            {
                // Every handler exception becomes a response whose code is the exception's
                // HResult; the response type is Response, as for the 404.
                return new Response { ErrorCode = e.HResult, ErrorDesc = e.Message, Type = ResponseType.Response };
            }
        }

        #region CompleteContractHandlerMap

        #region CompleteContractHelperDefine

        /// <summary>
        /// Same as CommandHandler except that the handler receives the whole Request instead of
        /// only its payload.
        /// </summary>
        public delegate Response CompleteCommandHandler(Request request, Action<Response> progressCallback = null);

        #endregion

        /// <summary>
        /// Consulted only after the payload-only table has no match, so adding one of these
        /// commands to that table would shadow the entry here.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CompleteCommandHandler>>
            CompleteContractHandlerMap = new Dictionary<string, Dictionary<string, CompleteCommandHandler>>
            {
                {
                    "Vantage.UpdateUI", new Dictionary<string, CompleteCommandHandler>
                    {
                        {"TriggerUpdate", UpdateOfflineCommand.Handle},
                        {"NeedRefresh", StatusManagerCommand.Handle},
                        {"GetLatestFolder", GetLatestFolderCommand.Handle}
                    }
                },
                {
                    "Vantage.BleDeviceMonitor", new Dictionary<string, CompleteCommandHandler>
                    {
                        {"NotifyIdle", ProcessExitCommand.Handle}
                    }
                }
            };

        #endregion CompleteContractHandlerMap
    }
}
