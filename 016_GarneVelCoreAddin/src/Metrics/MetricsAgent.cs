using System;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.TelemetryClient;
using GarneVel.CoreAddin.ContractHandlers.Vantage.Components;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.Metrics
{
    /// <summary>
    /// Sends the add-in's telemetry: the installed components and the .NET Framework release.
    /// </summary>
    public static class MetricsAgent
    {
        private const string NdpKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        public static TelemetryLogger Telemetry { get; set; } = new TelemetryLogger(
            "VantageCoreAddin", typeof(MetricsAgent).Assembly.GetName().Version.ToString(), null);

        public static void LogUpdateComponents()
        {
            Telemetry.LogEvent("update_components", new JObject { ["components"] = ListAllComponentsCommand.ListAll() });
        }

        public static void LogDotNetFrameworkVersion()
        {
            Telemetry.LogEvent("dotnet_framework_version", new JObject
            {
                ["release"] = Device.Registry.QueryValue(NdpKey, "Release"),
                ["version"] = Device.Registry.QueryValue(NdpKey, "Version") ?? Environment.Version.ToString(),
            });
        }
    }
}
