/*
 * Sends telemetry events through one shared TelemetryLogger held by a lazily created singleton.
 * Log maps a MetricsApp value to a fixed event name and wraps the given text as SettingsState.
 * ToastMetricsLog forwards any event name and object, and LogCapability sends a capability list
 * under its own event name. Each call blocks on the logger's task and logs failures rather than
 * throwing.
 */
using System.Diagnostics.CodeAnalysis;
using DeviceSettingsHeartbeatAddin.Model;
using DeviceSettingsHeartbeatAddin.Model.BatteryMgmt;
using Evritra.VantageService.Utilities.TelemetryClient;
using System;

namespace DeviceSettingsHeartbeatAddin.Services
{
    [ExcludeFromCodeCoverage]
    internal class EventLogger
    {
        /// <summary>
        /// Created on first Instance access under g_lockObj and kept for the process; the
        /// constructor is private, so Instance is the only way to get one.
        /// </summary>
        private static EventLogger g_eventLogger;
        private static object g_lockObj = new object();

        public enum MetricsApp
        {
            Vantage,
            Baiying,
            SE,
            SmartFeature,
            BatteryBigData,
            None,
        }

        private readonly TelemetryLogger _companionTelemetryLogger;

        // For Telemetry Logger
        private const string TelemetryProductName = "EvritraBatteryGaugePackage";

        /// <summary>
        /// Cached assembly version; it stays null, and is looked up again, when the version cannot
        /// be read.
        /// </summary>
        private static string _evritraBatteryGaugePackageversion;

        private const string SettingsStatesInfo = "settings_states_info";
        private const string BaiyingSettingsStatesInfo = "baiying_settings_states_info";
        private const string SESettingsStatesInfo = "se_settings_states_info";
        private const string SettingsCapabilityInfo = "settings_capability_info";
        private const string SmartFeatureSettingsStatesInfo = "smartfeature_settings_states_info";
        private const string BatteryBigDataStatesInfo = "battery_big_data_info";

        private EventLogger()
        {
            // The logger is built once here with the product name and the cached assembly version,
            // so every event from this instance carries the same identity.
            _companionTelemetryLogger = new TelemetryLogger(TelemetryProductName, EvritraBatteryGaugePackageVersion, "JCI32DET5030");
        }

        public static EventLogger Instance
        {
            get
            {
                // The null check and the creation both happen inside the lock, so two threads
                // arriving together still get a single instance.
                lock (g_lockObj)
                {
                    if (g_eventLogger == null)
                        g_eventLogger = new EventLogger();

                    return g_eventLogger;
                }
            }
        }

        private static string EvritraBatteryGaugePackageVersion
        {
            get
            {
                if (_evritraBatteryGaugePackageversion == null)
                {
                    _evritraBatteryGaugePackageversion = typeof(EventLogger).Assembly?.GetName()?.Version?.ToString();
                }

                return _evritraBatteryGaugePackageversion ?? "0.0.0.0";
            }
        }

        public void Log(string userEvent,MetricsApp metricsApp)
        {
            try
            {
                string metricsSetting = null;
                // MetricsApp.None, or any value without a case, leaves metricsSetting null, and
                // that null is passed to LogEvent as the event name.
                switch (metricsApp)
                {
                    case MetricsApp.Vantage:
                        metricsSetting = SettingsStatesInfo;
                        break;
                    case MetricsApp.Baiying:
                        metricsSetting = BaiyingSettingsStatesInfo;
                        break;
                    case MetricsApp.SE:
                        metricsSetting = SESettingsStatesInfo;
                        break;
                    case MetricsApp.SmartFeature:
                        metricsSetting = SmartFeatureSettingsStatesInfo;
                        break;
                    case MetricsApp.BatteryBigData:
                        metricsSetting = BatteryBigDataStatesInfo;
                        break;
                    default:
                        break;
                }

                // .Result blocks the caller until the telemetry task completes; a faulted task
                // raises an AggregateException, which the catch below logs by its message.
                var result = _companionTelemetryLogger
                    .LogEvent(
                        metricsSetting,
                        new
                        {
                            SettingsState = userEvent
                        })
                    .Result;

                // A false result is only logged; callers are not told that the event was dropped.
                if (!result)
                {
                    LogUtil.Logger.Info("EventLogger: was NOT logged");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("EventLogger: Exception while logging a telemetry event: " + ex.Message);
            }
        }

        /// <summary>
        /// The toast code calls this with an event name and an anonymous payload of its own
        /// choosing; no mapping happens here.
        /// </summary>
        public void ToastMetricsLog(string eventName, object data)
        {
            try
            {
                var result = _companionTelemetryLogger
                    .LogEvent(
                        eventName,
                        data)
                    .Result;

                if (!result)
                {
                    LogUtil.Logger.Info($"{nameof(ToastMetricsLog)}: was NOT logged");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"{nameof(ToastMetricsLog)}: Exception while logging a telemetry event: " + ex.Message);
            }
        }

        public void LogCapability(MetricsCapabilityList list)
        {
            try
            {
                var result = _companionTelemetryLogger
                    .LogEvent(SettingsCapabilityInfo, list)
                    .Result;

                if (!result)
                {
                    LogUtil.Logger.Info("EventLogger: was NOT logged");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("EventLogger: Exception while logging a telemetry event: " + ex.Message);
            }
        }
    }
}
