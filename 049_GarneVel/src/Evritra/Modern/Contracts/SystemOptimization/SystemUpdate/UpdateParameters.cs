using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-UpdateParameters.
    /// </summary>
    public class UpdateParameters : Serialization<UpdateParameters>
    {
        public UpdateParameterItem[] ParameterList { get; set; }
    }
}
