using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using GarneVel;
using Newtonsoft.Json.Linq;
using System;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Whether the widget runs in AMO mode (shown and hidden by a hot key) and how this host was
    /// started. IsAmo is the service's device filter answer for the AMO hypothesis, asked once
    /// per process.
    /// </summary>
    public class AmoAgent
    {
        private const string ServiceClientId = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
        private const string AmoHypothesis = "HypothesisGroups.AMO";

        private static readonly AmoAgent Instance = new AmoAgent();

        private readonly Lazy<bool> _isAmo = new Lazy<bool>(QueryAmoHypothesis);

        private AmoAgent()
        {
        }

        public static AmoAgent GetInstance()
        {
            return Instance;
        }

        public bool IsAmo => _isAmo.Value;

        public bool IsLaunchedByAmoHotKey { get; set; }

        public bool IsStartWithAmoParam { get; set; }

        /// <summary>
        /// True only for a result that reads as true; no answer, an error or any other result is
        /// false.
        /// </summary>
        private static bool QueryAmoHypothesis()
        {
            try
            {
                var request = new Request
                {
                    Contract = "Utilities.DeviceFilter",
                    Command = "calc",
                    Payload = new JObject { ["var"] = AmoHypothesis }.ToString(Newtonsoft.Json.Formatting.None)
                };
                var response = Response.FromJson(new RpcClient(ServiceClientId).MakeRequest(request.ToJson()));
                if(response == null || response.ErrorCode != 0 || string.IsNullOrEmpty(response.Payload))
                {
                    LogUtil.Logger.Info("AMO hypothesis has no result, error: " + response?.ErrorCode);
                    return false;
                }

                var result = JObject.Parse(response.Payload)["result"];
                var isAmo = result != null && bool.TryParse(result.ToString(), out var value) && value;
                LogUtil.Logger.Info("AMO hypothesis: " + isAmo);
                return isAmo;
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Query AMO hypothesis failed: " + e.Message);
            }

            return false;
        }
    }
}
