/*
 * Reads and writes per-app metric collection preferences for three known app ids and returns the
 * results as JSON responses. Two of the ids share a per-user registry key, with one string value
 * per id, and are read and written inside an ImpersonateHelper scope. The third id reads a
 * machine-wide Enabled value. It changes that value only by launching a separate executable and
 * then reading the value back to confirm. When the request is for the add-in's own app id, setting
 * a preference first raises PrivacyOptionChanged while SettingOptinDoneSignal is held reset.
 * Unknown ids get error code 404.
 */
using Common.PayloadTypes.MetricPreferences;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.ProcessUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using System;
using System.IO;
using System.Threading;
using Common.Utils;

namespace Common.ContractHandlers
{
    internal static class MetricsPreferenceResponder
    {
        /// <summary>
        /// App ids recognised by both switch statements; any other id gets a 404 response.
        /// </summary>
        private const string VantageId = "com.evritra.companion";
        private const string BaiyingId = "baiying";
        private const string LDIId = "com.evritra.LDI";

        /// <summary>
        /// Per-user key; each supported app id is stored as its own REG_SZ value holding OnValue or
        /// OffValue.
        /// </summary>
        private const string VantageMetricsRegKey =
            "HKCU\\Software\\Evritra\\Metrics";
        private const string LdiMetricRegKey = "HKLM\\SOFTWARE\\Evritra\\AnonymousMetrics";
        private const string OnValue = "1";
        private const string OffValue = "0";
        /// <summary>
        /// Payload spellings: the first two ids use lower-case on/off, while the third id reports
        /// capitalised On/Off.
        /// </summary>
        private const string On = "on";
        private const string Off = "off";
        private const string OnForLDIId = "On";
        private const string OffForLDIId = "Off";

        /// <summary>
        /// Invoked with a null sender and true when the new state is exactly "on"; only raised for
        /// ids that pass ShouldCacheUserOption.
        /// </summary>
        public static System.EventHandler<bool> PrivacyOptionChanged { get; set; }


        /// <summary>
        /// Starts signalled; SetAppMetricsSetting resets it around the PrivacyOptionChanged call
        /// and sets it again afterwards, so code waiting on it blocks until subscribers return.
        /// </summary>
        public static readonly ManualResetEvent SettingOptinDoneSignal = new ManualResetEvent(true);

        public static Response GetAppMetricsSetting(string payload, Action<Response> progressCallback)
        {
            var appSettingRequest = SerializeUtil.Serialization<AppIdentifier>.FromJson(payload);
            switch (appSettingRequest.App.Id)
            {
                case BaiyingId:
                case VantageId:
                    using (new ImpersonateHelper())
                    {
                        var currentConfigValue = Device.Registry.QueryValue(VantageMetricsRegKey, appSettingRequest.App.Id, true);
                        // Anything other than exactly "1" in the registry value is reported as
                        // off.
                        appSettingRequest.App.MetricCollectionState = currentConfigValue == OnValue ? On : Off;
                        appSettingRequest.App.RequireAdmin = "false";
                    }
                    break;

                case LDIId:
                    // Reads the machine-wide value without impersonation; a failed read is logged
                    // inside CheckLDIRegistryResult and reported as Off. RequireAdmin is "true"
                    // only for this id, whose set path runs a separate executable.
                    appSettingRequest.App.MetricCollectionState = CheckLDIRegistryResult(OnValue) ? OnForLDIId : OffForLDIId;
                    appSettingRequest.App.RequireAdmin = "true";
                    break;
                
                default:
                    return new Response()
                        {ErrorDesc = appSettingRequest.App.Id + " is not supported", ErrorCode = 404, Type = ResponseType.None };
            }

            // Returns the request's own App object with its state fields filled in.
            return new Response()
            {
                Payload = new AppMetricSettingResponse() {App = appSettingRequest.App}.ToJson()
            };
        }

