using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-GroupPolicyInfo.
    /// </summary>
    public class GroupPolicyInfoResponse : Serialization<GroupPolicyInfoResponse>
    {
        public string Status { get; set; }
        public string IsAutoUpdateControlByGP { get; set; }
    }
}
