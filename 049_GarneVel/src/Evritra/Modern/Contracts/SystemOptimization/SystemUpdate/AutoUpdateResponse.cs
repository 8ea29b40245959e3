using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of an automatic update request.
    /// </summary>
    public class AutoUpdateResponse : Serialization<AutoUpdateResponse>
    {
        public string Status { get; set; }
    }
}
