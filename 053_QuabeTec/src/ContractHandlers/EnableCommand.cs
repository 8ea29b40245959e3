/*
 * Starts the widget host executable in response to an enable contract. The JSON payload may carry
 * a StartupParameter whose Param string is appended to the command line; if it does not, a default
 * entry is used. The AMO flag from AmoAgent adds one more switch. A failed launch or any exception
 * yields ErrorCode -1, and only the exception case fills Payload.
 */
using System;
using QuabeTec.Model;
using QuabeTec.PayloadTypes;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using WidgetShared.Utilities;

namespace QuabeTec.ContractHandlers
{
    public class EnableCommand
    {
        /// <summary>
        ///     Handle enable event
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            Logger.Info("[Handle] Enable Command Handle begin.");

            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };

            // This default is used when the payload is empty or cannot be parsed. A parse error is
            // only logged, and the launch still goes ahead with the default.
            var startupPara = new StartupParameter {Param = string.Empty};
            try
            {
                if (!string.IsNullOrEmpty(payload))
                {
                    startupPara =
                        Evritra.VantageService.Utilities.SerializeUtil.Serialization<StartupParameter>.FromJson(payload);
                }
            }
            catch (Exception e)
            {
                Logger.Error("parser payload error: " + e.Message + ", payload: " + payload + " ");
            }

            try
            {
                // launch the exe
                var hostDir = PathUtil.GetWidgetHostDir();
                var hostExePath = PathUtil.GetWidgetHostExePath();

                // Example: with no Param and AMO off, the arguments are "--StartByContractEnable
                // --entry containerwidget". With Param "--entry foo" and AMO on, they become
                // "--StartByContractEnable --entry foo --AMO".
                var startCmd = "--StartByContractEnable";
                if (string.IsNullOrEmpty(startupPara.Param))
                {
                    startCmd += " --entry containerwidget";
                }
                else
                {
                    startCmd = startCmd + " " + startupPara.Param;
                }

                if (AmoAgent.GetInstance().IsAmo)
                {
                    startCmd += " --AMO";
                }

                // StartProcess runs the executable with hostDir as its directory. A false return
                // ends the call early and leaves Payload as string.Empty.
                if (!ProcessUtil.StartProcess(hostDir, hostExePath, startCmd))
                {
                    Logger.Error("[Handle] StartProcess failed.");
                    resp.ErrorCode = -1;
                    resp.ErrorDesc = "Failed,Start process failed.";

                    return resp;
                }

                Logger.Info("[Handle] Enable Command Handle success.");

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
                Logger.Error("[Handle] Enable Command Handle failed error: " + e.Message);
            }

            return resp;
        }
    }
}
