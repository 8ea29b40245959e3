/*
 * Answers whether the battery widget is supported on this machine. It runs four capability checks
 * and returns "true" or "false" as a plain string payload. An exception from any check becomes an
 * error response.
 */
using System;
using QuabeTec.PayloadTypes;
using QuabeTec.Util;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;

namespace QuabeTec.ContractHandlers
{
    public class GetBatteryWidgetCapabilityCommand
    {
        /// <summary>
        ///     Handle GetBatteryWidgetCapability command
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            Logger.Info("[Handle] GetBatteryWidgetCapability Command Handle begin.");

            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };

            try
            {
                // && short-circuits, so checking stops at the first failure. For example, if the
                // EM driver check fails, the ITS, server and plugin checks never run.
                var ret = CapabilityCheck.IsEMDriverOK() && CapabilityCheck.IsITSDriverVersionOK() &&
                          CapabilityCheck.IsITSServerOK() && CapabilityCheck.IsIdeaNoteBookPluginOK();

                resp.Payload = ret ? "true" : "false";

                resp.ErrorCode = 0;
                resp.ErrorDesc = "Succeed";
                Logger.Info("[Handle] GetBatteryWidgetCapability Command Handle Success.");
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
                Logger.Error("[Handle] GetBatteryWidgetCapability  Command failed error: " + e.Message);
            }

            return resp;
        }
    }
}
