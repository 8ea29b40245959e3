/*
 * Static request handlers pass work to one shared BiosAgent and return each result as JSON inside
 * the common success response. Each method gets the raw payload string and an optional progress
 * callback. Some parse the payload into a typed request first; others ignore it. A result object
 * is serialized directly, with a null-conditional call so that a null result becomes a null
 * Payload. A boolean or enum result is first wrapped in BiosProcResponse or LogoSettingResponse.
 * Nothing here catches exceptions, so they reach RequestDispatcher, which turns them into error
 * responses.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using SelveZo.Bios;
using SelveZo.PayloadTypes;
using SelveZo.SystemUtil;
using System;

namespace SelveZo.ContractHandlers
{
    public static class BiosHandler
    {
        /// <summary>
        /// The static constructor builds this once, and every handler in the class uses the same
        /// agent.
        /// </summary>
        private static readonly BiosAgent _biosAgent;
        static BiosHandler()
        {
            _biosAgent = new BiosAgent(new BiosAssistantProvider());
        }

        /// <summary>
        /// The payload and progress callback go to the agent unchanged.
        /// </summary>
        public static Response GetHardwareInfo(string payload, Action<Response> progressCallback = null)
        {
            var hardwareInfo = _biosAgent.GetHardwareInfo(payload, progressCallback);
            return HandlerUtils.MakeCommonReponse(hardwareInfo?.ToJson());
        }

        /// <summary>
        /// Two agent calls run in order, original spec then current spec, with the same payload and
        /// callback, so the caller gets both arrays in one JSON object.
        /// </summary>
        public static Response GetDeviceSpec(string payload, Action<Response> progressCallback = null)
        {
            DeviceSpec[] orgSpec = _biosAgent.GetOriginalSpec(payload, progressCallback);
            DeviceSpec[] curSpec = _biosAgent.GetCurrentSpec(payload, progressCallback);

            DeviceSpecWrapper wrapper = new DeviceSpecWrapper() { OrgSpecList = orgSpec, CurrentSpecList = curSpec };
            return HandlerUtils.MakeCommonReponse(wrapper.ToJson());
        }

        /// <summary>
        /// The payload and callback are unused, and the agent's boolean outcome becomes
        /// BiosProcResponse.Result. SetSetupUtility, SetInterruptMenu, RestartSystem and
        /// RecoveryLogo follow the same pattern.
        /// </summary>
        public static Response SetSecureWipe(string payload, Action<Response> progressCallback = null)
        {
            bool result = _biosAgent.SetSecureWipe();
            return HandlerUtils.MakeCommonReponse(new BiosProcResponse() { Result = result }.ToJson());
        }

        public static Response SetSetupUtility(string payload, Action<Response> progressCallback = null)
        {
            bool result = _biosAgent.SetSetupUtility();
            return HandlerUtils.MakeCommonReponse(new BiosProcResponse() { Result = result }.ToJson());
        }

        public static Response SetInterruptMenu(string payload, Action<Response> progressCallback = null)
        {
            bool result = _biosAgent.SetInterruptMenu();
            return HandlerUtils.MakeCommonReponse(new BiosProcResponse() { Result = result }.ToJson());
        }

        /// <summary>
        /// If the agent returns null, the response carries a null Payload rather than throwing.
        /// </summary>
        public static Response GetSupportFunction(string payload, Action<Response> progressCallback = null)
        {
            var supportFunctions= _biosAgent.GetSupportFunction();
            return HandlerUtils.MakeCommonReponse(supportFunctions?.ToJson());
        }

        public static Response RestartSystem(string payload, Action<Response> progressCallback = null)
        {
            var result = _biosAgent.RestartSystem();
            return HandlerUtils.MakeCommonReponse(new BiosProcResponse() { Result = result }.ToJson());

        }
        /// <summary>
        /// RequestDispatcher routes the command "Get-LogoDIYInfo" to this method.
        /// </summary>
        public static Response GetLogDIYInfo(string payload, Action<Response> progressCallback = null)
        {
            var result = _biosAgent.GetLogoDIYInfo();
            return HandlerUtils.MakeCommonReponse(result?.ToJson());

        }
        public static Response SetLogoDIY(string payload, Action<Response> progressCallback = null)
        {
            // The parsed request is used without a check, so any exception from parsing or from
            // the agent propagates to RequestDispatcher.
            var request = LogoDIYRequest.FromJson(payload);
            var result = _biosAgent.SetLogoDIY(request.LogoFilePath, request.DefaultWidth, request.DefaultHeight, request.FileHash);
            // Result is true only when the agent returns LogoSettingError.None, and ErrorCode
            // keeps the exact enum value so callers can tell failures apart.
            return HandlerUtils.MakeCommonReponse(new LogoSettingResponse() { Result = result == LogoSettingError.None, ErrorCode = result }.ToJson());
        }
        public static Response RecoveryLogo(string payload, Action<Response> progressCallback = null)
        {
            var result = _biosAgent.RecoveryLogo();
            return HandlerUtils.MakeCommonReponse(new BiosProcResponse() { Result = result }.ToJson());
        }

        public static Response ShowWindowsLoading(string payload, Action<Response> progressCallback = null)
        {
            // Only the ShowLoading flag from the payload reaches the agent.
            var request = ShowWindowsLoadingRequest.FromJson(payload);
            var result = _biosAgent.ShowWindowsLoading(request.ShowLoading);
            return HandlerUtils.MakeCommonReponse(new BiosProcResponse() { Result = result }.ToJson());
        }
        public static Response GetCurrentLogo(string payload, Action<Response> progressCallback = null)
        {
            // Only SizeRatio is used here; Title and AllFilterName are read by SelectLogo.
            var request = LogoRequest.FromJson(payload);
            var logoData = _biosAgent.GetCurrentLogo(request.SizeRatio);
            return HandlerUtils.MakeCommonReponse(logoData?.ToJson());
        }
        public static Response SelectLogo(string payload, Action<Response> progressCallback = null)
        {
            var request = LogoRequest.FromJson(payload);
            var logoData = _biosAgent.GetSelectLogo(request.SizeRatio, request.Title, request.AllFilterName);
            return HandlerUtils.MakeCommonReponse(logoData?.ToJson());
        }
        /// <summary>
        /// HandleType and Title from the payload choose how the agent handles the open-file dialog.
        /// </summary>
        public static Response HandleFileOpenDialog(string payload, Action<Response> progressCallback = null)
        {
            var request = HandleOpenFileRequest.FromJson(payload);
            var result = _biosAgent.HandleOpenFileDialog(request.HandleType, request.Title);
            return HandlerUtils.MakeCommonReponse(new BiosProcResponse() { Result = result }.ToJson());
        }
    }
}
