/*
 * Decides which client event records are kept and what data they carry. It compares versions,
 * drops records that fail validation, applies a product policy's allow and deny lists by action,
 * component and event name, and samples identifiers deterministically. FilterEventsByPolicy first
 * narrows the record set and then clears event data on the records that remain, changing those
 * record objects in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using Evritra.Uds.ClientEvents.Services.Repositories;

namespace Evritra.Uds.ClientEvents.Services
{
    internal static class FilterLogic
    {
        /// <summary>
        /// Compares versions numerically part by part, treating missing trailing parts as zero, so
        /// "1.2" equals "1.2.0"; returns true when actual is equal to or newer than required.
        /// </summary>
        internal static bool IsRequiredVersionSufficient(string required, string actual)
        {
            string NormalizeVersion(string version)
            {
                return string.Join(".", Regex.Matches(version, @"\d+")
                               .Cast<Match>()
                               .Select(m => m.Value));
            }

            // No minimum is set, so any actual version passes, even a missing one.
            if (string.IsNullOrWhiteSpace(required))
            {
                return true;
            }

            var reqParts = NormalizeVersion(required).Split('.').Select(int.Parse).ToArray();
            var actualVersion = string.IsNullOrEmpty(actual) ? string.Empty : NormalizeVersion(actual);
            if (actualVersion.Length == 0) return false;
            var actualParts = actualVersion.Split('.').Select(int.Parse).ToArray();

            // The first differing part decides. Example: required "1.10" and actual "1.9" tie on
            // 1, then 9 < 10 returns false.
            for (int i = 0; i < Math.Max(reqParts.Length, actualParts.Length); i++)
            {
                int reqVal = i < reqParts.Length ? reqParts[i] : 0;
                int actVal = i < actualParts.Length ? actualParts[i] : 0;

                if (actVal > reqVal) return true;
                if (actVal < reqVal) return false;
                // equal so far, then compare next time
            }

            return true; // all parts equal.
        }

        public static IEnumerable<EventRecord> FilterInvalidEvents(IEnumerable<EventRecord> records)
        {
            // Null or empty input comes back unchanged, so null stays null.
            if (records == null || !records.Any())
            {
                return records;
            }

            // Keep only those that can be validated.
            return records.Where(x => EventRecord.ValidateEvent(x, false)).ToList();
        }

        /// <summary>
        /// Six filtering calls remove records, then six data calls clear Event.DataJson on the
        /// survivors; a call whose list is null or empty does nothing.
        /// </summary>
        public static IEnumerable<EventRecord> FilterEventsByPolicy(IEnumerable<EventRecord> records, Model.ProductPolicy policy)
        {
            if (records == null || !records.Any())
            {
                return records;
            }

            Action<
                IEnumerable<string>,
                Func<EventRecord, string>, // accessor
                bool // Mode
                > filterByString = (reqs, getString, isRequired) =>
                {
                    if (reqs != null && reqs.Any())
                    {
                        
                        // Reassigns the captured records parameter, so each call narrows the
                        // previous result and the lists combine as AND conditions.
                        records = records.Where((e) =>
                        {
                            var val = getString(e);
                            if (string.IsNullOrWhiteSpace(val))
                            {
                                // A missing value fails an allow list but passes a deny list.
                                return !isRequired;
                            }
                            if (!isRequired)
                            {
                                return !reqs.Contains(val, StringComparer.OrdinalIgnoreCase); // Keep only events whose names are NOT in the list
                            }
                            return reqs.Contains(val, StringComparer.OrdinalIgnoreCase);    // Keep only events whose names ARE in the list
                        }).ToList();
                    }
                };

            Action<
                IEnumerable<string>,
                Func<EventRecord, string>, // accessor
                bool // Mode
                > attenuateData = (reqs, getString, isRequired) =>
                {
                    if (reqs != null && reqs.Any())
                    {
                        // With isRequired true, this selects records whose value is blank or
                        // unlisted; with false, it selects listed values. Example:
                        // AllowedActionsWithData ["view"] clears data on "click" and keeps it on
                        // "View".
                        var toAttenuate = records.Where(e =>
                    {
                        var val = getString(e);
                        if (String.IsNullOrWhiteSpace(val))
                        {
                            return isRequired; // Include only if isRequired == true
                        }

                        var listed = reqs.Contains(val, StringComparer.OrdinalIgnoreCase);

                        return isRequired != listed;
                    }); // Filter

                        foreach (var attenuateThis in toAttenuate)
                        {
                            // Changes the record objects themselves, so the caller's records lose
                            // their data too.
                            attenuateThis.Event.DataJson = null;
                        }
                    }
                };

            // When only allowed are supplied then only allowed should be used.
            // Reverse of those is also true.
            filterByString(policy.AllowedActions, x => x.Event?.Action, true);
            filterByString(policy.UnallowedActions, x => x.Event?.Action, false);
            filterByString(policy.AllowedComponents, x => x.Context?.Product?.ComponentId, true);
            filterByString(policy.UnallowedComponents, x => x.Context?.Product?.ComponentId, false);
            filterByString(policy.AllowedEventNames, x => x.Event?.Name, true);
            filterByString(policy.UnallowedEventNames, x => x.Event?.Name, false);

            attenuateData(policy.AllowedActionsWithData, x => x.Event.Action, true);
            attenuateData(policy.UnallowedActionsWithData, x => x.Event.Action, false);
            attenuateData(policy.AllowedComponentsWithData, x => x?.Context?.Product?.ComponentId, true);
            attenuateData(policy.UnallowedComponentsWithData, x => x?.Context?.Product?.ComponentId, false);
            attenuateData(policy.AllowedEventNamesWithData, x => x.Event.Name, true);
            attenuateData(policy.UnallowedEventNamesWithData, x => x.Event.Name, false);

            return records.ToList();
        }


        /// <summary>
        /// The same identifier and percentage always give the same answer, and because the limit
        /// only grows with percentage, an identifier sampled at one rate stays sampled at any
        /// higher rate.
        /// </summary>
        public static bool IsApplicableWithinSamplingRate(string identifier, double percentage)
        {
            double CubeRoot(double value)
            {
                return Math.Pow(value, 1.0 / 3.0);
            }

            if (percentage < 0.001) // Anything less and we will pass because we are just going to round it to zero.
            {
                return false;
            }
            if (percentage > 100)
            {
                return true;
            }
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            // Returns a number between 0 and 256
            int limit = (int)Math.Round(CubeRoot(Math.Min(Math.Max(0.0001, percentage), 100) / 100) * 256d);
            // At 100 percent the product is 256; capping at 255 lets every byte pass, so every
            // non-empty identifier is sampled.
            limit = Math.Min(limit, 255); // Since max is 255, 0-255 is 256 values.

            using (var sha = SHA256.Create())
            {
                var output = sha.ComputeHash(Encoding.UTF8.GetBytes(identifier)); // Just grab the first 3 bytes of the hash.

                return output[0] <= limit
                    && output[1] <= limit
                    && output[2] <= limit;
            }
        }
    }
}
