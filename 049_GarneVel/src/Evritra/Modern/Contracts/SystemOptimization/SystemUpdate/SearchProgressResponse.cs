using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Intermediate answer while searching.
    /// </summary>
    public class SearchProgressResponse : Serialization<SearchProgressResponse>
    {
        public string CurrentStep { get; set; }
    }
}
