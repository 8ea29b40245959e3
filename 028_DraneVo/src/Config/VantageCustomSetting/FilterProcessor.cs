/*
 * Evaluates If conditions against one stored device profile. Setup stores the profile in a static
 * field. Process then runs ProcessAttr for each attribute pair and returns the filter's trimmed
 * text only when every one passes. ProcessAttr picks an operator from a name prefix on the
 * attribute value, strips optional parentheses and calls the matching comparison from the operator
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DraneVo.Config.VantageCustomSetting
{
    public static class FilterProcessor
    {
        /// <summary>
        /// Operator names are matched as prefixes of the attribute value, so no name may be a
        /// prefix of another. "neq(x)" does not start with "eq" and "nin" does not start with "in",
        /// so each name here resolves to itself.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, Func<string, string, bool>> processFuncs = new Dictionary<string, Func<string, string, bool>>
        {
            {"eq", Equals},
            {"neq", NotEqual},
            {"in", In},
            {"nin", NotIn},
            {"match", IsMatch},
            {"nmatch", IsNotMatch}
        };

        /// <summary>
        /// Null until Setup runs. Process reads it for every attribute, so calling Process first
        /// throws NullReferenceException.
        /// </summary>
        private static Filter _deviceInfo;

        public static void Setup(Filter customDeviceInfo)
        {
            _deviceInfo = customDeviceInfo;
        }

        /// <summary>
        /// Processes filter object. Compares attributes values from Filter and device info data source.
        /// If all Filter attributes are equal, returns <seealso cref="Filter.Value"/>, otherwise null.
        /// </summary>
        /// <param name="filter">Filter object</param>
        /// <returns></returns>
        public static string Process(Filter filter)
        {
            // The && chain stops at the first failing attribute. Example: a filter with only
            // manufacturer="evritra" and mt="nin(20QD)", on a device with Manufacturer "Evritra"
            // and Mt "20QE", passes both tests and yields the Value.
            if (!(ProcessAttr(filter.Manufacturer, _deviceInfo.Manufacturer) &&
                ProcessAttr(filter.BiosVersion, _deviceInfo.BiosVersion) &&
                ProcessAttr(filter.BiosDate, _deviceInfo.BiosDate) &&
                ProcessAttr(filter.EcVersion, _deviceInfo.EcVersion) &&
                ProcessAttr(filter.Family, _deviceInfo.Family) &&
                ProcessAttr(filter.Sku, _deviceInfo.Sku) &&
                ProcessAttr(filter.EnclosureType, _deviceInfo.EnclosureType) &&
                ProcessAttr(filter.Mtm, _deviceInfo.Mtm) &&
                ProcessAttr(filter.Mt, _deviceInfo.Mt) &&
                ProcessAttr(filter.Brand, _deviceInfo.Brand) &&
                ProcessAttr(filter.SubBrand, _deviceInfo.SubBrand) &&
                ProcessAttr(filter.SerialNumber, _deviceInfo.SerialNumber) &&

                ProcessAttr(filter.Name, _deviceInfo.Name) &&
                ProcessAttr(filter.Version, _deviceInfo.Version) &&
                ProcessAttr(filter.Bitness, _deviceInfo.Bitness) &&
                ProcessAttr(filter.Geo, _deviceInfo.Geo) &&
                ProcessAttr(filter.Locale, _deviceInfo.Locale) &&
                ProcessAttr(filter.IsArm, _deviceInfo.IsArm) &&
                ProcessAttr(filter.IsSMode, _deviceInfo.IsSMode)
                )) return null;

            return filter.Value?.Trim();
        }

        /// <summary>
        /// Equality ignores case. For example, "eq(EVRITRA)" or plain "evritra" both match
        /// "Evritra".
        /// </summary>
        static bool Equals(string filterAttr, string dataSourceAttr)
        {
            return filterAttr == null || filterAttr.Equals(dataSourceAttr, StringComparison.OrdinalIgnoreCase);
        }

        static bool NotEqual(string filterAttr, string dataSourceAttr)
        {
            return filterAttr == null || !filterAttr.Equals(dataSourceAttr, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The attribute text is used as a .NET regular expression, case-insensitively, with no
        /// anchors added, so match(T14) also matches "T14s".
        /// </summary>
        static bool IsMatch(string regex, string dataSourceAttr)
        {
            return regex == null || Regex.IsMatch(dataSourceAttr, regex, RegexOptions.IgnoreCase);
        }

        static bool IsNotMatch(string regex, string dataSourceAttr)
        {
            return regex == null || !Regex.IsMatch(dataSourceAttr, regex, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Example: in(20QD, 20QE) arrives as "20QD, 20QE" and splits into "20QD" and " 20QE", each
        /// trimmed, so a device value of "20qe" passes.
        /// </summary>
        static bool In(string filterAttr, string dataSourceAttr)
        {
            return filterAttr == null || filterAttr.Split(',').Any(o => o.Trim().Equals(dataSourceAttr, StringComparison.InvariantCultureIgnoreCase));
        }

        static bool NotIn(string filterAttr, string dataSourceAttr)
        {
            return filterAttr == null || !filterAttr.Split(',').Any(o => o.Trim().Equals(dataSourceAttr, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Process filter attribute
        /// </summary>
        /// <param name="filterAttr">Filter attribute</param>
        /// <param name="dataSourceAttr">Data source attribute</param>
        /// <returns></returns>
        static bool ProcessAttr(string filterAttr, string dataSourceAttr)
        {
            if (filterAttr == null)
            {
                return true;
            }

            // With no operator prefix the whole attribute text goes to eq, parentheses included.
            string processorKey = processFuncs.Keys.FirstOrDefault(filterAttr.StartsWith);
            if (processorKey == null)
            {
                processorKey = "eq";
            }
            else
            {
                string parsedAttr = filterAttr.Substring(processorKey.Length);
                // Parentheses are removed only as an outer pair; "eq(x" keeps its opening bracket
                // and compares "(x".
                if (parsedAttr.StartsWith("(") && parsedAttr.EndsWith(")"))
                {
                    parsedAttr = parsedAttr.Remove(parsedAttr.Length - 1).Remove(0, 1);
                }

                filterAttr = parsedAttr;
            }

            return processFuncs[processorKey].Invoke(filterAttr, dataSourceAttr);
        }
    }
}
