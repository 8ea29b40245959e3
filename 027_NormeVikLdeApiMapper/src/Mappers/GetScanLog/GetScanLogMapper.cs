/*
 * Converts a LogHistory into a ScanLog made of a summary and one category per module.
 * LogHistoryToScanLog drives the work. It first builds the module categories from the first
 * iteration, because that pass also finds whether any diagnostic group failed. It then builds the
 * summary, whose result description depends on that flag. Each module becomes two lists built from
 * the same null-filtered Diagnostics, groups for the category information and group results for
 * the response, so their positional ids match. Names, keys and values shown to the user pass
 * through one TokenMapper held by the instance.
 */
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.Resources;
using Evritra.LdeApi.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static NormeVik.Core.Constants.MapperConstants;

namespace NormeVik.LdeApi.Mapper.Mappers.GetScanLog
{
    public class GetScanLogMapper
    {
        /// <summary>
        /// Translates raw tokens from the log (test names, property and resource keys and values)
        /// into the expected display tokens. It is created once per mapper in the constructor and
        /// reused by every call.
        /// </summary>
        private readonly TokenMapper _tokenMapper;

        public GetScanLogMapper()
        {
            _tokenMapper = new TokenMapper();
        }

        /// <summary>
        /// Convert the LogHistory to a ScanLog.
        /// </summary>
        /// <param name="logHistory"></param>
        public ScanLog LogHistoryToScanLog(LogHistory logHistory)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");
            
            LoggerFactory.Trace<GetScanLogMapper>(
                $"logHistory: {JsonConvert.SerializeObject(logHistory)}");

            // Created before the null check so that a null input still yields a ScanLog, with
            // scanSummary and modulesResults left unset by this method.
            ScanLog returnScanlog = new ScanLog();

            //Empty log history returns a frame
            if (logHistory == null)
            {
                // On this path the method returns right after this entry, so no End entry is
                // logged.
                LoggerFactory
                    .Info<GetScanLogMapper>($"Trying to convert an empty modules object, skipping");

                return returnScanlog;
            }

            // Only the first iteration's modules are mapped. This call runs before the summary is
            // built because the summary's result description needs the hasFailResult flag returned
            // here.
            var convertedModuleData = 
                MakeModuleResultObjectFromLogHistoryModule(
                    logHistory.Iterations.FirstOrDefault().Modules.ToList());

            returnScanlog.scanSummary = MakeScanSummaryObjectFromLogHistory(
                logHistory, convertedModuleData.hasFailResult); //header and summary

            returnScanlog.modulesResults = convertedModuleData.moduleResultList;

            LoggerFactory
                .Debug<GetScanLogMapper>(
                    $"Returned an object with: {JsonConvert.SerializeObject(returnScanlog)}");

            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return returnScanlog;
        }

