/*
 * Reads and changes the app's metric collection preference through RPC requests to the
 * MetricPreferences contract, each on a thread-pool task. Both methods build a new RpcClient per
 * call, send an anonymous request object as JSON and log the raw response. Any failure becomes
 * false rather than an exception.
 */
using System;
using System.Threading.Tasks;
using GarneVel;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using UsageReminder.Model;
using Response = Evritra.VantageService.Utilities.Contract.Response;

namespace UsageReminder.Utilities
{
    public class DeviceMetricsAgent
    {
        /// <summary>
        /// The two states the preference service reports; SetDeviceMetricsStateAsync passes its
        /// state argument through unchanged.
        /// </summary>
        public static string StateOn = "On";
        public static string StateOff = "Off";

        private const string AppId = "com.evritra.companion";
        private const string Language = "en";
        private const string RpcClientKey = "<RPC_CLIENT_KEY>";
        /// <summary>
        /// Support means the service answered with a known state. It returns true for On or Off in
        /// any letter case, and false for any other state, a missing setting or App, or an
        /// exception during the call or parsing. Example: a payload whose App.MetricCollectionState
        /// is "off" yields true.
        /// </summary>
        public Task<bool> IsDeviceMetricsSupported()
        {
            return Task.Run(() =>
            {
                AppMetricCollectionSetting setting = null;
                try
                {
                    var rpcClient = new RpcClient(RpcClientKey);
                    var request = new
                    {
                        Contract = "MetricPreferences",
                        Command = "Get-AppMetricCollectionSetting",
                        Payload = new { Params = new { AppId = AppId } }
                    };
                    var content = rpcClient.MakeRequest(SerializeUtil.ToJson(request), null, null);
                    Logger.Log(Logger.Level.Info, "MetricPreferences Get-AppMetricCollectionSetting response: " + content);
                    var response = Response.FromJson(content);
                    // The response Payload is itself a JSON string and is parsed a second time
                    // into AppMetricCollectionSetting.
                    setting = JsonConvert.DeserializeObject<AppMetricCollectionSetting>(response.Payload);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.Level.Warn, "MetricPreferences Get-AppMetricCollectionSetting exception: " + ex.Message);
                }

                if (string.Equals(setting?.App?.MetricCollectionState, StateOn, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(setting?.App?.MetricCollectionState, StateOff, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Log(Logger.Level.Info, "Device metrics is available for this system.");
                    return true;
                }

                Logger.Log(Logger.Level.Info, "Device metrics is not available for this system.");
                return false;
            });
        }

        /// <summary>
        /// Sends Set-AppMetricCollectionSettings for this AppId with the given state; only the
        /// reply's error code is examined, not its payload.
        /// </summary>
        public Task<bool> SetDeviceMetricsStateAsync(string state)
        {
            return Task.Run(() =>
            {
                Response response = null;
                try
                {
                    var rpcClient = new RpcClient(RpcClientKey);
                    var request = new
                    {
                        Contract = "MetricPreferences",
                        Command = "Set-AppMetricCollectionSettings",
                        Payload = new { Params = new { AppId = AppId, State = state } }
                    };
                    var content = rpcClient.MakeRequest(SerializeUtil.ToJson(request), null, null);
                    Logger.Log(Logger.Level.Info, "MetricPreferences Set-AppMetricCollectionSettings response: " + content);
                    response = Response.FromJson(content);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.Level.Warn, "MetricPreferences Set-AppMetricCollectionSettings exception: " + ex.Message);
                }

                // Success requires a parsed response whose ErrorCode is 0; a null response left by
                // a failed request compares unequal and returns false.
                if (0 == response?.ErrorCode)
                {
                    Logger.Log(Logger.Level.Info, "SetDeviceMetricsStateAsync: Send SetAppMetricCollectionSettings request succeed.");
                    return true;
                }

                Logger.Log(Logger.Level.Info, "SetDeviceMetricsStateAsync failed.");
                return false;
            });
        }
    }
}
