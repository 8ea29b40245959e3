using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using GarneVel;
using System;
using WidgetShared.Model;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Asks the widget add-in, through the service, to register or unregister the session events
    /// that start the widget at logon and unlock.
    /// </summary>
    public static class TriggerRegisterSpecificEventHelper
    {
        private const string ServiceClientId = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
        private const string WidgetContract = "BatteryWidget";

        public static bool TriggerRegister()
        {
            return Send("TriggerRegisterSpecificEvent");
        }

        public static bool TriggerUnregister()
        {
            return Send("TriggerUnRegisterSpecificEvent");
        }

        private static bool Send(string command)
        {
            try
            {
                var request = new Request
                {
                    Contract = WidgetContract,
                    Command = command,
                    Payload = new TriggerRegisterSpecificEventParameter { Key = AddinConstant.TriggerRegisterSpecificEventkey }.ToJson()
                };
                var response = Response.FromJson(new RpcClient(ServiceClientId).MakeRequest(request.ToJson()));
                LogUtil.Logger.Info(command + " response: " + response?.ToJson());
                return response != null && response.ErrorCode == 0;
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error(command + " failed: " + e.Message);
            }

            return false;
        }
    }
}
