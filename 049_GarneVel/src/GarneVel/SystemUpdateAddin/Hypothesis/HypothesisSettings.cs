using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using GarneVel.SystemUpdateAddin.PayloadTypes;
using GarneVel.SystemUpdateAddin.Utilities.RpcClients;
using Newtonsoft.Json;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Whether each app cancels an update during do-not-disturb, from the device filter's
    /// HypothesisGroups (asked over RPC once); false where the filter does not answer.
    /// </summary>
    public class HypothesisSettings
    {
        private static HypothesisSettings _instance;
        private static readonly object _lock = new object();

        public bool CancelUpdateDueToDND { get; private set; }
        public bool LE_CancelUpdateDueToDND { get; private set; }
        public bool Baiying_CancelUpdateDueToDND { get; private set; }
        public bool LDO_CancelUpdateDueToDND { get; private set; }

        public static HypothesisSettings GetInstance()
        {
            lock (_lock)
            {
                return _instance ?? (_instance = Load(new SURpcClient()));
            }
        }

        internal static HypothesisSettings Load(IRpcClient rpcClient)
        {
            var settings = new HypothesisSettings();
            try
            {
                var request = new CalcRequest
                {
                    Contract = "Utilities.DeviceFilter",
                    Command = "calc",
                    Payload = JsonConvert.SerializeObject(new CalcOptions("HypothesisGroups"))
                };
                var response = JsonConvert.DeserializeObject<Response>(rpcClient.MakeRequest(JsonConvert.SerializeObject(request)));
                if (response != null && response.ErrorCode == 0)
                {
                    HypothesisGroups groups = JsonConvert.DeserializeObject<CalcResponse>(response.Payload)?.Result;
                    settings.CancelUpdateDueToDND = IsTrue(groups?.CancelUpdateDueToDND);
                    settings.LE_CancelUpdateDueToDND = IsTrue(groups?.LE_CancelUpdateDueToDND);
                    settings.Baiying_CancelUpdateDueToDND = IsTrue(groups?.Baiying_CancelUpdateDueToDND);
                    settings.LDO_CancelUpdateDueToDND = IsTrue(groups?.LDO_CancelUpdateDueToDND);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("HypothesisSettings: " + e.Message);
            }
            return settings;
        }

        private static bool IsTrue(string value) => string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
    }
}
