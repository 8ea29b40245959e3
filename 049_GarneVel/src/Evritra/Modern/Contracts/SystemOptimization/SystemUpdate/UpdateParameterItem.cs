using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// One update parameter as a name and a value.
    /// </summary>
    public class UpdateParameterItem
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
