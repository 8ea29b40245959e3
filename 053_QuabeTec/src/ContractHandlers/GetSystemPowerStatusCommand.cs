using System;
using QuabeTec.PayloadTypes;
using Windows.System.Power;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
#if UWP_CSWINRT
using PowerManager = global::Windows.System.Power.PowerManager;
#endif

namespace QuabeTec.ContractHandlers
{
    public class GetSystemPowerStatusCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            Logger.Info("[Handle] GetSystemPowerStatus Command Handle begin.");

            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };

            try
            {
                var statusResp = new GetSysPowerStatusResponse
                {
                    BatteryFlag = (byte) PowerManager.BatteryStatus,
                    Percentage = PowerManager.RemainingChargePercent,
                    RemainingTime = PowerManager.RemainingDischargeTime.TotalMinutes
                };
                resp.Payload = statusResp.ToJson();

                resp.ErrorCode = 0;
                resp.ErrorDesc = "Succeed";
                Logger.Info("[Handle] GetSystemPowerStatus Command Handle Success.");
            }
            catch (Exception e)
            {
                var errResp = new ExceptionResponse
                {
                    Message = e.Message
                };
                resp.Payload = errResp.ToJson();
                resp.ErrorCode = -1;
                resp.ErrorDesc = "Failed";
                Logger.Error("[Handle] GetSystemPowerStatusCommand failed error: " + e.Message);
            }

            return resp;
        }
    }
}
