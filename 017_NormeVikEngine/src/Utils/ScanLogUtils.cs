namespace NormeVik.Engine.Utils
{
    using System.Collections.Generic;
    using System.Linq;
    using NormeVik.Core.DataTypes;
    using NormeVik.Core.Enums;
    using NormeVik.Core.Factories;
    using NormeVik.Engine.Interfaces;

    /// <summary>
    /// Utility class to manage the scan logs.
    /// </summary>
    public class ScanLogUtils
    {
        /// <summary>
        /// Calculates and adds the battery health metadata.
        /// </summary>
        public static void AddBatteryHealthInfo(List<BaseStorableCategory> storableCategories, IBatteryCapacityService batteryCapacityService)
        {
            storableCategories.ForEach(storableCategory =>
            {
                storableCategory.Information.Groups.ForEach(group =>
                {
                    // Every group in every category is passed in; groups without capacity readings
                    // get null and are skipped after logging.
                    var batteryHealthComplementInfo = batteryCapacityService.GetBatteryHealth(group);
                    if (batteryHealthComplementInfo == null)
                    {
                        LoggerFactory.Error<ScanLogUtils>($"Could not GetBatteryHealth from {group.Udi}, {group.ToJson()}", nameof(AddBatteryHealthInfo));
                        // Returning here only skips this group; the ForEach goes on with the
                        // remaining groups.
                        return;
                    }

                    // Dictionary Add throws if BatteryHealth is already present, so calling this
                    // twice on the same categories fails.
                    group.ComplementaryInformation.Add(ComplementaryInformationKeys.BatteryHealth, batteryHealthComplementInfo);
                });
            });
        }

        /// <summary>
        /// To update Test Results to Cancelled for all the tests whose status is yet to be updated.
        /// </summary>
        /// <param name="testResults">Test results to be updated.</param>
        public static void UpdateTestResultsStatusToCancelled(IEnumerable<BaseTestResult> testResults)
        {
            // ToList snapshots the matching results before they are changed; only NoResults
            // entries change, finished results keep their status.
            testResults.Where(testResult => testResult.Result == TestResultType.NoResults)
                .ToList()
                .ForEach(testResult =>
                {
                    testResult.Result = TestResultType.Cancelled;
                });
        }
    }
}
