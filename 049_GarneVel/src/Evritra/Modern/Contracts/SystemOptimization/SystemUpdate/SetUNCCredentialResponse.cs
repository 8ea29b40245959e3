using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Set-UNCCredential.
    /// </summary>
    public class SetUNCCredentialResponse : Serialization<SetUNCCredentialResponse>
    {
        public string Status { get; set; }
    }
}
