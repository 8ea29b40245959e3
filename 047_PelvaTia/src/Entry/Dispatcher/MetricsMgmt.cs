/*
 * Sends a user-engagement telemetry event carrying an enabled state and three numeric ids, but
 * only when a per-user registry toggle is on. The telemetry logger is built lazily on first use,
 * with the assembly version as its version string, and reused afterwards under a lock. Every
 * failure inside SetMetricsData is logged and swallowed, so callers never see an exception.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.TelemetryClient;
using Microsoft.Win32;
using Spectrum.Contract;
using System;

namespace PelvaTia.Entry.Dispatcher
{
    internal static class MetricsMgmt
    {
        private static string addinVersion;
        private static TelemetryLogger metricsLogger = null;
        private static object _lock = new object();

        /// <summary>
        /// Logs the inputs first, then checks the toggle before any telemetry work, so a
        /// switched-off toggle never creates the logger.
        /// </summary>
        public static void SetMetricsData(bool enabled, int taskbarId, int backgroundId, int displayId)
        {
            try
            {
                LogUtil.Logger.Info(string.Format("ApplyMetricsData {0} {1} {2} {3}", enabled, taskbarId, backgroundId, displayId));
                if (!IsToggleOn())
                {

                    LogUtil.Logger.Info("ApplyMetricsData Toggle off");
                    return;
                }
                // All values are sent as strings; e.g. (true, 2, 0, 5) becomes enabled "True",
                // taskbarId "2", backgroundId "0" and displayId "5".
                var additionalProperties = new
                {
                    enabled = enabled.ToString(),
                    taskbarId = taskbarId.ToString(),
                    backgroundId = backgroundId.ToString(),
                    displayId = displayId.ToString()
                };
                // .Result blocks until the logger finishes. A false result is logged, and a null
                // logger throws here and lands in the catch below.
                if (!MetricsLogger.LogEvent("UserEngagedEvent", additionalProperties).Result)
                {
                    LogUtil.Logger.Info("LogEvent: was NOT logged");
                }
            }
            catch (Exception exp)
            {
                LogUtil.Logger.Error("ApplyMetricsData Exception: " + exp.Message);
            }
        }

        private static TelemetryLogger MetricsLogger
        {
            get
            {
                try
                {
                    lock (_lock)
                    {
                        if (metricsLogger == null)
                        {
                            LogUtil.Logger.Info("PelvaTia version: " + AddinVersion);
                            metricsLogger = new TelemetryLogger("PelvaTia", AddinVersion, "JCI32DET5030");
                        }
                        return metricsLogger;
                    }
                }
                catch
                {
                    // A construction failure returns null instead of throwing; because the field
                    // stays null, the next call tries to build the logger again.
                    return null;
                }
            }
            set
            {
                lock (_lock)
                {
                    metricsLogger = value;
                }
            }
        }

        private static string AddinVersion
        {
            get
            {
                if (addinVersion == null)
                {
                    // Cached after the first successful read; if any step yields null, the field
                    // stays null and the lookup repeats on the next call.
                    addinVersion = typeof(MetricsMgmt).Assembly?.GetName()?.Version?.ToString();
                }
                // Fallback version string used when the assembly version can't be read.
                return addinVersion ?? "0.0.0.0";
            }
        }

        /// <summary>
        /// Reads the toggle from the 64-bit view of the current user's hive. A missing key or value
        /// means off, and every path closes the keys it opened.
        /// </summary>
        private static bool IsToggleOn()
        {
            RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            RegistryKey key = baseKey.OpenSubKey("software\\evritra\\metrics");
            if(key == null)
            {
                baseKey.Close();
                return false;
            }
            var toggleKey = key.GetValue("com.evritra.companion");
            if (toggleKey == null)
            {
                baseKey.Close();
                key.Close();
                return false;
            }
            baseKey.Close();
            key.Close();
            // Only a value whose text is exactly "1" counts as on: a DWORD of 1 qualifies, while
            // "true" or "01" do not.
            return toggleKey.ToString() == "1" ? true : false;
        }
    }
}
