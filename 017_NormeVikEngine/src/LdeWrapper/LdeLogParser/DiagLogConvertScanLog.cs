/*
 * Adds a recover-bad-sectors support entry to every device group of the storage category. Support
 * is decided by matching each group's Udi against a semicolon-separated list read from add-in
 * settings. The category is changed in place and also returned. Other categories pass through
 * untouched, as does the storage category when the scan log config turns this info off.
 */
using System.Linq;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;
using NormeVik.Core.Services;
using NormeVik.Engine.Services;
using Newtonsoft.Json;

namespace NormeVik.Engine.LdeWrapper.LdeLogParser
{
    public class DiagLogConvertScanLog
    {
        private readonly IAddinSettingsManager _addinSettingsManager;

        public DiagLogConvertScanLog(IAddinSettingsManager addinSettingsManager)
        {
            _addinSettingsManager = addinSettingsManager;
        }

        public CategoryInformation MakeInfoSummaryWithRbs(CategoryInformation categoryInformationStorage, ScanLogConfig scanLogConfig)
        {
            LoggerFactory.Info<DiagLogConvertScanLog>("Start", nameof(MakeInfoSummaryWithRbs));
            LoggerFactory.Trace<DiagLogConvertScanLog>($"{nameof(categoryInformationStorage)}: {JsonConvert.SerializeObject(categoryInformationStorage)}"
                                                           + $", {nameof(scanLogConfig)}: {JsonConvert.SerializeObject(scanLogConfig)}", nameof(MakeInfoSummaryWithRbs));

            // A null setting leaves devicesSupported null, so every group is marked not supported.
            // For example, "A;B" becomes ["A","B"], and only groups whose Udi equals A or B
            // exactly, case-sensitively, are marked supported.
            var devicesSupported = _addinSettingsManager.GetRBSDevicesSupported()?.Split(';');
            // Name is compared with the upper-cased StorageId, so the category name must already
            // be upper case to match.
            if (categoryInformationStorage.Name == ModuleInformation.StorageId.ToUpper() && scanLogConfig.ShouldShowRecoverBadSectorsInfo)
            {
                categoryInformationStorage.Groups.ForEach(
                    group =>
                    {
                        var checkRBSValidDeviceSupported = devicesSupported?.Any(item => item == group.Udi) ?? false;
                        // Add appends, so running this twice on the same category gives each group
                        // two entries.
                        group.MetaInformation.Add(
                            new InfoSummary
                            {
                                Name = TranslationToken.RECOVER_BAD_SECTORS,
                                Index = string.Empty,
                                Value = checkRBSValidDeviceSupported ? TranslationToken.RECOVER_BAD_SECTORS_SUPPORTED : TranslationToken.RECOVER_BAD_SECTORS_NOT_SUPPORTED
                            });
                    });
            }

            LoggerFactory.Trace<DiagLogConvertScanLog>($"Returned the category information with: {nameof(categoryInformationStorage)}: {JsonConvert.SerializeObject(categoryInformationStorage)}", nameof(MakeInfoSummaryWithRbs));
            LoggerFactory.Info<DiagLogConvertScanLog>("End", nameof(MakeInfoSummaryWithRbs));

            return categoryInformationStorage;
        }
    }
}
