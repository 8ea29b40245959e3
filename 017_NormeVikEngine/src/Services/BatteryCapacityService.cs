/*
 * Reads the full-charge and design capacity texts from a group's meta information, takes the first
 * short number from each, and turns their ratio into a health percentage and a lowercase degraded
 * flag. The result is a two-entry dictionary keyed by Health and Degraded. A missing entry,
 * unmatched text, a zero design value or any other failure yields null, so callers must check for
 * it.
 */
namespace NormeVik.Engine.Services
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using NormeVik.Core.DataTypes;
    using NormeVik.Core.Enums;
    using NormeVik.Core.Factories;
    using NormeVik.Engine.Interfaces;

    /// <summary>
    /// Class that extracts battery health info from a Group object.
    /// </summary>
    public class BatteryCapacityService : IBatteryCapacityService
    {
        /// <summary>
        /// Health strictly below this percentage counts as degraded; exactly 80 does not.
        /// </summary>
        private static readonly int _baseDegratedValue = 80;
        private static readonly int _percentMultiplier = 100;

        private static readonly string _fullChargeCapacityString = "FULL_CHARGE_CAPACITY";
        private static readonly string _designCapacityString = "DESIGN_CAPACITY";
        /// <summary>
        /// Matches a standalone number with one or two digits on each side of a dot, such as 45.5;
        /// it is tried first so a fractional part is kept.
        /// </summary>
        private static readonly Regex _capacityDecimalValueRegex = new Regex(@"\b(\d{1,2}\.\d{1,2})\b", RegexOptions.Compiled);
        private static readonly Regex _capacityIntValueRegex = new Regex(@"\b(\d{1,2})\b", RegexOptions.Compiled);

        /// <summary>
        /// Calculates battery health from a Group object.
        /// </summary>
        /// <param name="item">Group object with information about fullChargeCapacity and designCapacity.</param>
        /// <returns>The information for ComplementaryInformation.</returns>
        public Dictionary<ComplementaryInformationEntryKeys, string> GetBatteryHealth(global::NormeVik.Core.DataTypes.Group item)
        {
            try
            {
                var fullChargeCapacityMetaInfo = item.MetaInformation.Find(metaInfo => metaInfo.Name == _fullChargeCapacityString).Value;
                var designCapacityMetaInfo = item.MetaInformation.Find(metaInfo => metaInfo.Name == _designCapacityString).Value;

                var fullValue = _capacityDecimalValueRegex.Match(fullChargeCapacityMetaInfo);
                var designValue = _capacityDecimalValueRegex.Match(designCapacityMetaInfo);

                if (!fullValue.Success)
                {
                    // Falls back to a standalone one- or two-digit whole number; if this also
                    // fails, the captured text is empty, TryParse fails and null is returned.
                    fullValue = _capacityIntValueRegex.Match(fullChargeCapacityMetaInfo);
                }

                if (!designValue.Success)
                {
                    designValue = _capacityIntValueRegex.Match(designCapacityMetaInfo);
                }

                if (decimal.TryParse(fullValue.Groups[1].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal realFullValue) &&
                    decimal.TryParse(designValue.Groups[1].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal realDesignValue))
                {
                    // Example: full "45.5" and design "57" (integer fallback) give 45.5 / 57 * 100
                    // ≈ 79.82.
                    var resultPercentage = (realFullValue / realDesignValue) * _percentMultiplier;
                    // A value at or above 100 is shown as "100"; otherwise it is rounded to a
                    // whole number, so 79.82 shows as "80".
                    var resultPercentageString = (resultPercentage >= _percentMultiplier ? _percentMultiplier : resultPercentage).ToString("F0", CultureInfo.InvariantCulture);

                    // Compares the unrounded value, so 79.82 reports "true" although health shows
                    // "80"; the bool text is lowercased to "true" or "false".
                    var resultDegradedString = (resultPercentage < _baseDegratedValue).ToString().ToLowerInvariant();

                    LoggerFactory.Info<BatteryCapacityService>($"Battery health: {resultPercentageString}, degraded: {resultDegradedString}", nameof(GetBatteryHealth));

                    return new Dictionary<ComplementaryInformationEntryKeys, string>
                    {
                        { ComplementaryInformationEntryKeys.Health, resultPercentageString },
                        { ComplementaryInformationEntryKeys.Degraded, resultDegradedString },
                    };
                }
            }
            catch (System.Exception e)
            {
                LoggerFactory.Error<BatteryCapacityService>("GetBatteryHealth: there was an exception", e, nameof(GetBatteryHealth));
            }

            return null;
        }
    }
}
