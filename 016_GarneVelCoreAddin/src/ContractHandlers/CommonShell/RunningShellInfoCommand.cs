using System;
using System.Collections.Concurrent;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.CommonShell
{
    /// <summary>
    /// Shells tell which one of them is running ({shellName, ...}); others read it back. The
    /// information lives as long as the service.
    /// </summary>
    public static class RunningShellInfoCommand
    {
        private static readonly ConcurrentDictionary<string, string> ShellInfos = new ConcurrentDictionary<string, string>();

        public static Response SetRunningShellInfoHandle(string payload, Action<Response> progressCallback = null)
        {
            var info = JObject.Parse(payload);
            ShellInfos[(string)info["shellName"] ?? string.Empty] = info.ToString(Newtonsoft.Json.Formatting.None);
            return new Response { ErrorCode = 0 };
        }

        public static Response GetRunningShellInfoHandle(string payload, Action<Response> progressCallback = null)
        {
            var name = string.IsNullOrEmpty(payload) ? null : (string)JObject.Parse(payload)["shellName"];
            if (name == null)
            {
                return new Response { ErrorCode = 0, Payload = new JArray(ShellInfos.Values) .ToString(Newtonsoft.Json.Formatting.None) };
            }
            return ShellInfos.TryGetValue(name, out var info)
                ? new Response { ErrorCode = 0, Payload = info }
                : new Response { ErrorCode = 404, ErrorDesc = $"Shell {name} is not running" };
        }
    }
}
