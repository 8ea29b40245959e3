using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Get-GroupPolicyInfo: the kind of information asked.
    /// </summary>
    public class GroupPolicyInfoRequest
    {
        public string InfoType { get; set; }
    }
}
