/*
 * Stops the widget host in response to a disable contract. If a callback was given, Handle first
 * reports a "received" progress response. It then asks the running host over RPC to quit. When the
 * host gives no response or a nonzero error code, it falls back to killing the host process by
 * name and executable path and clearing all stored widget host settings. Any exception produces a
 * failure response whose Payload holds the exception message as JSON.
 */
using System;
using QuabeTec.PayloadTypes;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using WidgetShared;
using WidgetShared.Utilities;

namespace QuabeTec.ContractHandlers
{
    public class DisableCommand
    {
        /// <summary>
        ///     Handle disable event
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            Logger.Info("[Handle] Disable Command Handle begin.");

            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };
            try
            {
                // The progress response is sent before the quit request, so the caller hears of
                // receipt even if a later step throws.
                if (progressCallback != null)
                {
                    var respProgress = new Response
                    {
                        Type = ResponseType.Progress
                    };
                    respProgress.Payload = "received";
                    progressCallback(respProgress);
                }

                // close existing process.
                var quitResponse =
                    Response.FromJson(
                        WidgetHostRpcClientHelper.SendContractToHost(AddinConstant.ContractForHostControl,
                            AddinConstant.QuitKey));
                // A null result covers a host that did not answer. Settings are cleared only on
                // this forced path, so a host that quits cleanly keeps them.
                if (quitResponse == null || quitResponse.ErrorCode != 0)
                {
                    var hostExePath = PathUtil.GetWidgetHostExePath();
                    ProcessUtil.KillProcessByName(PathUtil.GetHostName(), hostExePath);
                    WidgetHostStatusCommands.ClearAllSettings();
                }

                Logger.Info("Send quit command to host. response: " + quitResponse?.ToJson());

                Logger.Info("[Handle] Disable Command Handle success.");

                // Success is reported after either the clean quit or the forced kill path. Only an
                // exception leads to the failure branch.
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
                Logger.Error("[Handle] Disable Command failed error: " + e.Message);
            }

            return resp;
        }
    }
}
