/*
 * Answers a contract request with the WLAN BSS list from WlanInfoMonitor, as JSON. The request
 * payload is ignored.
 */
using System;
using GarneVel.CoreAddin.ContractHandlers.WlanInfoContract.Config;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.WlanInfoContract
{
    class WlanInfoCommand
    {
        public static Response GetWlanBssListHandle(string payload, Action<Response> progressCallback)
        {
            // The response starts out as a success. An exception turns it into error 498, and a
            // null list leaves Payload null but still reports success.
            Response response= new Response() { ErrorCode = 0, ErrorDesc = "Succeed" };
            try
            {
                response.Payload = WlanInfoMonitor.GetWlanBssList()?.ToJson();
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                response.ErrorCode= 498;
                response.ErrorDesc =$"GetWlanBssList exception:{e.Message}";

            }
            return response;
        }

       
    }
}
