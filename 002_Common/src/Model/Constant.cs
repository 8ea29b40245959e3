/*
 * Holds fixed strings: the telemetry contract name and the command names used under it, grouped in
 * TelemetryContract, plus the add-in name kept internal in Constant.
 */
namespace Common.Model
{
    public class TelemetryContract
    {
        public const string Contract = "Vantage.Telemetry";
        
        /// <summary>
        /// Log Telemetry event. 
        /// </summary>
        public const string LogEvent = "LogEvent";

        public const string LogEnforcedEvent = "LogEnforcedEvent";
        
        public const string LogEnforcedAutoTrimPiiEvent = "LogEnforcedAutoTrimPiiEvent";

        public const string LogEnforcedFullPackageEvent = "LogEnforcedFullPackageEvent";

        public const string LogPrioritizedEvent = "LogPrioritizedEvent";

        public const string ActiveUploading = "ActiveUploading";

        /// <summary>
        /// Unlike the other command names, this value uses a hyphenated form.
        /// </summary>
        public const string GetMetricsSettings = "Get-MetricsSettings";
    }

    internal class Constant
    {
        public const string AddinName = "GenericTelemetryAddin";
    }
}