        public static Response SetAppMetricsSetting(string payload, Action<Response> progressCallback)
        {
            var appSettingRequest = SerializeUtil.Serialization<AppIdentifier>.FromJson(payload);
            switch (appSettingRequest.App.Id)
            {
                case BaiyingId:
                case VantageId:
                    // Only the add-in's own id notifies subscribers; for example, with addinName
                    // GenericTelemetryAddin a baiying request skips this block and only writes the
                    // registry.
                    if (ShouldCacheUserOption(appSettingRequest.App.Id))
                    {
                        SettingOptinDoneSignal.Reset();
                        // DisposeAction sets the signal again even if a subscriber throws; the
                        // exception then propagates and the registry write below is skipped.
                        using (new DisposeAction(() => { SettingOptinDoneSignal.Set(); }))
                            PrivacyOptionChanged?.Invoke(null, appSettingRequest.App.MetricCollectionState == On);
                    }
                    using (new ImpersonateHelper())
                    {
                        // Comparison is case-sensitive here: only exactly "on" stores "1";
                        // anything else stores "0".
                        var configValue = appSettingRequest.App.MetricCollectionState == On ? OnValue : OffValue;
                        Device.Registry.WriteValue(VantageMetricsRegKey, appSettingRequest.App.Id, configValue,true, RegistryValueType.REG_SZ);
                    }
                    break;

                case LDIId:
                    // Lower-cases before comparing, so "On" or "ON" send "1" and a null state
                    // sends "0"; a false result becomes a 498 response.
                    if (!SetMetricsStatusThroughPrivilegedProcess(appSettingRequest.App.MetricCollectionState?.ToLower() == On ? OnValue : OffValue))
                    {
                        return new Response()
                            {ErrorDesc = "The action failed.", ErrorCode = 498, Type = ResponseType.None};
                    }

                    break;

                default:
                    return new Response()
                        { ErrorDesc = appSettingRequest.App.Id + " is not supported", ErrorCode = 404, Type = ResponseType.None };
            }
            return new Response() { ErrorDesc = "Success", ErrorCode = 0, Type = ResponseType.None };
        }

        /// <summary>
        /// Picks the id that matches the add-in name read from Ioc; any other add-in name gives
        /// false for both ids.
        /// </summary>
        private static bool ShouldCacheUserOption(string appId)
        {
            var addinName = Ioc.GetStringValue("addinName");
            var forVantage = addinName == "GenericTelemetryAddin" && appId == VantageId;
            var forBaiying = addinName == "GenericPRCTelemetryAddin" && appId == BaiyingId;
            return forVantage || forBaiying;
        }

        /// <summary>
        /// True only when the Enabled value equals settingValue; read errors are logged and give
        /// false, so callers treat them as a mismatch.
        /// </summary>
        private static bool CheckLDIRegistryResult(string settingValue)
        {
            try
            {
                var currentConfigValue = Device.Registry.QueryValue(LdiMetricRegKey, "Enabled", false);
                if (currentConfigValue == settingValue)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to check register state: " + e.Message);
            }

            return false;
        }

        private static string GetCurrentDllPath()
        {
            // The executable is looked up in the same folder as this assembly.
            return Path.GetDirectoryName(typeof(MetricsPreferenceResponder).Assembly.Location);
        }

        private static bool SetMetricsStatusThroughPrivilegedProcess(string settingValue)
        {
            var result = true;
            try
            {
                var execFilePath = Path.Combine(GetCurrentDllPath(), "EvritraPrivilegedMetricsPreferences.exe");
                // Returns false without running the executable when IsAssemblyTrusted reports
                // false for it.
                if(CVHelper.IsAssemblyTrusted(execFilePath, out _) == false) 
                {
                    Logger.Warn("EvritraMetricCollectionState is not signed by Evritra. File Path: " + execFilePath);
                    return false;
                }
                
                // The executable runs through cmd /c; with value 1 the argument becomes /c
                // ""<path>" com.evritra.LDI 1", and cmd strips the outer quote pair so a path with
                // spaces stays one token.
                var cmdPath = Path.Combine(Environment.SystemDirectory, "cmd.exe");
                using (var launcher = new ProcessLauncher())
                {
                    using (var process =
                        launcher.LaunchUserProcess(cmdPath, "/c \"\"" + execFilePath + "\" " + LDIId + " " + settingValue + "\""))
                    {
                        // Waits at most 128000 ms (128 s); a null process skips the wait, and the
                        // exit code is never read.
                        process?.WaitForExit(128000);
                    }
                }

                // Success is judged by reading the registry back, so a timed-out or failed child
                // process shows up as a mismatch.
                if (!CheckLDIRegistryResult(settingValue))
                    result = false;
            }
            catch (Exception e)
            {
                // Any exception, including one from the launcher, is logged and returned as false,
                // which SetAppMetricsSetting turns into error 498.
                Logger.Error("Failed to Save Metric State: " + e.Message);
                result = false;
            }

            return result;
        }
    }
}
