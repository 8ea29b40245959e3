/*
 * Answers a contract request with whether the device is in its post-OOBE quiet period, as JSON.
 * The request payload is ignored. Any exception becomes an error response with the exception's
 * HResult and message.
 */
using System;
using GarneVel.CoreAddin.PayloadTypes.OOBE;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.OOBEContract
{
    public  class QuietPeriodCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback)
        {
            try
            {
                return new Response { Payload = CalculateQuietPeriod().ToJson() };
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
                return new Response { ErrorCode = ex.HResult, ErrorDesc = ex.Message };
            }
        }

        public static QuietPeriodResponse CalculateQuietPeriod()
        {

            // The first access to OOBETimeCountAgent runs its static constructor, which may start
            // the counting thread.
            return new QuietPeriodResponse { IsQuietPeriod = OOBETimeCountAgent.IsQuietPeriod() };
        }
    }
}
