using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Do-RollbackUpdate: the package whose driver is rolled back.
    /// </summary>
    public class RollbackUpdateRequest
    {
        public string PackageId { get; set; }
    }
}
