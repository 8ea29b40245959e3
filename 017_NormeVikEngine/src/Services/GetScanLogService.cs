/*
 * Builds the scan log for one stored scan and returns it as JSON. BuildScanLog first reads the log
 * through the ILdeApiManager and stamps the add-in version. It then removes the metadata listed
 * per module in InformationConstants.InformationListToHide and rebuilds storage module
 * information. Finally it optionally adds battery health and marks test results cancelled. Any
 * exception discards that work and yields an empty ScanLog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Services;
using NormeVik.Core.Utils;
using NormeVik.Engine.Interfaces;
using NormeVik.Engine.LdeWrapper.LdeLogParser;
using NormeVik.Engine.Utils;
using NormeVik.LdeApi.Manager.Interfaces;
using Newtonsoft.Json;

namespace NormeVik.Engine.Services
{
    public class GetScanLogService : IGetScanLogService
    {
        private readonly IAddinSettingsManager _addinSettingsManager;
        private readonly IBatteryCapacityService _batteryCapacityService;
        private readonly ILdeApiManager _ldeApiManager;

        public GetScanLogService(ILdeApiManager ldeApiManager = null, IAddinSettingsManager addinSettingsManager = null, IBatteryCapacityService batteryCapacityService = null)
        {
            _ldeApiManager = ldeApiManager ?? LdeApi.LdeApiManager.LdeApiManager.GetInstance();
            _addinSettingsManager = addinSettingsManager ?? new VantageServiceSettingsUtils();
            _batteryCapacityService = batteryCapacityService ?? new BatteryCapacityService();
        }

        public async Task<string> GetScanLog(ScanLogConfig scanLogConfig)
        {
            LoggerFactory.Info<GetScanLogService>("Start", "GetScanLog");
            LoggerFactory.Trace<GetScanLogService>("scanLogConfig: " + JsonConvert.SerializeObject(scanLogConfig), "GetScanLog");
            var testResult = await BuildScanLog(scanLogConfig);
            LoggerFactory.Trace<GetScanLogService>(string.Format("ScanLog: {0}", testResult), "GetScanLog");
            LoggerFactory.Info<GetScanLogService>("End", "GetScanLog");
            // GetScanLog has no catch of its own; BuildScanLog absorbs failures, so the value
            // serialized here is either the processed log or an empty ScanLog.
            return testResult.ToJson();
        }


        private async Task<ScanLog> BuildScanLog(ScanLogConfig scanLogConfig)
        {
            LoggerFactory.Info<GetScanLogService>("Start", "BuildScanLog");
            LoggerFactory.Trace<GetScanLogService>("scanLogConfig: " + JsonConvert.SerializeObject(scanLogConfig), "BuildScanLog");
            ScanLog scanLog = new ScanLog();
            try
            {
                var lastScanDate = _addinSettingsManager.GetLastScanDate();

                // Without a stored last scan date nothing is loaded, even when
                // scanLogConfig.ScanDate is set. For example, a config ScanDate with no stored
                // last scan still yields an empty ScanLog.
                if (!string.IsNullOrEmpty(lastScanDate))
                {
                    DiagLogConvertScanLog scanLogConvert = new DiagLogConvertScanLog(_addinSettingsManager);

                    // A non-empty ScanDate in the config selects that scan; otherwise the stored
                    // last scan date is used as the key.
                    scanLog = string.IsNullOrEmpty(scanLogConfig.ScanDate) ? await _ldeApiManager.LdeApiGetScanLog(lastScanDate) : await _ldeApiManager.LdeApiGetScanLog(scanLogConfig.ScanDate);
                    scanLog.scanSummary.SummaryHeader.PluginVersion = AddinInfoUtils.GetAddinVersion();

                    scanLog.modulesResults.ForEach(module =>
                    {
                        // Modules without an entry in the hide list are left untouched; for the
                        // others, each group's MetaInformation loses every entry whose Name
                        // appears in the list.
                        if (!InformationConstants.InformationListToHide.TryGetValue(module.Id, out var informationToHide))
                        {
                            return;
                        }

                        module.Information.Groups.ForEach(group =>
                        {
                            group.MetaInformation.RemoveAll(metaInformation => informationToHide.Contains(metaInformation.Name));
                        });
                    });

                    // This runs after the hide step, so MakeInfoSummaryWithRbs receives storage
                    // information with hidden metadata already removed; its result replaces the
                    // module's Information.
                    scanLog.modulesResults
                           .FindAll(module => module.Id == ModuleInformation.StorageId.ToUpper())
                           .ForEach(module =>
                                        module.Information =
                                            scanLogConvert.MakeInfoSummaryWithRbs(module.Information, scanLogConfig)
                                   );

                    // Battery modules are matched with == against the upper-cased battery id, so
                    // letter case in module Ids must match exactly.
                    if (scanLogConfig.ShouldGetBatteryCapacityInfo)
                    {
                        ScanLogUtils.AddBatteryHealthInfo(scanLog.modulesResults.Where(module => module.Id == ModuleInformation.BatteryId.ToUpper()).Cast<BaseStorableCategory>().ToList(), _batteryCapacityService);
                    }

                    ScanLogUtils.UpdateTestResultsStatusToCancelled(scanLog.modulesResults.SelectMany(module => module.Response.GroupResults)
                                                                           .SelectMany(groupResult => groupResult.TestResults).Cast<BaseTestResult>());
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Error<GetScanLogService>("Exception", e, "BuildScanLog");
                // A fresh ScanLog replaces the partly modified one, so a failure at any step
                // returns an empty log rather than half-processed data.
                scanLog = new ScanLog();
            }
            LoggerFactory.Trace<GetScanLogService>("Returned the scan log object with: " + "scanLog: " + JsonConvert.SerializeObject(scanLog), "BuildScanLog");
            LoggerFactory.Info<GetScanLogService>("End", "BuildScanLog");
            return scanLog;
        }
    }
}
