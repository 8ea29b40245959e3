/*
 * Turns an aggregated scan response into LdeApi modules by checking each scan response against the
 * module catalogue loaded earlier. Each response goes through
 * ExtractLdeApiModuleFromScanResponseAggregator, which keeps only group results without a result
 * code and builds one Device from each. Device names, tests and infos are filled by looking up
 * module, device and test ids in ldeApiItemsToScan. Missing devices or tests throw, while missing
 * infos fall back to an empty list. A separate method converts the aggregator to DoScanResponse
 * through a JSON round trip.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.LSCWrapper;
using NormeVik.LdeApi.Mapper.Models;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeVik.LdeApi.Mapper.Mappers.DoScan
{
    public class DoScanResponseAggregatorMapper
    {
        /// <summary>
        /// The returned list can be shorter than addinPayload.Responses, because a response with no
        /// valid group result maps to null and is dropped.
        /// </summary>
        public List<Module> DoScanResponseAggregatorToListOfModules(DoScanResponseAggregator addinPayload, List<Module> ldeApiItemsToScan)
        {
            LoggerFactory.Info<DoScanResponseAggregatorMapper>("Start", nameof(DoScanResponseAggregatorToListOfModules));
            LoggerFactory.Trace<DoScanResponseAggregatorMapper>($"addinPayload: {JsonConvert.SerializeObject(addinPayload)}, ldeApiItemsToScan: {JsonConvert.SerializeObject(ldeApiItemsToScan)}", nameof(DoScanResponseAggregatorToListOfModules));

            // Rejects both a null and an empty catalogue: on null, the ?. yields null, which is
            // not true.
            if (ldeApiItemsToScan?.Any() != true)
            {
                throw new ArgumentException("ldeApiItemsToScan can't be empty. Load the modules first.");
            }

            var listOfResultingModules = addinPayload.Responses
                .Select(groupResult => ExtractLdeApiModuleFromScanResponseAggregator(groupResult, ldeApiItemsToScan))
                .Where(m => m != null)
                .ToList();

            LoggerFactory.Debug<DoScanResponseAggregatorMapper>($"Returned with list of modules:{JsonConvert.SerializeObject(listOfResultingModules)}", nameof(DoScanResponseAggregatorToListOfModules));
            LoggerFactory.Info<DoScanResponseAggregatorMapper>("End", nameof(DoScanResponseAggregatorToListOfModules));
            return listOfResultingModules;
        }

        /// <summary>
        /// Serializes and deserializes with Newtonsoft, so properties are matched by JSON name, and
        /// members that DoScanResponse lacks are silently dropped.
        /// </summary>
        public DoScanResponse DoScanResponseAggregatorToDoScanResponse(DoScanResponseAggregator doScanResponseAggregator)
        {
            return JsonConvert.DeserializeObject<DoScanResponse>(JsonConvert.SerializeObject(doScanResponseAggregator));
        }

        private Module ExtractLdeApiModuleFromScanResponseAggregator(ScanResponseAggregator aggregator, List<Module> ldeApiItemsToScan)
        {
            LoggerFactory.Info<DoScanResponseAggregatorMapper>("Start", nameof(ExtractLdeApiModuleFromScanResponseAggregator));
            LoggerFactory.Trace<DoScanResponseAggregatorMapper>($"aggregator: {JsonConvert.SerializeObject(aggregator)}, ldeApiItemsToScan: {JsonConvert.SerializeObject(ldeApiItemsToScan)}", nameof(ExtractLdeApiModuleFromScanResponseAggregator));

            // A null ResultCode marks a group result as valid; any result carrying a code is left
            // out of the module entirely.
            var validResults = aggregator.GroupResults.Where(gr => gr.ResultCode == null).ToList();

            if (!validResults.Any())
            {
                LoggerFactory.Debug<DoScanResponseAggregatorMapper>($"Returned with no module since no valid group results were found", nameof(ExtractLdeApiModuleFromScanResponseAggregator));
                LoggerFactory.Info<DoScanResponseAggregatorMapper>("End", nameof(ExtractLdeApiModuleFromScanResponseAggregator));
                return null;
            }

            // Only the first valid result supplies the module id and name. Every device is filed
            // under that id, whatever module its own group result names.
            var firstValidResult = validResults.First();

            var moduleId = firstValidResult.ModuleId;
            // The name is upper-cased with invariant culture, e.g. "engine" becomes "ENGINE".
            var moduleName = firstValidResult.ModuleName.ToUpperInvariant();

            // The LINQ chain is lazy, so for each group result the tests are resolved before the
            // name and infos. If a device is missing from the catalogue and it has any tested
            // test, GetTestExtraInfo throws a plain Exception first. Only when all its tests are
            // NotTested does GetLdeApiDeviceName throw an ArgumentException.
            var devices = validResults
                .Select(groupResult => new
                {
                    groupResult,
                    deviceTests = ExtractLdeApiTestsFromGroupResult(groupResult, ldeApiItemsToScan),
                })
                .Select(d => new
                {
                    d.groupResult,
                    d.deviceTests,
                    deviceName = GetLdeApiDeviceName(moduleId, d.groupResult.Id, ldeApiItemsToScan)
                })
                .Select(d => new
                {
                    d.groupResult,
                    d.deviceTests,
                    d.deviceName,
                    deviceInfo = GetLdeApiInfos(moduleId, d.groupResult.Id, ldeApiItemsToScan)
                })
                .Select(d => new Device(d.groupResult.Id, d.deviceName, d.deviceTests, null, d.deviceInfo, null))
                .ToList();

            // Every module built here is marked Loaded.
            var module = new Module(moduleId, moduleName, devices, ModuleLoadingStatus.Loaded, null);

            LoggerFactory.Debug<DoScanResponseAggregatorMapper>($"Returned with list of Module:{JsonConvert.SerializeObject(module)}", nameof(ExtractLdeApiModuleFromScanResponseAggregator));
            LoggerFactory.Info<DoScanResponseAggregatorMapper>("End", nameof(ExtractLdeApiModuleFromScanResponseAggregator));
            return module;
        }

        /// <summary>
        /// Only the first module with a matching id is searched. If that module lacks the device, a
        /// later module with the same id is never consulted, and the lookup still throws.
        /// </summary>
        private string GetLdeApiDeviceName(string moduleId, string deviceId, List<Module> ldeApiItemsToScan)
        {
            var device = ldeApiItemsToScan
                .Where(module => module.Id == moduleId)
                .Select(module => new { module = module, device = module.Devices.FirstOrDefault(d => d.Id == deviceId) })
                .Select(d => d.device)
                .FirstOrDefault();

            if (device == null)
            {
                throw new ArgumentException($"Device not exist in LdeApi: Module {moduleId} - Device: {deviceId}");
            }

            return device.Name;
        }

        private List<Evritra.LdeApi.Core.Models.Test> ExtractLdeApiTestsFromGroupResult(GroupResultAggregator groupResult, List<Evritra.LdeApi.Core.Models.Module> ldeApiItemsToScan)
        {
            LoggerFactory.Info<DoScanResponseAggregatorMapper>("Start", nameof(ExtractLdeApiTestsFromGroupResult));
            LoggerFactory.Trace<DoScanResponseAggregatorMapper>($"groupResult: {JsonConvert.SerializeObject(groupResult)}, ldeApiItemsToScan: {JsonConvert.SerializeObject(ldeApiItemsToScan)}", nameof(ExtractLdeApiTestsFromGroupResult));

            // Tests marked NotTested are skipped. The catalogue lookup uses the module id parsed
            // from the test id, not the group's module id, with the group result id as the device
            // id.
            var deviceTests = groupResult.TestResults
                .Where(test => test.Result != TestResultType.NotTested)
                .Select(test => new
                {
                    test,
                    testInfo = TestInformation.FromTestId(test.Id)
                })
                .Select(d => new
                {
                    d.testInfo,
                    extraInfo = GetTestExtraInfo(ldeApiItemsToScan, d.testInfo.ModuleId, groupResult.Id, d.testInfo.Id)
                })
                .Select(d => new Evritra.LdeApi.Core.Models.Test
                {
                    Id = d.testInfo.Id,
                    Name = d.testInfo.Name,
                    IsEnabled = true,
                    IsAttended = d.extraInfo.isAttended,
                    IsQuickTest = d.testInfo.DiagnosticId == "1",
                    ShortName = d.testInfo.ShortParameter,
                    Parameters = d.extraInfo.Item2
                })
                .ToList();

            LoggerFactory.Debug<DoScanResponseAggregatorMapper>($"Returned with list of Test:{JsonConvert.SerializeObject(deviceTests)}", nameof(ExtractLdeApiTestsFromGroupResult));
            LoggerFactory.Info<DoScanResponseAggregatorMapper>("End", nameof(ExtractLdeApiTestsFromGroupResult));
            return deviceTests;
        }

        /// <summary>
        /// Searches the same way as GetLdeApiDeviceName: only the first module with a matching id
        /// is checked. A missing device leaves the test null through ?., so both a missing device
        /// and a missing test end in the Exception below.
        /// </summary>
        private (bool isAttended, List<Evritra.LdeApi.Core.Models.Parameter> parameters) GetTestExtraInfo(List<Module> ldeApiItemsToScan, string moduleId, string deviceId, string testId)
        {
            LoggerFactory.Info<DoScanResponseAggregatorMapper>("Start", nameof(GetTestExtraInfo));
            LoggerFactory.Trace<DoScanResponseAggregatorMapper>($"ldeApiItemsToScan: {JsonConvert.SerializeObject(ldeApiItemsToScan)}, moduleId: {moduleId}, deviceId: {deviceId}, testId: {testId}", nameof(GetTestExtraInfo));

            var test = ldeApiItemsToScan
                .Where(module => module.Id == moduleId)
                .Select(module => new { module = module, device = module.Devices.FirstOrDefault(d => d.Id == deviceId) })
                .Select(d => new { d.module, d.device, test = d.device?.Tests.FirstOrDefault(t => t.Id == testId) })
                .Select(d => d.test)
                .FirstOrDefault();

            if (test == null)
            {
                throw new Exception($"Test not exist in LdeApi: Module {moduleId} - Device: {deviceId} - Test: {testId}");
            }

            // ToList gives the mapped test its own list, though the Parameter objects are still
            // shared with the catalogue; a null Parameters becomes an empty list.
            var res = (test.IsAttended, test.Parameters?.ToList() ?? new List<Parameter>());

            LoggerFactory.Debug<DoScanResponseAggregatorMapper>($"Returned with isattended equals {res.Item1} and list of Parameters:{JsonConvert.SerializeObject(res.Item2)}", nameof(GetTestExtraInfo));
            LoggerFactory.Info<DoScanResponseAggregatorMapper>("End", nameof(GetTestExtraInfo));

            return res;
        }

        /// <summary>
        /// Never throws: an unknown module, an unknown device or null Infos raises inside the
        /// query, and the catch logs it and returns an empty list.
        /// </summary>
        private List<Evritra.LdeApi.Core.Models.InfoResources> GetLdeApiInfos(string moduleId, string deviceId, List<Module> ldeApiItemsToScan)
        {
            List<Evritra.LdeApi.Core.Models.InfoResources> resultOfInfosObtained = null;

            try
            {
                // For an unknown module, FirstOrDefault yields null and ToList on it throws; for
                // an unknown device, reading d.device.Infos throws.
                resultOfInfosObtained = ldeApiItemsToScan
                   .Where(module => module.Id == moduleId)
                   .Select(module => new { module = module, device = module.Devices.FirstOrDefault(d => d.Id == deviceId) })
                   .Select(d => d.device.Infos)
                   .FirstOrDefault()
                   .ToList();

                // The finally block still runs after this return, so the end-of-method logs are
                // always written.
                return resultOfInfosObtained;
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<DoScanResponseAggregatorMapper>("Exception", ex, nameof(GetLdeApiInfos));
                return new List<Evritra.LdeApi.Core.Models.InfoResources>();
            }
            finally
            {
                // On the catch path the assignment never finished, so this logs a null list even
                // though an empty one is returned.
                LoggerFactory.Debug<DoScanResponseAggregatorMapper>($"Returned with list of the infos:{JsonConvert.SerializeObject(resultOfInfosObtained)}", nameof(GetLdeApiInfos));
                LoggerFactory.Info<DoScanResponseAggregatorMapper>("End", nameof(GetLdeApiInfos));
            }
        }
    }
}
