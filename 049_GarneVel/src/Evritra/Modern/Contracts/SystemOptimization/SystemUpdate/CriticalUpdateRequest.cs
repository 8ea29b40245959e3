using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Get-CriticalUpdateNumber.
    /// </summary>
    public class CriticalUpdateRequest
    {
        public string Language { get; set; }
        public string RetrievalMethod { get; set; }
    }
}
