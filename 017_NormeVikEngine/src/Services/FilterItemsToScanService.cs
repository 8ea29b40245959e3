/*
 * Trims a scan-items response down to the tests that should run, and works out which requested
 * modules the add-in supports. FilterUsingTestCriteria first stores the per-module test names from
 * a V3 request in _testsFromRequest. It then applies each filter from GetExistingFilters whose
 * criteria hold, and can finally drop devices with no tests and modules that are empty or not
 * loaded. The filter lambdas read _testsFromRequest when they run, so the field must be set before
 * the filter loop, and it is state shared across calls on the same instance. Exceptions are logged
 * and swallowed, which can leave the response partly filtered.
 */
using System;
using System.Collections.Generic;
using NormeVik.Core.DataTypes;
using System.Linq;
using Evritra.LdeApi.Core.Enums;
using NormeVik.Core.DataTypes.GetItemsToScan;
using NormeVik.Core.Factories;
using NormeVik.Core.JsonObjects;
using NormeVik.Core.Modules;
using NormeVik.Engine.Interfaces;
using NormeVik.Engine.Utils;
using NormeVik.LdeApi.LdeApiManager;
using Newtonsoft.Json;

namespace NormeVik.Engine.Services
{
    public class FilterItemsToScanService : IFilterItemsToScanService
    {
        /// <summary>
        /// Maps each lowercased module id to its lowercased requested test names. It is overwritten
        /// on every FilterUsingTestCriteria call that gets past the early returns, and read by the
        /// FilterRequested filter.
        /// </summary>
        private Dictionary<string, HashSet<string>> _testsFromRequest;

