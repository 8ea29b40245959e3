using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Set-Proxy.
    /// </summary>
    public class SetProxyResponse : Serialization<SetProxyResponse>
    {
        public string Status { get; set; }
    }
}
