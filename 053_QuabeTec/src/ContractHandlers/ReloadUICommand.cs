/*
 * Asks the running widget host to reload its UI by sending the reload key over the host-control
 * RPC contract, then reports whether the host accepted. Unlike the disable handler, there is no
 * fallback. A missing response or a nonzero host error code becomes ErrorCode -1 with an
 * explanatory ErrorDesc and an empty Payload. Exceptions, including those from the RPC call or
 * JSON parsing, become ErrorCode -1 with the message in Payload.
 */
using System;
using QuabeTec.PayloadTypes;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using WidgetShared;
using WidgetShared.Utilities;

namespace QuabeTec.ContractHandlers
{
    public class ReloadUICommand
    {
        /// <summary>
        ///     Handle reloadUI event
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            Logger.Info("[Handle] ReloadUI Command Handle begin.");

            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };
            try
            {
                var reloadUiResponse =
                    Response.FromJson(
                        WidgetHostRpcClientHelper.SendContractToHost(AddinConstant.ContractForHostControl,
                            AddinConstant.ReloadUIKey));

                // The host reply is logged before it is checked, so failed replies are recorded
                // too. The null-conditional keeps a null reply from throwing here.
                Logger.Info("Send ReloadUI command to host. response: " + reloadUiResponse?.ToJson());

                if (reloadUiResponse == null || reloadUiResponse.ErrorCode != 0)
                {
                    resp.ErrorCode = -1;
                    resp.ErrorDesc = "Failed, Widget host can not reload ui.";

                    return resp;
                }

                Logger.Info("[Handle] ReloadUI Command Handle success.");

                resp.ErrorCode = 0;
                resp.ErrorDesc = "Succeed";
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
                Logger.Error("[Handle] ReloadUI Command Handle failed error: " + e.Message);
            }

            return resp;
        }
    }
}
