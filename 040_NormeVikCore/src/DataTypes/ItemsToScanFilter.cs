using System;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Named rule that selects which tests to run. Criteria decides whether the filter applies at
    /// all.
    /// </summary>
    public class ItemsToScanFilter
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// This may be null, and callers must check for that before invoking it.
        /// </summary>
        public Func<bool> Criteria { get; set; }

        // param <CategoryInformation> = module in passable controlIds xml
        //       <Group> = group in passable controlIds xml
        //       <TestInformationSummary> = test in passable controlIds xml 
        public Func<CategoryInformation, Group, TestInformationSummary, bool> Filter { get; set; }

    }
}
