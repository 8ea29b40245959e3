/*
 * Queries a device-filter service over RPC for named "HypothesisGroups" variables and turns the
 * replies into a feature flag, per-category lists of tests to hide, and thermal thresholds per
 * hardware module. Each query sends the "calc" command to the "Utilities.DeviceFilter" contract
 * and reads the "result" entry of a reply that is deserialized as a string-to-string dictionary.
 * LoadTestsToHideFromHypothesis fills TestsToHideFromHypothesis, and HideTestBasedOnHypothesis
 * reads it. Until the load succeeds the property holds an empty dictionary, so nothing is hidden.
 * The client id from add-in settings, parsed as a SegmentType, picks which feature key is queried.
 */
using Evritra.VantageService.Utilities.Messaging;
using NormeVik.Core.DataTypes;
using NormeVik.Core.DataTypes.ThermalTool;
using NormeVik.Core.Enums;
using NormeVik.Core.Services;
using NormeVik.Engine.Extensions;
using Evritra.VantageService.Utilities.LogUtil;
using NormeVik.Engine.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NormeVik.Engine.Services
{
    public class HypothesisService : IHypothesisService
    {
        /// <summary>
        /// Keyed by category id. Each value lists test names with any leading "TEST_" already
        /// stripped, or the marker "HIDE_ALL". It starts empty so that lookups made before loading
        /// simply find nothing.
        /// </summary>
        public ReadOnlyDictionary<string, string[]> TestsToHideFromHypothesis { get; private set; } = new ReadOnlyDictionary<string, string[]>(new Dictionary<string, string[]>());

        private readonly IAddinSettingsManager _addinSettingsManager;
        private readonly IRpcClientWrapper _rpcClient;
        private const string _deviceFilterContract = "Utilities.DeviceFilter";
        private const string _deviceFilterCalcCommand = "calc";

        /// <summary>
        /// This constructor builds its own RPC client and settings reader; the second constructor
        /// takes both from the caller.
        /// </summary>
        public HypothesisService()
        {
            _rpcClient = new RpcClientWrapper();
            _addinSettingsManager = new VantageServiceSettingsUtils();
        }

        public HypothesisService(IRpcClientWrapper rpcClient, IAddinSettingsManager addinSettingsManager)
        {
            _rpcClient = rpcClient;
            _addinSettingsManager = addinSettingsManager;
        }

        /// <summary>
        /// Mutates the category in place: tests named in its hide list are removed from every
        /// group, and groups left empty are dropped. Example: a list ["A"] with groups G1{A,B} and
        /// G2{A} leaves only G1{B}.
        /// </summary>
        public void HideTestBasedOnHypothesis(CategoryInformation category)
        {
            if (TestsToHideFromHypothesis == null || !TestsToHideFromHypothesis.ContainsKey(category.Id))
            {
                Logger.Log(Logger.Level.Info, $"No tests from {category.Id} module needs to be hidden.");
                return;
            }

            var testsToHide = TestsToHideFromHypothesis[category.Id];

            // The "HIDE_ALL" marker clears every group at once, without matching any names.
            if (testsToHide.Contains("HIDE_ALL"))
            {
                Logger.Log(Logger.Level.Info, $"All tests from {category.Id} module were hidden.");
                category.Groups.Clear();
                return;
            }

            // This snapshot is used only for the log line below.
            var testsBeforeAppliedProcess = category.Groups.SelectMany(group => group.Tests.Select(test => test.Name)).ToArray();

            Logger.Log(Logger.Level.Info, $"All tests from {category.Id} module before hidden process: {string.Join(", ", testsBeforeAppliedProcess)}.");

            // Matches are collected into an array first and removed in a separate loop, because
            // removing from the same Tests collections while this query enumerates them would
            // break the enumeration.
            var hiddenTests = category.Groups.SelectMany(
                group =>
                    group.Tests.Where(test => testsToHide.Contains(test.Name))
            ).ToArray();

            for (int i = 0; i < hiddenTests.Length; i++)
            {
                var hiddenTest = hiddenTests[i];
                // Each matched test is removed from every group, so a test object listed in
                // several groups is taken out of each of them.
                category.Groups.ForEach(group => group.Tests.Remove(hiddenTest));
            }

            // Reassigned with a filtered copy, so groups emptied by the removal no longer reach
            // the caller.
            category.Groups = category.Groups.Where(g => g.Tests.Count > 0).ToList();

            var testsAfterAppliedProcess = category.Groups.SelectMany(group => group.Tests.Select(test => test.Name)).ToArray();
            var testsAfterAppliedProcessString = string.Join(", ", testsAfterAppliedProcess);
            // An empty joined string means no tests remain, so the all-hidden message is logged
            // instead of an empty list.
            var message = string.IsNullOrEmpty(testsAfterAppliedProcessString) ? $"All tests from {category.Id} module were hidden." : $"All tests from {category.Id} module after hidden process: {testsAfterAppliedProcessString}.";
            Logger.Log(Logger.Level.Info, message);
        }

        /// <summary>
        /// Returns true only when the device filter reports exactly the string "true" for the key
        /// mapped to the current segment. A missing map entry, any other reply, or any exception
        /// gives false.
        /// </summary>
        public bool LoadFeaturesAvailableFromHypothesis(Dictionary<SegmentType, string> hypothesisKeyMaps)
        {
            try
            {
                var clientId = _addinSettingsManager.GetClientId();
                // The parse ignores case. Unknown ids fall back to SegmentType.Any, so such
                // clients get false unless the map has an Any entry.
                if (!Enum.TryParse(clientId, true, out SegmentType segment))
                {
                    Logger.Log(Logger.Level.Info, $"ClientId '{clientId}' is not a valid SegmentType! Using SegmentType.Any instead.");
                    segment = SegmentType.Any;
                }

                if (!hypothesisKeyMaps.TryGetValue(segment, out var featureFromHypothesis))
                {
                    Logger.Log(Logger.Level.Info, "No hypothesis key was found.");
                    return false;
                }

                // The doubled braces are escapes in the interpolated string; for a key "X" the
                // parameter becomes {'var':'HypothesisGroups.X'}.
                var deviceFilterCalcParams = $"{{'var':'HypothesisGroups.{featureFromHypothesis}'}}";
                var featureListFromHypothesisResponse = _rpcClient.SendRequest(_deviceFilterContract, _deviceFilterCalcCommand, deviceFilterCalcParams);
                var featureFromHypothesisResponse = JsonConvert.DeserializeObject<IDictionary<string, string>>(featureListFromHypothesisResponse.Payload);

                // The comparison is exact and ordinal, so a result of "True" counts as
                // unavailable.
                if (featureFromHypothesisResponse != null
                    && featureFromHypothesisResponse.TryGetValue("result", out var result)
                    && result == "true")
                {
                    Logger.Log(Logger.Level.Info, $"{featureFromHypothesis} is available.");
                    return true;
                }

                Logger.Log(Logger.Level.Info, $"{featureFromHypothesis} is not available.");
                return false;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, $"An error occurred while loading features: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Unlike the other queries, this method has no catch. RPC or JSON failures propagate to
        /// the caller and leave TestsToHideFromHypothesis as it was.
        /// </summary>
        public void LoadTestsToHideFromHypothesis()
        {
            var deviceFilterCalcParams = $"{{'var':'HypothesisGroups.HardwareScan-HideTests'}}";
            const string noTestToBeHiddenMessage = "No tests to be hidden were found on Hypothesis.";

            var httpRequest = _rpcClient.SendRequest(_deviceFilterContract, _deviceFilterCalcCommand, deviceFilterCalcParams);
            var hideTestsHttpResponse = httpRequest.Payload;

            // An empty payload, like an empty result below, keeps the previously loaded lists.
            if (string.IsNullOrEmpty(hideTestsHttpResponse))
            {
                Logger.Log(Logger.Level.Info, noTestToBeHiddenMessage);
                return;
            }

            var hideTestsResponse = JsonConvert.DeserializeObject<IDictionary<string, string>>(hideTestsHttpResponse);

            if (string.IsNullOrEmpty(hideTestsResponse?["result"]))
            {
                Logger.Log(Logger.Level.Info, noTestToBeHiddenMessage);
                return;
            }

            // The "result" value is itself a JSON string encoding an object of category id to
            // test-name arrays, so it is deserialized a second time before the prefixes are
            // stripped.
            TestsToHideFromHypothesis = FixNameOfTests(JsonConvert.DeserializeObject<IReadOnlyDictionary<string, string[]>>(hideTestsResponse["result"]));
        }

        /// <summary>
        /// For each module id, this looks up the hardware name, queries a thresholds variable built
        /// from it, and collects the parsed replies. Unmapped ids and empty replies are skipped.
        /// Any exception discards what was gathered and returns an empty list.
        /// </summary>
        public List<ThermalToolTemperatureThresholdsResponse> ThermalToolThresholdsFromHypothesis(List<string> deviceType)
        {
            try
            {
                var parsedThresholds = new List<ThermalToolTemperatureThresholdsResponse>();
                foreach (string device in deviceType)
                {
                    if (HardwareModuleConstants.ModuleIdToHardwareNameMap.TryGetValue(device, out var deviceName))
                    {
                        // Underscores are removed before CapitalizeFirstLetter is applied; for
                        // example, "a_b" becomes "ab" first. The result is inserted into
                        // VAN_HardwareScanThermalTool{name}Thresholds.
                        string deviceTypeHypollutionName = deviceName.Replace("_", "").CapitalizeFirstLetter();
                        var deviceFilterCalcParams = $"{{'var':'HypothesisGroups.VAN_HardwareScanThermalTool{deviceTypeHypollutionName}Thresholds'}}";

                        var httpRequest = _rpcClient.SendRequest(_deviceFilterContract, _deviceFilterCalcCommand, deviceFilterCalcParams);
                        var hideTestsHttpResponse = httpRequest.Payload;

                        if (string.IsNullOrEmpty(hideTestsHttpResponse))
                        {
                            Logger.Log(Logger.Level.Info, $"Empty response received for module '{deviceName}'. Skipping.");
                            continue;
                        }

                        var hideTestsResponse = JsonConvert.DeserializeObject<IDictionary<string, string>>(hideTestsHttpResponse);

                        if (hideTestsResponse == null || !hideTestsResponse.TryGetValue("result", out var thresholdsResult) || string.IsNullOrEmpty(thresholdsResult))
                        {
                            Logger.Log(Logger.Level.Info, $"No 'result' key found or empty in the response for module '{deviceName}'. Skipping.");
                            continue;
                        }

                        var deviceThresholds = JsonConvert.DeserializeObject<ThermalToolTemperatureThresholdsResponse>(thresholdsResult);

                        // Overwrites any ModuleName from the JSON with the upper-case hardware
                        // name, so every entry is labelled by the map rather than by the reply.
                        deviceThresholds.ModuleName = deviceName.ToUpperInvariant();

                        parsedThresholds.Add(deviceThresholds);
                        Logger.Log(Logger.Level.Info, $"Added temperature thresholds for module '{deviceName}'.");
                    }
                    else
                    {
                        Logger.Log(Logger.Level.Info, $"Device ID '{device}' not found in ModuleIdToHardwareNameMap. Skipping.");
                    }
                }

                return parsedThresholds;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "ThermalTool " + ex.Message);
            }

            return new List<ThermalToolTemperatureThresholdsResponse>();
        }

        /// <summary>
        /// Keeps every key and strips a leading "TEST_" from each name, so "TEST_Memory" becomes
        /// "Memory" and "Memory" stays unchanged. This makes the names match the test names
        /// compared in HideTestBasedOnHypothesis.
        /// </summary>
        private ReadOnlyDictionary<string, string[]> FixNameOfTests(IReadOnlyDictionary<string, string[]> source)
        {
            IDictionary<string, string[]> sourceWithoutTestPrefix = new Dictionary<string, string[]>();

            foreach (var key in source.Keys)
            {
                var testSourceWithoutTestPrefix = source[key]
                    .Select(testName => testName.StartsWith("TEST_") ? testName.Substring("TEST_".Length) : testName)
                    .ToArray();

                sourceWithoutTestPrefix.Add(key, testSourceWithoutTestPrefix);
            }

            return new ReadOnlyDictionary<string, string[]>(sourceWithoutTestPrefix);
        }
    }
}
