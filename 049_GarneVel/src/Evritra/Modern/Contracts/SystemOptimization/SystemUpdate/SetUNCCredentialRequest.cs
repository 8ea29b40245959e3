using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Set-UNCCredential.
    /// </summary>
    public class SetUNCCredentialRequest
    {
        public string UserName { get; set; }
    }
}
