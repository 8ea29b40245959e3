using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using Vanara.PInvoke;

namespace GarneVel.CoreAddin.ContractHandlers.DeviceInfo.CommandHandlers
{
    /// <summary>
    /// Reports physical memory in use, from Windows' global memory status.
    /// </summary>
    public static class MemoryInfoCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var status = Kernel32.MEMORYSTATUSEX.Default;
            if (!Kernel32.GlobalMemoryStatusEx(ref status))
            {
                return new Response { ErrorCode = 500, ErrorDesc = "GlobalMemoryStatusEx failed" };
            }
            var usage = new JObject
            {
                ["totalInBytes"] = status.ullTotalPhys,
                ["availableInBytes"] = status.ullAvailPhys,
                ["usagePercent"] = status.dwMemoryLoad,
            };
            return new Response { ErrorCode = 0, Payload = usage.ToString(Newtonsoft.Json.Formatting.None) };
        }
    }
}
