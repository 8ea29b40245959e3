using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-Capability: the commands the add-in serves.
    /// </summary>
    public class CapabilityResponse : Serialization<CapabilityResponse>
    {
        public Capability[] CapabilityList { get; set; }
    }
}
