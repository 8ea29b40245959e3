/*
 * Reads the battery state through the instance from PowerHelperFactory and returns it as JSON in a
 * UNARY response. Handle ignores its payload and progress callback and calls GetPowerStatus, which
 * copies the flag, percentage and remaining time into GetSysPowerStatusResponse. Any exception,
 * including one from the factory, is logged and answered with an empty payload.
 */
using QuabeTec.PayloadTypes;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using System;

namespace QuabeTec.ContractHandlers
{
    class GetSystemPowerStatusCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback)
        {
            return GetPowerStatus(payload);
        }

        private static Response GetPowerStatus(string payload)
        {
            try
            {
                var provider = PowerHelperFactory.GetInstance();
                var getPortableBatteryResult = provider.GetPortableBattery();

                var power = new GetSysPowerStatusResponse()
                {
                    BatteryFlag = getPortableBatteryResult.PowerStatus.BatteryFlag,
                    Percentage = getPortableBatteryResult.PowerStatus.Percentage,
                    RemainingTime = getPortableBatteryResult.PowerStatus.RemainingTime
                };

                return new Response()
                {
                    Payload = power.ToJson(),
                    Type = ResponseType.UNARY
                };
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Get SysPower status failed. Caused by {e.Message}");
                // No error code or description is set here, so the empty payload is what tells the
                // caller the read failed.
                return new Response()
                {
                    Payload = "",
                    Type = ResponseType.UNARY
                };
            }
        }
    }
}
