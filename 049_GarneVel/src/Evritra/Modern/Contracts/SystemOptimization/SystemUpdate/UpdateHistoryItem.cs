using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// One update of the history, as a list of attributes.
    /// </summary>
    public class UpdateHistoryItem
    {
        public List<UpdateAttributeItem> UpdateAttributeItemList { get; set; }
    }
}
