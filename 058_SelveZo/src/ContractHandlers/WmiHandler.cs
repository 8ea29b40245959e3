/*
 * Static request handlers forward work to one WmiAgent, and a few GPU calls go to GPUInfoHandler's
 * native bridge. Setters parse the payload into a typed object, such as IOControlRequest,
 * BiosSettings, AdvancedGPUModeStatusData or GPUModeStatusData, before calling the agent. Getters
 * ignore the payload. Each result becomes JSON inside HandlerUtils' common success response. Where
 * the agent returns an object, a null-conditional call lets a null result give a null Payload.
 * NotifyDGPUStatus is not a request handler; EventDispatcher calls it when a device changes.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using SelveZo.PayloadTypes;
using SelveZo.WMI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SelveZo.ContractHandlers
{
    public static class WmiHandler
    {
        /// <summary>
        /// The static constructor builds this once, and every method in the class uses the same
        /// agent.
        /// </summary>
        private static readonly WmiAgent _wmiAgent;
        static WmiHandler()
        {
            _wmiAgent = new WmiAgent(new WmiProvider());
        }
        public static Response GetIOControl(string payload, Action<Response> progressCallback = null)
        {
            var items = _wmiAgent.GetIOControlItems();
            // The item collection from the agent is wrapped in IOControlResponse rather than
            // serialized on its own.
            return HandlerUtils.MakeCommonReponse(new IOControlResponse() { IOControlItems = items }.ToJson());
        }
        public static Response SetIOControl(string payload, Action<Response> progressCallback = null)
        {
            // The parsed request goes straight to the agent, and the boolean outcome is reported
            // in BiosProcResponse.
            var iocontrolTask = IOControlRequest.FromJson(payload);
            var result = _wmiAgent.SetIOControlItem(iocontrolTask);
            return HandlerUtils.MakeCommonReponse(new BiosProcResponse() { Result = result }.ToJson());
        }

        public static Response GetBiosCapability(string payload, Action<Response> progressCallback = null)
        {
            var capbilities = _wmiAgent.GetBiosCapability();
            return HandlerUtils.MakeCommonReponse(capbilities?.ToJson());
        }

        /// <summary>
        /// EventDispatcher passes 1 when a device arrives and 0 for any other device-change
        /// trigger.
        /// </summary>
        public static void NotifyDGPUStatus(uint status)
        {
            _wmiAgent.NotifyDGPUStatus(status);
        }

        public static Response SetSuperBoost(string payload, Action<Response> progressCallback = null)
        {
            // BiosSettings is the payload shape for both SetSuperBoost and SetFnCtrlSwap.
            var data = BiosSettings.FromJson(payload);
            var result = _wmiAgent.SetSuperBoost(data);
            return HandlerUtils.MakeCommonReponse(result?.ToJson());
        }
        public static Response GetSuperBoost(string payload, Action<Response> progressCallback = null)
        {
            var result = _wmiAgent.GetSuperBoost();
            return HandlerUtils.MakeCommonReponse(result?.ToJson());
        }

        public static Response GetFnCtrlSwap(string payload, Action<Response> progressCallback = null)
        {
            var result = _wmiAgent.GetFnCtrlSwap();
            return HandlerUtils.MakeCommonReponse(result?.ToJson());
        }

        public static Response SetFnCtrlSwap(string payload, Action<Response> progressCallback = null)
        {
            var data = BiosSettings.FromJson(payload);
            var result = _wmiAgent.SetFnCtrlSwap(data);
            return HandlerUtils.MakeCommonReponse(result?.ToJson());
        }

        public static Response GetDDSCapbility(string payload, Action<Response> progressCallback = null)
        {
            // A new object is filled by reference. Only its fields reach the response; the boolean
            // result of GPUInfoHandler.GetDDSCapbility is not included.
            DDSCapbilityData ddscap = new DDSCapbilityData();
            GPUInfoHandler.GetDDSCapbility(ref ddscap);
            return HandlerUtils.MakeCommonReponse(ddscap.ToJson());
        }

        public static Response SetShowDDS(string payload, Action<Response> progressCallback = null)
        {
            // The raw payload goes unparsed to the native DDSShow call.
            var result = GPUInfoHandler.SetShowDDS(payload);
            return HandlerUtils.MakeCommonReponse(new ShowDDSData() { Result = result }.ToJson());
        }

        public static Response GetAdvancedGPUCapbility(string payload, Action<Response> progressCallback = null)
        {
            AdvancedGPUCapbilityData advancedGpuCap = new AdvancedGPUCapbilityData();
            // The agent fills the capability object by reference, and the filled object is
            // serialized.
            _wmiAgent.AdvancedGPUCapbility(ref advancedGpuCap);
            return HandlerUtils.MakeCommonReponse(advancedGpuCap.ToJson());
        }

        public static Response GetAdvancedGPUMode(string payload, Action<Response> progressCallback = null)
        {
            string gpuMode = _wmiAgent.GetAdvancedGPUMode();
            return HandlerUtils.MakeCommonReponse(new AdvancedGPUModeStatusData() { GpuMode = gpuMode }.ToJson());
        }

        public static Response SetAdvancedGPUMode(string payload, Action<Response> progressCallback = null)
        {
            var data = AdvancedGPUModeStatusData.FromJson(payload);
            bool result = _wmiAgent.SetAdvancedGPUMode(data);
            return HandlerUtils.MakeCommonReponse(new AdvancedGPUModeSetResponse() { Result = result }.ToJson());
        }

        public static Response GetGPUMode(string payload, Action<Response> progressCallback = null)
        {
            // The mode is carried as the GPUModeStatus value in the IGPUMode field.
            GPUModeStatus gpuMode = _wmiAgent.GetGPUMode();
            return HandlerUtils.MakeCommonReponse(new GPUModeStatusData() { IGPUMode = gpuMode }.ToJson());
        }

        public static Response SetGPUMode(string payload, Action<Response> progressCallback = null)
        {
            var data = GPUModeStatusData.FromJson(payload);
            // The agent gets an empty list to fill. It comes back beside the result in the same
            // GPUModeSetData shape that GPUInfoHandler.GPUProcessInfo returns.
            List<ProcessItem> processList = new List<ProcessItem>();
            bool result = _wmiAgent.SetGPUMode(data, processList);
            return HandlerUtils.MakeCommonReponse(new GPUModeSetData() { Result = result, ProcessList = processList }.ToJson());
        }
        public static Response CheckBiosPasswordSet(string payload, Action<Response> progressCallback = null)
        {
            var result = _wmiAgent.CheckBiosPasswordSet();
            return HandlerUtils.MakeCommonReponse(result?.ToJson());
        }
    }
}
