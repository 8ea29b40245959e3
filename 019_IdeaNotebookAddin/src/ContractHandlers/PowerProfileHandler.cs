using Evritra.Modern.Contracts.PowerProfile;
using Evritra.VantageService.Utilities.Contract;
using System;
using Evritra.VantageService.Utilities.SerializeUtil;
using IdeaNotebookAddin.Entry;
using ErrorCodeType = Evritra.Modern.Contracts.Keyboard.ErrorCodeType;

namespace IdeaNotebookAddin.ContractHandlers
{
    /// <summary>
    /// Handlers of the PowerProfile contract; the agent does the work.
    /// </summary>
    public static class PowerProfileHandler
    {
        private static IPowerProfile powerProfile = IdeaNotebookAgent.GetInstance();

        public static Response GetCapability(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                return Completed(powerProfile.GetCapability().ToJson());
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        public static Response GetPowerPlan(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                return Completed(powerProfile.GetPowerPlan().ToJson());
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        public static Response GetUsbChargingMode(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                return Completed(powerProfile.GetUSBChargingMode().ToJson());
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        public static Response SetUsbChargingMode(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                var request = Serialization<PowerProfileRequest>.FromJson(payload);
                return Completed(powerProfile.SetUSBChargingMode(request).ToJson());
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        private static Response Completed(string payload)
        {
            return new Response
            {
                ErrorCode = (int)ErrorCodeType.Success,
                ErrorDesc = ErrorCodeType.Success.ToString(),
                Payload = payload,
                Type = ResponseType.COMPLETED
            };
        }
    }
}
