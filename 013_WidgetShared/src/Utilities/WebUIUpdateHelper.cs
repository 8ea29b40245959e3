using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using GarneVel;
using System;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Asks the service's web UI updater (contract Vantage.UpdateUI) to fetch new web UI packages,
    /// whether a fetched one waits to be shown, and which folder holds the newest packages.
    /// </summary>
    public class WebUIUpdateHelper
    {
        private const string ServiceClientId = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
        private const string UpdateUiContract = "Vantage.UpdateUI";

        private static readonly WebUIUpdateHelper Instance = new WebUIUpdateHelper();

        private WebUIUpdateHelper()
        {
        }

        public static WebUIUpdateHelper GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// True when the service took the update request.
        /// </summary>
        public bool TriggerUpdate()
        {
            var response = Send("TriggerUpdate");
            return response != null && response.ErrorCode == 0;
        }

        /// <summary>
        /// True when the service answers "true": a newer web UI was fetched and the page should
        /// be reloaded.
        /// </summary>
        public bool NeedRefresh()
        {
            var response = Send("NeedRefresh");
            return response != null && response.ErrorCode == 0
                && bool.TryParse(response.Payload?.Trim('"'), out var needRefresh) && needRefresh;
        }

        /// <summary>
        /// The folder of the newest fetched packages, or an empty string when there is none.
        /// </summary>
        public string GetLatestFolder()
        {
            var response = Send("GetLatestFolder");
            if(response == null || response.ErrorCode != 0 || string.IsNullOrEmpty(response.Payload))
            {
                return string.Empty;
            }

            return response.Payload;
        }

        private Response Send(string command)
        {
            try
            {
                var request = new Request { Contract = UpdateUiContract, Command = command, Payload = string.Empty };
                var response = Response.FromJson(new RpcClient(ServiceClientId).MakeRequest(request.ToJson()));
                LogUtil.Logger.Info(UpdateUiContract + " " + command + " response: " + response?.ToJson());
                return response;
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error(UpdateUiContract + " " + command + " failed: " + e.Message);
            }

            return null;
        }
    }
}
