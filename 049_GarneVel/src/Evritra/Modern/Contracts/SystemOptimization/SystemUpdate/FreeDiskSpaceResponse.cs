using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-FreeDiskSpace.
    /// </summary>
    public class FreeDiskSpaceResponse : Serialization<FreeDiskSpaceResponse>
    {
        public string AvaliableSizeInBytes { get; set; }
    }
}