        private ScanLogSummary MakeScanSummaryObjectFromLogHistory(LogHistory logHistory, bool hasFailResult)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");

            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"{nameof(logHistory)}: {JsonConvert.SerializeObject(logHistory)}, " +
                    $"{nameof(hasFailResult)}: {hasFailResult}");

            // FinalResultCode is copied from the first iteration, but its description depends only
            // on hasFailResult, whatever that code holds. For example, one failed group in any
            // module gives FINAL_RESULT_CODE_FAIL. Result is consolidated from every module's
            // SummaryResult in that iteration, including modules whose repeated names caused them
            // to be skipped in the module list.
            ScanLogSummary logSummary = new ScanLogSummary()
            {
                FinalResultCode = logHistory.Iterations[0].FinalResultCode,
                FinalResultCodeDescription = hasFailResult
                    ? FINAL_RESULT_CODE_FAIL
                    : FINAL_RESULT_CODE_SUCCESS,
                Result = LogStatus.ConsolidateScanResult(
                    logHistory.Iterations.FirstOrDefault()
                    .Modules.Select(module => module.SummaryResult).ToList()),
                ScanDate = logHistory.StartTime,
                SummaryHeader = MakeScanLogSummaryHeaderFronLogHistory(logHistory)
            };

            LoggerFactory
                .Debug<GetScanLogMapper>(
                    $"Returned an object with: {JsonConvert.SerializeObject(logSummary)}");

            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return logSummary;
        }

        private ScanLogSummaryHeader MakeScanLogSummaryHeaderFronLogHistory(
            LogHistory logHistory)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");
            
            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"logHistory: {JsonConvert.SerializeObject(logHistory)}");

            // PluginVersion is set to an empty string rather than read from the log. The network
            // list receives only the first wired and the first wireless address.
            ScanLogSummaryHeader scanLogSummaryHeader = 
                new ScanLogSummaryHeader()
                {
                    BiosVersion = logHistory.BiosVersion,
                    CliVersion = logHistory.ApplicationVersion,
                    PluginVersion = string.Empty,
                    MachineModel = logHistory.MachineModel,
                    NetworkInterfaces = MakeNetworkInterfaces(
                        logHistory.WiredEthernetMacAddress1, logHistory.WirelessMacAddress1),
                    ProductName = logHistory.MachineTypeModel,
                    SerialNumber = logHistory.MachineSerialNumber,
                    StartDate = logHistory.StartTime,
                    EndDate = logHistory.FinishTime
                };

            LoggerFactory
                .Debug<GetScanLogMapper>(
                    $"Returned an object with: {JsonConvert.SerializeObject(scanLogSummaryHeader)}");

            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return scanLogSummaryHeader;
        }

        /// <summary>
        /// Builds at most two entries, wired first and then wireless, and skips any address that is
        /// null or empty. With both addresses missing, the list is empty. Both entries share
        /// NETWORK_INTERFACES_INDEX, so they are told apart only by Name, which is looked up in the
        /// translation dictionary by label.
        /// </summary>
        private List<NetworkInterfaceEntry> MakeNetworkInterfaces(string wiredEthernetMacAddress1, string wirelessMacAddress1)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");
            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"wiredEthernetMacAddress1: {wiredEthernetMacAddress1}, wirelessMacAddress1: {wirelessMacAddress1}");

            List<NetworkInterfaceEntry> returnInterfaces = new List<NetworkInterfaceEntry>();

            if (!string.IsNullOrEmpty(wiredEthernetMacAddress1))
            {
                returnInterfaces.Add(new NetworkInterfaceEntry()
                {
                    Index = NETWORK_INTERFACES_INDEX,
                    MAC = wiredEthernetMacAddress1,
                    Name = TranslationToken.NETWORK_INTERFACE_DICTIONARY[LogConstants.WIRED_MAC_LABEL]
                });
            }

            if (!string.IsNullOrEmpty(wirelessMacAddress1))
            {
                returnInterfaces.Add(new NetworkInterfaceEntry()
                {
                    Index = NETWORK_INTERFACES_INDEX,
                    MAC = wirelessMacAddress1,
                    Name = TranslationToken.NETWORK_INTERFACE_DICTIONARY[LogConstants.WIRELESS_MAC_LABEL]
                });
            }

            LoggerFactory
                .Debug<GetScanLogMapper>($"Returned with list of modules: {JsonConvert.SerializeObject(returnInterfaces)}");

            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return returnInterfaces;
        }

        /// <summary>
        /// Returns the mapped categories together with a flag that is true when any group of any
        /// kept module has the fail description.
        /// </summary>
        private (bool hasFailResult, List<ScanLogStorableCategory> moduleResultList) MakeModuleResultObjectFromLogHistoryModule(List<LogHistoryModule> modules)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");
            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"{nameof(modules)}:{JsonConvert.SerializeObject(modules)}");

            bool hasFailResult = false;
            List<ScanLogStorableCategory> moduleResultList = new List<ScanLogStorableCategory>();

            foreach (LogHistoryModule module in modules)
            {
                // Modules are keyed by name. When a name repeats, the first module with that name
                // is kept and later ones are dropped, so they neither add a category nor affect
                // hasFailResult. The check works because MakeCategoryInformationObject sets
                // Information.Name to the module name.
                if (moduleResultList.Any(sc => sc.Information.Name == module.Name))
                {
                    continue;
                }

                // Groups and group results are built separately from the same module. Both filter
                // nulls out of Diagnostics and number the remaining items by position in the same
                // way, so a group id in Information and the same id in Response refer to the same
                // diagnostic.
                List<Group> groups = MakeGroupScanLogFromLogHistoryModule(module);
                List<ScanLogGroupResult> groupResults
                    = MakeGroupResultScanLogFromLogHistoryModule(module);

                // Once set, the flag stays true. For example, module A with all groups passing
                // followed by module B with one failed group gives true.
                hasFailResult = hasFailResult || groupResults.Any(g => g.ResultDescription == TEST_GROUP_RESULT_FAIL);

                moduleResultList.Add(
                    new ScanLogStorableCategory()
                    {
                    Id = module.Name,
                    Information = MakeCategoryInformationObject(module.Name, groups),
                    Response = MakeScanResponse(groupResults)
                    }
                );
            }

            LoggerFactory
                .Debug<GetScanLogMapper>($"Returned a Tuple with: {nameof(hasFailResult)}:{hasFailResult}, {nameof(moduleResultList)}:{JsonConvert.SerializeObject(moduleResultList)}");
            
            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return (hasFailResult, moduleResultList);
        }

        /// <summary>
        /// Example of the numbering: Diagnostics [d0, null, d1] produce ids "0" and "1", so d1 gets
        /// "1" although it sits third in the list. ModuleName is the module name in lowercase, and
        /// each group's tests are mapped into its TestResults.
        /// </summary>
        private List<ScanLogGroupResult> MakeGroupResultScanLogFromLogHistoryModule(LogHistoryModule module)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");

            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"module:{JsonConvert.SerializeObject(module)}");

            // A null module gives an empty list instead of an exception.
            if (module == null)
            {
                LoggerFactory
                    .Info<GetScanLogMapper>($"Trying to convert an empty module object, skipping");

                return new List<ScanLogGroupResult>();
            }
            
            // Group ids here are positions in the Diagnostics list with null items removed, and a
            // group fails when any of its tests reports a failure result.
            List<ScanLogGroupResult> moduleDiagnostics = module.Diagnostics
                .Where(d => d != null) // remove null items.
                .Select((LogHistoryDiagnostic diagnostic, int index) =>
                new ScanLogGroupResult()
                     {
                         Id = index.ToString(),
                         ModuleName = module.Name.ToLower(),
                         ResultCode = diagnostic.ResultCode,
                         ResultDescription = diagnostic.Tests.Any(
                             infoTest => infoTest.Result == TEST_RESULT_FAILURE) ? TEST_GROUP_RESULT_FAIL : TEST_GROUP_RESULT_SUCCESS,
                         TestResults = MakeTestResultListFromLogHistoryTest(diagnostic.Tests.ToList())
                     }).ToList();

            LoggerFactory
                .Debug<GetScanLogMapper>($"Returned with list of group result: groups:{JsonConvert.SerializeObject(moduleDiagnostics)}");

            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return moduleDiagnostics;
        }

        /// <summary>
        /// Maps each test to a result in input order. Result and the message types are normalised
        /// through LogStatus, and PercentageComplete is the fixed COMPLETE_PERCENTAGE for every
        /// test.
        /// </summary>
        private List<ScanLogTestResult> MakeTestResultListFromLogHistoryTest(List<LogHistoryTest> tests)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");
            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"{nameof(tests)}: {JsonConvert.SerializeObject(tests)}");

            List<ScanLogTestResult> returnTestData = tests
                .Select(test =>
                     {
                         // Both variables are filled by parsing the same Duration string in two
                         // different ways.
                         long seconds;
                         double duration;

                         // EllappsedMilliseconds needs Duration to parse as a whole number of
                         // seconds, while Duration also accepts decimals. For example, "5" gives
                         // 5000 and "5.00", but "2.5" gives 0 and "2.50". An unparseable string
                         // gives 0 and "0.00". The N2 format adds group separators, so 1234.5
                         // becomes "1,234.50". Id uses the same TEST_PREFIX form as the test
                         // summaries.
                         return new ScanLogTestResult()
                         {
                             Id = TEST_PREFIX + test.Name,
                             EllappsedMilliseconds = long.TryParse(test.Duration, out seconds) ? seconds * 1000 : 0,
                             Result = LogStatus.ConsolidateTestResultType(test.Result),
                             PercentageComplete = COMPLETE_PERCENTAGE,
                             Duration = double.TryParse(test.Duration, NumberStyles.Any, CultureInfo.InvariantCulture, out duration)
                                 ? duration.ToString("N2", CultureInfo.InvariantCulture)
                                 : "0.00",
                             Messages = (from message in test.Messages
                                         select new ScanLogMessage(LogStatus.GetMessageTypeFromString(message.Type), message.Content)).ToList(),
                             StartDate = test.StartTime
                         };
                     }).ToList();

            LoggerFactory
                .Debug<GetScanLogMapper>($"Returned with list of modules: {JsonConvert.SerializeObject(returnTestData)}");
            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return returnTestData;
        }

        /// <summary>
        /// Produces the category side of a module's diagnostics. Ids come from the same null
        /// filtering and positions as MakeGroupResultScanLogFromLogHistoryModule, so the two lists
        /// line up.
        /// </summary>
        private List<Group> MakeGroupScanLogFromLogHistoryModule(LogHistoryModule module)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");

            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"{nameof(module)}: {JsonConvert.SerializeObject(module)}");

            // A null module gives an empty group list instead of an exception.
            if (module == null)
            {
                LoggerFactory
                    .Info<GetScanLogMapper>($"Trying to convert an empty diagnostics object, skipping");

                return new List<Group>();
            }

            // Tests here carry only ids, names and descriptions, because the test outcomes go to
            // the response side. MetaInformation combines the diagnostic's properties and
            // resources under the module name.
            List<Group> diagnostics = module.Diagnostics
                .Where(d => d != null) // remove null items.
                .Select((LogHistoryDiagnostic diagnostic, int index) =>
                new Group
                    {
                        Id = index.ToString(),
                        Name = diagnostic.DisplayName,
                        Tests = MakeTestInformationSummaryObjectFromLogHistoryTest(diagnostic.Tests.ToList()),
                        Udi = diagnostic.Udi,
                        MetaInformation = MakeInfoSummaryObjectFromLogHistoryModule(module.Name, diagnostic)
                    }).ToList();
 
            LoggerFactory
                .Debug<GetScanLogMapper>($"Returned with list of group: groups:{JsonConvert.SerializeObject(diagnostics)}");

            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return diagnostics;
        }

        private List<InfoSummary> MakeInfoSummaryObjectFromLogHistoryModule(string moduleName, LogHistoryDiagnostic diagnostic)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");
            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"moduleName: {moduleName}, diagnostic: {JsonConvert.SerializeObject(diagnostic)}");

            List<InfoSummary> returnInfoSummaries = new List<InfoSummary>();

            // Properties are added before resources, so property entries always come first in
            // MetaInformation.
            AddMetaInformationPropertiesFromLogHistoryDiagnostic(diagnostic, returnInfoSummaries);
            AddMetaInformationResourceFromLogHistoryDiagnostic(diagnostic, returnInfoSummaries);

            LoggerFactory
                .Debug<GetScanLogMapper>($"Returned with list of modules: {JsonConvert.SerializeObject(returnInfoSummaries)}");

            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return returnInfoSummaries;
        }

        private void AddMetaInformationPropertiesFromLogHistoryDiagnostic(LogHistoryDiagnostic diagnostic, List<InfoSummary> infoSummaries)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");
            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"{nameof(diagnostic)}: {JsonConvert.SerializeObject(diagnostic)}, " +
                    $"{nameof(infoSummaries)}: {infoSummaries}");

            foreach (var infoProperty in diagnostic.Properties)
            {
                // Entries keyed PROPERTY_DISPLAY_NAME are left out of the metadata, and every
                // other property becomes one entry.
                if (infoProperty.Key == PROPERTY_DISPLAY_NAME)
                {
                    continue;
                }

                // Properties have no index, so Index is an empty string. This is unlike resource
                // entries, which carry their set's index value.
                infoSummaries.Add(new InfoSummary()
                {
                    Name = _tokenMapper.UnexpectedTokenToExpectedToken(infoProperty.Key),
                    Index = "",
                    Value = _tokenMapper.UnexpectedTokenToExpectedToken(infoProperty.Value)
                });
            }
            LoggerFactory
                .Info<GetScanLogMapper>("End");
        }

        private void AddMetaInformationResourceFromLogHistoryDiagnostic(LogHistoryDiagnostic diagnostic, List<InfoSummary> infoSummaries)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");
            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"{nameof(diagnostic)}: {JsonConvert.SerializeObject(diagnostic)}, " +
                    $"{nameof(infoSummaries)}: {infoSummaries}");

            // Each element of Resources is one set of key/value pairs. A set is kept only if a
            // key, upper-cased, equals RESOURCE_INDEX. The value of the first such pair becomes
            // Index for every other pair in that set, and the index and RESOURCE_TYPE pairs
            // themselves are omitted. For example, a set holding the index pair with value "2", a
            // type pair and a size pair yields one entry for the size pair with Index "2". A set
            // without an index pair yields nothing.
            IEnumerable<IEnumerable<InfoSummary>> metaInformationFromResources
                = from newInfoSummaries in diagnostic.Resources
                  where newInfoSummaries.Any(resource => resource.Key.ToUpper() == RESOURCE_INDEX)
                  let index = newInfoSummaries.First(resource => resource.Key.ToUpper().Equals(RESOURCE_INDEX)).Value
                  select from resource in newInfoSummaries
                         where resource.Key.ToUpper() != RESOURCE_INDEX
                         && resource.Key.ToUpper() != RESOURCE_TYPE
                         select new InfoSummary()
                         {
                             Name = _tokenMapper.UnexpectedTokenToExpectedToken(resource.Key),
                             Index = index,
                             Value = _tokenMapper.UnexpectedTokenToExpectedToken(resource.Value)
                         };

            // The query is lazy and runs only here. Its per-set sequences are flattened and
            // appended after the property entries already in the list.
            infoSummaries.AddRange(metaInformationFromResources.SelectMany(m => m));

            LoggerFactory
                .Info<GetScanLogMapper>("End");
        }

        /// <summary>
        /// Every response reports the fixed COMPLETE_PERCENTAGE and RESPONSE_CURRENT_LOOP, so only
        /// GroupResults differs between modules.
        /// </summary>
        private ScanLogResponse MakeScanResponse(List<ScanLogGroupResult> groupResults)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");
            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"{nameof(groupResults)}: {JsonConvert.SerializeObject(groupResults)}");

            ScanLogResponse scanLogResponse = new ScanLogResponse()
            {
                PercentageComplete = COMPLETE_PERCENTAGE,
                CurrentLoop = RESPONSE_CURRENT_LOOP,
                GroupResults = groupResults
            };

            LoggerFactory
                .Debug<GetScanLogMapper>(
                    $"Returned an object with: {JsonConvert.SerializeObject(scanLogResponse)}");

            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return scanLogResponse;
        }

        private CategoryInformation MakeCategoryInformationObject(string token, List<Group> groups)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");

            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"{nameof(token)}: {token}, " +
                    $"{nameof(groups)}: {JsonConvert.SerializeObject(groups)}");

            // Name keeps the token exactly as given, and the duplicate check in
            // MakeModuleResultObjectFromLogHistoryModule relies on that. Id is the lowercase form,
            // so a module named Cpu gets Id "cpu".
            CategoryInformation categoryInformation = new CategoryInformation()
            {
                Name = token,
                Id = token.ToLower(),
                Groups = groups
            };

            LoggerFactory
                .Debug<GetScanLogMapper>(
                    $"Returned an object with: {JsonConvert.SerializeObject(categoryInformation)}");

            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return categoryInformation;
        }

        private List<TestInformationSummary> MakeTestInformationSummaryObjectFromLogHistoryTest(List<LogHistoryTest> logHistoryTests)
        {
            LoggerFactory
                .Info<GetScanLogMapper>("Start");
            LoggerFactory
                .Trace<GetScanLogMapper>(
                    $"{nameof(logHistoryTests)}: {JsonConvert.SerializeObject(logHistoryTests)}");

            List<TestInformationSummary> returnTestData = new List<TestInformationSummary>();

            foreach (LogHistoryTest test in logHistoryTests)
            {
                // The description token is derived from the test name plus DESCRIPTION_SUFFIX and
                // then mapped, so each test's description is looked up by its name. Id uses the
                // same TEST_PREFIX form as the matching ScanLogTestResult, which links this
                // summary entry to its result.
                string description = test.Name + DESCRIPTION_SUFFIX;
                var testInformationSummary = new TestInformationSummary()
                {
                    Id = TEST_PREFIX + test.Name,
                    Name = _tokenMapper.UnexpectedTokenToExpectedToken(test.Name),
                    Description = _tokenMapper.UnexpectedTokenToExpectedToken(description),
                };
                returnTestData.Add(testInformationSummary);
            }

            LoggerFactory
                .Debug<GetScanLogMapper>($"Returned with list of modules: {JsonConvert.SerializeObject(returnTestData)}");
            LoggerFactory
                .Info<GetScanLogMapper>("End");

            return returnTestData;
        }
    }
}
