/*
 * TelemetryModel is serialized to JSON, with null fields left out, and sent as an "AmoFeature"
 * event through one shared TelemetryLogger. GetDuration turns a stored start value in ticks into
 * the ticks elapsed since then.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.TelemetryClient;
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace BrivoRix.Common
{
    public class TelemetryModel : Evritra.VantageService.Utilities.SerializeUtil.Serialization<TelemetryModel>
    {
        [JsonProperty("featureName", NullValueHandling = NullValueHandling.Ignore)]
        public string FeatureName { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }

        [JsonProperty("duration", NullValueHandling = NullValueHandling.Ignore)]
        public long? Duration { get; set; }
    }

    public class TelemetryHelper
    {
        private static string AppName => "BrivoRix";

        /// <summary>
        /// Created once, when the class is first used; AppName, AppKey and AppVersion are getters,
        /// so they already have values at that point.
        /// </summary>
        private static TelemetryLogger TelemetryLogger { get; } = new TelemetryLogger(AppName, AppVersion, AppKey);

        private static string AppKey => "YOUR_TELEMETRY_APP_KEY";

        /// <summary>
        /// File version of this assembly's file.
        /// </summary>
        private static string AppVersion => FileVersionInfo.GetVersionInfo(typeof(TelemetryHelper).Assembly.Location).FileVersion;

        /// <summary>
        /// send telemetry.
        /// </summary>
        /// <param name="payload"></param>
        public static void SendTelemetry(TelemetryModel payload)
        {
            // Errors during serialization or logging are written to the log and not passed on.
            try
            {
                TelemetryLogger.LogEvent("AmoFeature", payload.ToJson(), null);

            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "Exception at sending telemetry," + ex.Message);
            }
        }

        /// <summary>
        /// A null or zero start gives 0. Otherwise the result is UtcNow.Ticks minus prevDate, in
        /// 100-nanosecond ticks: a start 10,000,000 ticks earlier returns 10,000,000, which is one
        /// second.
        /// </summary>
        public static long GetDuration(long? prevDate) => Convert.ToInt64((prevDate == null || prevDate == 0) ? 0 : DateTime.UtcNow.Ticks - prevDate);
    }

}
