using System;
using QuabeTec.Model;
using QuabeTec.PayloadTypes;
#if UWP_CSWINRT
using AddinSetting = Evritra.VantageService.Utilities.Addin.AddinSetting;
#endif
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;

namespace QuabeTec.ContractHandlers
{
    public class WidgetHostStatusCommands
    {
        public static Response ReadHandle(string payload, Action<Response> progressCallback = null)
        {
            Logger.Info("[Handle] Read-WidgetHostStatus Command Handle begin.");

            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };
            try
            {
                var request = Evritra.VantageService.Utilities.SerializeUtil.Serialization<WidgetWidgetStatusSettingRequest>
                    .FromJson(payload);

                var responsePayload = new WidgetWidgetStatusSettingResponse();

                foreach (var key in request.Keys)
                {
                    var item = new WidgetWidgetStatusSetting
                    {
                        Key = key,
                        Value = AddinSetting.CurrentUser.Read(key)
                    };
                    responsePayload.Settings.Add(item);
                }

                resp.Payload = responsePayload.ToJson();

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
                Logger.Error("Exception while handling Read-WidgetHostStatus command. ErrMsg: " + e.Message);
            }

            return resp;
        }

        public static Response WriteHandle(string payload, Action<Response> progressCallback = null)
        {
            Logger.Info("[Handle] Write-WidgetHostStatus Command Handle begin.");

            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };
            try
            {
                var keyValues = Evritra.VantageService.Utilities.SerializeUtil.Serialization<WidgetWidgetStatusSettingResponse>
                    .FromJson(payload);

                var responsePayload = new WidgetWidgetStatusSettingResponse();

                foreach (var setting in keyValues.Settings)
                {
                    var item = new WidgetWidgetStatusSetting
                    {
                        Key = setting.Key,
                        Value = AddinSetting.CurrentUser.Write(setting.Key, setting.Value).ToString()
                    };
                    responsePayload.Settings.Add(item);
                }

                resp.Payload = responsePayload.ToJson();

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
                Logger.Error("Exception while handling Write-WidgetHostStatus command. ErrMsg: " + e.Message);
            }

            return resp;
        }

        public static void ClearAllSettings()
        {
            var allKeys = AddinSetting.CurrentUser.AllSettings?.Keys;
            if (allKeys != null)
                foreach (var item in allKeys)
                {
                    AddinSetting.CurrentUser.Delete(item);
                }
        }
    }
}
