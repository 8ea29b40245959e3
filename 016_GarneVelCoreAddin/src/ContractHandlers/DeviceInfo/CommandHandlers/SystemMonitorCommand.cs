using System;
using System.Threading;
using GarneVel.CoreAddin.ContractHandlers.DeviceInfo.Monitor;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.DeviceInfo.CommandHandlers
{
    /// <summary>
    /// Samples the processor's effective frequency (GHz) once a second, {"count": n} times
    /// (default 1); each sample but the last goes out as a progress response.
    /// </summary>
    public static class SystemMonitorCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var count = string.IsNullOrEmpty(payload) ? 1 : (int?)JObject.Parse(payload)["count"] ?? 1;
            var cpu = new CpuFrequencyMonitor();
            JObject sample = null;
            for (var i = 0; i < count; i++)
            {
                Thread.Sleep(1000);
                sample = new JObject { ["cpuFrequency"] = cpu.Update() };
                if (i < count - 1)
                {
                    progressCallback?.Invoke(new Response { Type = ResponseType.Progress, Payload = sample.ToString(Newtonsoft.Json.Formatting.None) });
                }
            }
            return new Response { ErrorCode = 0, Payload = sample?.ToString(Newtonsoft.Json.Formatting.None) };
        }
    }
}
