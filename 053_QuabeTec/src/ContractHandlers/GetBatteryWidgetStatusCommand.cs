using System;
using System.Threading.Tasks;
using QuabeTec.PayloadTypes;
using WidgetShared.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
#if UWP_CSWINRT
using ProcessUtil = WidgetShared.Utilities.ProcessUtil;
#endif

namespace QuabeTec.ContractHandlers
{
    public class GetBatteryWidgetStatusCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            Logger.Info("[Handle] GetBatteryWidgetStatus Command Handle begin.");

            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };

            resp.ErrorCode = 0;
            resp.ErrorDesc = "Succeed";

            // check running
            try
            {
                var widgetHostPath = PathUtil.GetWidgetHostExePath();
                var status = ProcessUtil.GetProcessStatusByName(PathUtil.GetHostName(), widgetHostPath);
                var statusResp = new GetBatteryWidgetHostStatusResponse
                {
                    IsRunning = "true"
                };
                if (status != 0)
                {
                    statusResp.IsRunning = "false";

                    // start host
                    ILocalSettingsManager settingsManager = new LocalSettingsManager();
                    if (settingsManager.IsWidgetEnabled())
                    {
                        Task.Run(() =>
                        {
                            Logger.Info("begin to restart BatteryWidgetHost by status record");
                            ProcessUtil.LaunchWidget("--StartWhenCheckStatus", "GetBatteryWidgetStatus");
                        });

                        statusResp.IsRunning = "true";
                    }
                }

                resp.Payload = statusResp.ToJson();

                Logger.Info("[Handle] GetBatteryWidgetStatus Command Handle Success.");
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
                Logger.Error("[Handle] GetBatteryWidgetStatus  Command failed error: " + e.Message);
            }

            return resp;
        }
    }
}
