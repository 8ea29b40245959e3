using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Set-Proxy.
    /// </summary>
    public class SetProxyRequest
    {
        public string Proxy { get; set; }
    }
}
