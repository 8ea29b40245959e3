/*
 * Declares filtering of an ItemsToScanResponse in place against its request, with untestable
 * modules hidden by default, and a lookup of filtered module ids.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.DataTypes.GetItemsToScan;
using System.Collections.Generic;

namespace NormeVik.Engine.Interfaces
{
    public interface IFilterItemsToScanService
    {
        void FilterUsingTestCriteria(IItemsToScanRequest itemToScanRequest, ItemsToScanResponse response, bool hideUntestableModules = true);
        List<string> GetFilteredModules(IItemsToScanRequest itemsToScanRequest);
    }
}
