using System;
using System.Threading;
using GarneVel.CoreAddin.ContractHandlers.DeviceInfo.Monitor;
using GarneVel.CoreAddin.PayloadTypes.DeviceInfo;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.DeviceInfo.CommandHandlers
{
    /// <summary>
    /// Samples the processor frequency and the utilization of the preferred GPU over one second.
    /// </summary>
    public static class PerformanceInfoCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var cpu = new CpuFrequencyMonitor();
            using (var gpuMonitor = new GpuMonitor())
            {
                var gpu = gpuMonitor.PickByPriority();
                Thread.Sleep(1000);
                var info = new JObject
                {
                    ["cpuFrequency"] = cpu.Update(),
                    ["gpu"] = JObject.FromObject(new Gpu { Name = gpu.Name, Utilization = gpuMonitor.Update(gpu) }),
                };
                return new Response { ErrorCode = 0, Payload = info.ToString(Newtonsoft.Json.Formatting.None) };
            }
        }
    }
}
