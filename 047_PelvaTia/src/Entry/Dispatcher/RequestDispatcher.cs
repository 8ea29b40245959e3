/*
 * Turns a host Request into a Response. The contract and command names pick a handler from a
 * two-level table, the on-change command is routed separately to its Request-based handler, and
 * unknown pairs get a 404 reply. Any exception becomes a Response carrying its HResult and
 * message.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using PelvaTia.ContractHandlers.Spectrum;
using Spectrum.Contract;
using PelvaTia.PayloadTypes.Spectrum;

namespace PelvaTia.Entry.Dispatcher
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Maps contract name to command name to handler, keyed by the strings from
        /// OLEDContractConstants with ordinal, case-sensitive comparison. Handlers in this table
        /// receive only the payload string.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>
            {
                [OLEDContractConstants.Get.ContractName] = new Dictionary<string, CommandHandler>
                {
                    [OLEDContractConstants.Get.CommandNameGetCapability] = SpectrumGetCapabilityCommand.Handle,
                    [OLEDContractConstants.Get.CommandNameGetDisplaySettings] = SpectrumGetDisplaySettingsCommand.Handle,
                    [OLEDContractConstants.Get.CommandNameSetDisplaySettings] = SpectrumSetDisplaySettingsCommand.Handle,
                    [OLEDContractConstants.Get.CommandNameResetDisplaySettings] = SpectrumResetDisplaySettingsCommand.Handle
                }
            };

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {

                // Both levels are checked before indexing so that a missing command doesn't throw
                // KeyNotFoundException; a null Contract or Command throws ArgumentNullException
                // and ends in the catch.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                // The on-change command is kept out of the table because its handler needs the
                // whole Request, including the cancel handle.
                if (req.Contract.Equals(OLEDContractConstants.Get.ContractName) && req.Command.Equals(OLEDContractConstants.Get.CommandNameGetDisplaySettingsOnSystemChange))
                {
                    // Runs synchronously on a worker thread and answers with the handler's response.
                    return System.Threading.Tasks.Task.Run(() => SpectrumGetDisplaySettingOnChangeCommand.Handle(req, progressCallback)).Result;
                }
                // Unsupported pairs get error code 404 with a description such as
                // "SystemManagement.Spectrum-Get-Foo is not supported".
                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.Single
                };
            }
            catch (Exception e)
            {
                // An exception from the worker task arrives through .Result wrapped in an
                // AggregateException, so the code and message reported are those of the wrapper.
                return new Response
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message,
                    Type = ResponseType.Single
                };
            }
        }
    }
}