        public void FilterUsingTestCriteria(IItemsToScanRequest itemToScanRequest, ItemsToScanResponse response, bool hideUntestableModules = true)
        {
            try
            {
                LoggerFactory.Info<FilterItemsToScanService>("Start", nameof(FilterUsingTestCriteria));
                LoggerFactory.Trace<FilterItemsToScanService>($"{nameof(itemToScanRequest)}:{JsonConvert.SerializeObject(itemToScanRequest)}, {nameof(response)}:{JsonConvert.SerializeObject(response)}", nameof(FilterUsingTestCriteria));

                // A UAC-denied response is left exactly as it came, with no filtering and no
                // module removal.
                if (response.IsUacDenied)
                {
                    LoggerFactory.Info<FilterItemsToScanService>("UAC is denied! No need to filter using criteria.", nameof(FilterUsingTestCriteria));
                    LoggerFactory.Info<FilterItemsToScanService>("End", nameof(FilterUsingTestCriteria));
                    return;
                }

                // Only an empty list returns here; a null CategoryInformation does not, since null
                // compared with 0 is false.
                if (response.CategoryInformation?.Count == 0)
                {
                    LoggerFactory.Info<FilterItemsToScanService>("Response is empty! Nothing to do here.", nameof(FilterUsingTestCriteria));
                    LoggerFactory.Info<FilterItemsToScanService>("End", nameof(FilterUsingTestCriteria));
                    return;
                }

                // A request that is not ItemsToScanRequestV3 becomes null in this cast, which
                // GetTestsFromRequest turns into an empty map, so FilterRequested stays inactive.
                _testsFromRequest = GetTestsFromRequest(itemToScanRequest as ItemsToScanRequestV3);
                LoggerFactory.Debug<FilterItemsToScanService>($"{nameof(_testsFromRequest)}:{JsonConvert.SerializeObject(_testsFromRequest)}", nameof(FilterUsingTestCriteria));

                // Filters run in array order, each narrowing the result of the one before, so a
                // test survives only if every active filter keeps it.
                var filters = GetExistingFilters(itemToScanRequest);
                foreach (var filter in filters)
                {
                    LoggerFactory.Info<FilterItemsToScanService>($"Evaluating filter [{filter.Name}: {filter.Description}].", nameof(FilterUsingTestCriteria));
                    if (!filter.Criteria())
                    {
                        LoggerFactory.Info<FilterItemsToScanService>($"{filter.Name} criteria not fulfilled! Skipping.", nameof(FilterUsingTestCriteria));
                        continue;
                    }

                    response.CategoryInformation.ForEach(module =>
                    {
                        // Each device's Tests is replaced by a new list rather than edited in
                        // place.
                        module.Groups.ForEach(device => device.Tests = device.Tests.Where(test => filter.Filter(module, device, test)).ToList());
                    });
                    LoggerFactory.Debug<FilterItemsToScanService>($"Response after filter:{JsonConvert.SerializeObject(response)}", nameof(FilterUsingTestCriteria));
                }

                // Removal runs after all filters, so a device emptied by any filter is dropped,
                // and a module left with no devices goes with it.
                if (hideUntestableModules)
                {
                    RemoveEmptyDevicesAndUntestableModules(response);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LastScanService>($"{nameof(Exception)}", e, nameof(FilterUsingTestCriteria));
            }

            LoggerFactory.Trace<FilterItemsToScanService>($"{nameof(response)}:{JsonConvert.SerializeObject(response)}", nameof(FilterUsingTestCriteria));
            LoggerFactory.Info<FilterItemsToScanService>("End", nameof(FilterUsingTestCriteria));
        }

        /// <summary>
        /// Drops devices with no tests first, so the module check that follows sees the emptied
        /// groups. It then removes modules with no devices left, or whose LoadingStatus is not
        /// Loaded even if they still have tests.
        /// </summary>
        private void RemoveEmptyDevicesAndUntestableModules(ItemsToScanResponse response)
        {
            response.CategoryInformation.ForEach(module =>
            {
                module.Groups = module.Groups.Where(device => device.Tests.Count > 0).ToList();
            });
            response.CategoryInformation.RemoveAll(module => module.Groups.Count == 0 || module.LoadingStatus != ModuleLoadingStatus.Loaded);
        }

        /// <summary>
        /// Returns the requested module ids that match an available ModuleId. It returns null when
        /// the request matches neither case or an exception is thrown, since filteredModules is
        /// assigned only after a full ToList.
        /// </summary>
        public List<string> GetFilteredModules(IItemsToScanRequest itemsToScanRequest)
        {
            LoggerFactory.Info<FilterItemsToScanService>("Start", nameof(GetFilteredModules));
            LoggerFactory.Trace<FilterItemsToScanService>($"{nameof(itemsToScanRequest)}:{JsonConvert.SerializeObject(itemsToScanRequest)}", nameof(GetFilteredModules));
            string[] allModulesFromRequest = null;
            List<string> filteredModules = null;
            var availableModules = AvailableModules.GetAvailableModules;

            try
            {
                switch (itemsToScanRequest)
                {
                    case ItemsToScanRequestV3 itemsToScanRequestV3:
                        // V3 module names are lowercased, and with no modules listed the
                        // compatibility list from Constants is used. Request order is kept, and
                        // duplicates are not removed.
                        allModulesFromRequest = itemsToScanRequestV3.Modules?.Count > 0
                                                ? itemsToScanRequestV3.Modules.Select(m => m.Module.ToLower()).ToArray()
                                                : Constants.VantageModulesForCompatibilitySupport;
                        var availableModulesIds = availableModules.Select(am => am.ModuleId);
                        filteredModules = allModulesFromRequest.Where(mr => availableModulesIds.Contains(mr)).ToList();
                        break;

                    // The V3 case is tested first, so any request that would match both cases
                    // takes the V3 path.
                    case ItemsToScanRequest _:
                        // Older requests are matched as given, without lowercasing. The Join
                        // output follows availableModules order, and a requested id listed twice
                        // appears twice.
                        allModulesFromRequest = (itemsToScanRequest as ItemsToScanRequest).Modules ?? Constants.VantageModulesForCompatibilitySupport;
                        filteredModules = availableModules
                                          .Join(
                                                allModulesFromRequest,
                                                modulesSupportedByAddin => modulesSupportedByAddin.ModuleId,
                                                modulesFromFront => modulesFromFront,
                                                (modulesSupportedByAddin, modulesFromFront) => modulesFromFront)
                                          .ToList();
                        break;
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LastScanService>($"{nameof(Exception)}", e, nameof(GetFilteredModules));
            }
            finally
            {
                LoggerFactory.Trace<FilterItemsToScanService>($"{nameof(filteredModules)}:{JsonConvert.SerializeObject(filteredModules)}", nameof(GetFilteredModules));
                LoggerFactory.Info<FilterItemsToScanService>("End", nameof(GetFilteredModules));
            }

            return filteredModules;
        }

        /// <summary>
        /// Never returns null: a null request, a null module list or any exception yields an empty
        /// map. For example, "Storage" with ["SMART"] and "storage" with ["Read"] give {"storage":
        /// {"smart","read"}}.
        /// </summary>
        private Dictionary<string, HashSet<string>> GetTestsFromRequest(ItemsToScanRequestV3 itemToScanRequestV3)
        {
            LoggerFactory.Info<FilterItemsToScanService>("Start", nameof(GetTestsFromRequest));
            Dictionary<string, HashSet<string>> result = null;

            try
            {
                if (itemToScanRequestV3?.Modules == null)
                {
                    LoggerFactory.Info<FilterItemsToScanService>("End", nameof(GetTestsFromRequest));
                    return new Dictionary<string, HashSet<string>>();
                }

                // Modules that lowercase to the same id are merged, and a module with no test
                // list is left out of the map.
                result = itemToScanRequestV3.Modules
                                          .Where(module => module.Tests != null)
                                          .GroupBy(module => module.Module.ToLower())
                                          .ToDictionary(
                                                        group => group.Key,
                                                        group => group.SelectMany(module => module.Tests).Select(test => test.Name.ToLower()).ToHashSet());
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LastScanService>($"{nameof(Exception)}", e, nameof(GetTestsFromRequest));
                result = new Dictionary<string, HashSet<string>>();
            }

            LoggerFactory.Info<FilterItemsToScanService>("End", nameof(GetTestsFromRequest));

            return result;
        }

        /// <summary>
        /// Tests that do not work in the standard init mode, keyed by module id and then test name;
        /// only the InitTypeStandard entry is read. Keys are compared with lowercased response
        /// names, so an entry matches only if it is lower case.
        /// </summary>
        private readonly Dictionary<ServerInitMode, Dictionary<string, HashSet<string>>> _nonWorkingTestsByInitMode = new Dictionary<ServerInitMode, Dictionary<string, HashSet<string>>>()
        {
            {
                ServerInitMode.InitTypeStandard,
                new Dictionary<string, HashSet<string>>()
                {
                    {new VideoCardModule().ModuleId, new HashSet<string>() { "stress_test" } },
                }
            }
        };

        /// <summary>
        /// The filters are built fresh on each call. Each Criteria runs when the loop reaches that
        /// filter, so it sees the current _testsFromRequest and server mode.
        /// </summary>
        private ItemsToScanFilter[] GetExistingFilters(IItemsToScanRequest itemToScanRequest)
        {
            return new[]
            {
                new ItemsToScanFilter
                {
                    // Active when the request is an ItemsToScanRequest, and keeps only tests whose
                    // IsAttended is false.
                    Name = "FilterUnattended",
                    Description = "Filter unattended tests",
                    Criteria = () => itemToScanRequest is ItemsToScanRequest,
                    Filter = (module, device, test) => !test.IsAttended,
                },
                new ItemsToScanFilter
                {
                    Name = "FilterRequested",
                    Description = "Filter requested tests only",
                    Criteria = () => _testsFromRequest.Count > 0,
                    Filter = (module, device, test) =>
                    {
                        // Active only when the request listed tests. A test is kept only if both
                        // its module and its name are in the map, so modules absent from the
                        // request lose every test. A module requested with a null test list is
                        // missing from the map too, so its tests are all removed whenever another
                        // module listed tests.
                        var moduleId = module.Name.ToLowerInvariant();
                        var testId = test.Name.ToLowerInvariant();
                        return _testsFromRequest.ContainsKey(moduleId) && _testsFromRequest[moduleId].Contains(testId);
                    },
                },
                new ItemsToScanFilter
                {
                    Name = "FilterNonSystem",
                    Description = "Filter tests that can run as SYSTEM",
                    Criteria = () => LdeApiManager.ServerInitMode == ServerInitMode.InitTypeStandard,
                    Filter = (module, device, test) =>
                    {
                        // Active only while LdeApiManager.ServerInitMode is InitTypeStandard. A
                        // test is removed only when its lowercased module and test names are both
                        // in the standard-mode table, such as stress_test under the video card
                        // module.
                        var moduleId = module.Name.ToLowerInvariant();
                        var testId = test.Name.ToLowerInvariant();
                        var nonWorkingTests = _nonWorkingTestsByInitMode[ServerInitMode.InitTypeStandard];
                        return !nonWorkingTests.ContainsKey(moduleId) || !nonWorkingTests[moduleId].Contains(testId);
                    },
                },
            };
        }
    }
}
