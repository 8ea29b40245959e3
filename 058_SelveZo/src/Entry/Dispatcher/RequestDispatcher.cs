/*
 * Each request goes to its handler through a two-level lookup: contract name first, then command
 * name. Only the "Bios.Assistant" contract is registered. Its commands point to BiosHandler,
 * WmiHandler and GPUInfoHandler methods that share the signature (payload, progress callback)
 * returning Response. An unknown contract and command pair gets an error response with code 404.
 * Any exception from the lookup or the handler is caught and returned with its HResult and
 * message, so none escapes to AddinEntry.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using SelveZo.ContractHandlers;
using System;
using System.Collections.Generic;

namespace SelveZo.Entry.Dispatcher
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// The readonly field fixes only the outer reference; the dictionaries themselves can still
        /// change. Keys are matched case-sensitively, so Contract "Bios.Assistant" with Command
        /// "Get-GPUMode" reaches WmiHandler.GetGPUMode, but "get-gpumode" does not.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap
               = new Dictionary<string, Dictionary<string, CommandHandler>>()
        {
            {
                "Bios.Assistant", new Dictionary<string, CommandHandler>()
                {
                    {"Get-HardwareInfo", BiosHandler.GetHardwareInfo},
                    {"Get-DeviceSpec", BiosHandler.GetDeviceSpec },
                    {"Get-SupportFunction", BiosHandler.GetSupportFunction },
                    {"Set-SetupUtility", BiosHandler.SetSetupUtility },
                    {"Set-InterruptMenu", BiosHandler.SetInterruptMenu },
                    {"Set-SecureWipe", BiosHandler.SetSecureWipe },
                    {"Do-RestartSystem", BiosHandler.RestartSystem},
                    {"Get-LogoDIYInfo", BiosHandler.GetLogDIYInfo},
                    {"Set-LogoDIY", BiosHandler.SetLogoDIY},
                    {"Do-RecoveryLogo", BiosHandler.RecoveryLogo},
                    {"Do-ShowWindowsLoading", BiosHandler.ShowWindowsLoading},
                    {"Get-CurrentLogo", BiosHandler.GetCurrentLogo},
                    {"Do-SelectLogo", BiosHandler.SelectLogo},
                    {"Do-HandleOpenFileDialog", BiosHandler.HandleFileOpenDialog},
                    {"Get-DDSCapbility", WmiHandler.GetDDSCapbility},
                    {"Set-ShowDDS", WmiHandler.SetShowDDS},
                    {"Get-AdvancedGPUCapbility", WmiHandler.GetAdvancedGPUCapbility},
                    {"Get-AdvancedGPUMode", WmiHandler.GetAdvancedGPUMode},
                    {"Set-AdvancedGPUMode", WmiHandler.SetAdvancedGPUMode},
                    {"Get-GPUMode", WmiHandler.GetGPUMode},
                    {"Set-GPUMode", WmiHandler.SetGPUMode},
                    {"Get-GPUProcessInfo", GPUInfoHandler.GPUProcessInfo},
                    {"Set-KillProcess", GPUInfoHandler.KillProcess},
                    {"Get-IOControl", WmiHandler.GetIOControl},
                    {"Set-IOControl", WmiHandler.SetIOControl},
                    {"Get-SuperBoost", WmiHandler.GetSuperBoost },
                    {"Set-SuperBoost", WmiHandler.SetSuperBoost },
                    {"Get-BiosCapability", WmiHandler.GetBiosCapability},
                    {"Check-BiosPasswordSet", WmiHandler.CheckBiosPasswordSet},
                }
            }
        };
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // A null Contract or Command makes ContainsKey throw ArgumentNullException, and
                // the catch below reports it.
                if (ContractHandlerMap.ContainsKey(req.Contract) &&
                        ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                else
                {
                    // For example, an unregistered command "Foo" gives ErrorDesc
                    // "Bios.Assistant-Foo is not supported".
                    return new Response() { ErrorDesc = req.Contract + "-" + req.Command + " is not supported", ErrorCode = 404, Type = ResponseType.Regular };
                }
            }
            catch (Exception ex)
            {
                // The exception's HResult becomes the error code, so callers get a nonzero code in
                // place of an exception.
                return new Response() { ErrorCode = ex.HResult, ErrorDesc = ex.Message, Type = ResponseType.Regular };
            }
        }
    }
}
