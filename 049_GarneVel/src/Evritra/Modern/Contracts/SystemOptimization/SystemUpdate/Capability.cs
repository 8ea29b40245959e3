using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// One capability of the add-in: a command name and whether it is served.
    /// </summary>
    public class Capability
    {
        public string Key { get; set; }
        public string Keyvalue { get; set; }
    }
}
