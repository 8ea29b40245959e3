using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// One attribute of a history item as a name and a value.
    /// </summary>
    public class UpdateAttributeItem
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
