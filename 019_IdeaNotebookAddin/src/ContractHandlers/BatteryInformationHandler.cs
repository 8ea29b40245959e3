/*
 * Answers two battery-information commands, capability and current battery information. Each asks
 * the IBatteryInformation source held in a static field and wraps its result as a JSON payload in
 * a COMPLETED Success response. Any exception from the source becomes an error response through
 * RequestDispatcher.HandleException instead of escaping to the caller.
 */
using Evritra.Modern.Contracts.BatteryInformation;
using Evritra.VantageService.Utilities.Contract;
using System;
using Evritra.VantageService.Utilities.SerializeUtil;
using IdeaNotebookAddin.Entry;
using ErrorCodeType = Evritra.Modern.Contracts.Keyboard.ErrorCodeType;

namespace IdeaNotebookAddin.ContractHandlers
{
    public static class BatteryInformationHandler
    {

        /// <summary>
        /// Filled from IdeaNotebookAgent.GetInstance() when the class is first used. SetMockBatInfo
        /// replaces it for every later call, so a test substitute has to be set before the handlers
        /// run.
        /// </summary>
        private static IBatteryInformation batteryInformation = IdeaNotebookAgent.GetInstance();

        public static void SetMockBatInfo(IBatteryInformation batInfo)
        {
            batteryInformation = batInfo;
        }

        /// <summary>
        /// Both the payload and progressCallback are ignored; the parameters exist only so the
        /// method fits RequestDispatcher.CommandHandler.
        /// </summary>
        public static Response GetCapability(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                CapabilityResponse response = batteryInformation.GetCapability();
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.Success,
                    ErrorDesc = ErrorCodeType.Success.ToString(),
                    Payload = response.ToJson(),
                    Type = ResponseType.COMPLETED
                };
            }
            catch (Exception ex)
            { 
                return RequestDispatcher.HandleException(ex);
            }
        }

        public static Response GetBatteryInformation(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                BatteryInformationResponse response =batteryInformation.GetBatteryInformation();
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.Success,
                    ErrorDesc = ErrorCodeType.Success.ToString(),
                    Payload = response.ToJson(),
                    Type = ResponseType.COMPLETED
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }
    }
}
