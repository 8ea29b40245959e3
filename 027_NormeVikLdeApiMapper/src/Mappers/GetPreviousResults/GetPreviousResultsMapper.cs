/*
 * Converts a history log into a PreviousResults model, rebuilding per-module categories,
 * per-diagnostic groups, per-test results and one scan summary. The public entry point builds the
 * module list first, which also reports whether any diagnostic group failed, and then passes that
 * flag into the summary, so module mapping must run before the summary is made. Each module yields
 * a category whose group metadata (CreateGroups) and group results (CreateGroupsResult) are both
 * indexed over its non-null diagnostics. Its test summaries and test results share a prefixed
 * test-name id. Every step logs Start and End at Info and traces its input and output as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using Evritra.LdeApi.Core.Models;
using LogHistory = Evritra.LdeApi.Core.Models.LogHistory;
using LogHistoryDiagnostic = Evritra.LdeApi.Core.Models.LogHistoryDiagnostic;
using LogHistoryIteration = Evritra.LdeApi.Core.Models.LogHistoryIteration;
using LogHistoryModule = Evritra.LdeApi.Core.Models.LogHistoryModule;
using LogHistoryProperties = Evritra.LdeApi.Core.Models.LogHistoryProperties;
using LogHistoryResource = Evritra.LdeApi.Core.Models.LogHistoryResource;
using TestResult = NormeVik.Core.DataTypes.TestResult;
using Newtonsoft.Json;

namespace NormeVik.LdeApi.Mapper.Mappers.GetPreviousResults
{
    public class GetPreviousResultsMapper
    {
        /// <summary>
        /// A single instance is created in the constructor and reused for every test name,
        /// description, property and resource key and value passed through
        /// UnexpectedTokenToExpectedToken; the mapper keeps no other state.
        /// </summary>
        private readonly TokenMapper _tokenMapper;

        public GetPreviousResultsMapper()
        {
            _tokenMapper = new TokenMapper();
        }

        /// <summary>
        /// A null history returns a PreviousResults as constructed by default, without
        /// hasPreviousResults being set to true. Any non-null history, even one with no iterations,
        /// yields hasPreviousResults true and possibly an empty module list.
        /// </summary>
        public PreviousResults MapLdeApiLogHistoryToPreviousResults(LogHistory ldeApiLogHistory)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"ldeApiLogHistory:{JsonConvert.SerializeObject(ldeApiLogHistory)}");

            if (ldeApiLogHistory == null)
            {
                LoggerFactory.Info<GetPreviousResultsMapper>($"Trying to convert an empty log history object, skipping");
                return new PreviousResults();
            }

            // Must run before CreateScanSummary because the fail flag it returns decides the
            // summary's FinalResultCodeDescription.
            var (hasFailResult, moduleResultList) = CreateModuleResults(ldeApiLogHistory);

            var previousResults = new PreviousResults
            {
                hasPreviousResults = true,
                modulesResults = moduleResultList,
                scanSummary = CreateScanSummary(ldeApiLogHistory, hasFailResult)
            };

            LoggerFactory.Trace<GetPreviousResultsMapper>($"previousResults:{JsonConvert.SerializeObject(previousResults)}");
            LoggerFactory.Info<GetPreviousResultsMapper>("End");

            return previousResults;
        }

        /// <summary>
        /// The null check repeats the caller's guard, so from the public entry point this branch is
        /// never reached with null.
        /// </summary>
        private ScanSummary CreateScanSummary(LogHistory logHistory, bool hasFailResult)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"{nameof(logHistory)}:{JsonConvert.SerializeObject(logHistory)}, {nameof(hasFailResult)}:{hasFailResult}");

            if (logHistory == null)
            {
                LoggerFactory.Info<GetPreviousResultsMapper>($"Trying to convert an empty log history object, skipping");
                return new ScanSummary();
            }

            // Only the first iteration's code is used; with no iterations FirstOrDefault gives the
            // default value of its type.
            var finalResultCode = logHistory.Iterations.Select(i => i.FinalResultCode).FirstOrDefault();
            // Unlike the module list, this is not de-duplicated by name: a module appearing in two
            // iterations contributes both of its summary results to the consolidated scan result.
            var testSummaryResult = logHistory.Iterations.SelectMany(m => m.Modules.Select(x => x.SummaryResult.ToString())).ToList();

            var scanSummary = new ScanSummary
            {
                FinalResultCode = finalResultCode,
                FinalResultCodeDescription = hasFailResult ? MapperConstants.FINAL_RESULT_CODE_FAIL : MapperConstants.FINAL_RESULT_CODE_SUCCESS,
                Result = LogStatus.ConsolidateScanResult(testSummaryResult),
                ScanDate = logHistory.StartTime
            };

            LoggerFactory.Trace<GetPreviousResultsMapper>($"scanSummary:{JsonConvert.SerializeObject(scanSummary)}");
            LoggerFactory.Info<GetPreviousResultsMapper>("End");
            return scanSummary;
        }

        /// <summary>
        /// Returns the fail flag together with the categories so the summary can use it without
        /// walking the groups again.
        /// </summary>
        private (bool, List<StorableCategory>) CreateModuleResults(LogHistory logHistory)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"logHistory:{JsonConvert.SerializeObject(logHistory)}");

            var hasFailResult = false;
            if (logHistory == null)
            {
                LoggerFactory.Info<GetPreviousResultsMapper>($"Trying to convert an empty log history object, skipping");
                return (hasFailResult, new List<StorableCategory>());
            }

            var moduleResultList = new List<StorableCategory>();

            // Modules from all iterations are flattened in iteration order, so when a name
            // repeats, the copy from the earliest iteration is the one kept.
            foreach (var module in logHistory.Iterations.SelectMany(i => i.Modules))
            {
                // Names are compared case-sensitively against the category Name, which
                // CreateCategoryInformation sets to the unmodified module name; skipped duplicates
                // do not affect hasFailResult. The lookup scans the list for each module, so cost
                // grows with the square of the module count.
                if (moduleResultList.Any(sc => sc.Information.Name == module.Name))
                {
                    continue;
                }

                var groupInformation = CreateGroups(module.Diagnostics);
                var groupResult = CreateGroupsResult(module);

                // One failing group in any kept module is enough to mark the whole history as
                // failed.
                if (groupResult.Any(g => g.ResultDescription == MapperConstants.TEST_GROUP_RESULT_FAIL))
                {
                    hasFailResult = true;
                }

                var storableCategory = new StorableCategory
                {
                    Id = module.Name,
                    Information = CreateCategoryInformation(module.Name, groupInformation),
                    Response = CreateScanResponse(groupResult)
                };

                moduleResultList.Add(storableCategory);
            }

            LoggerFactory.Trace<GetPreviousResultsMapper>($"{nameof(moduleResultList)}:{JsonConvert.SerializeObject(moduleResultList)}, {nameof(hasFailResult)}:{hasFailResult}");

            LoggerFactory.Info<GetPreviousResultsMapper>("End");
            return (hasFailResult, moduleResultList);
        }

        /// <summary>
        /// Previous results are reported as finished: percentage and loop come from fixed
        /// constants, not from the log.
        /// </summary>
        private ScanResponse CreateScanResponse(List<GroupResult> groupResult)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"groupResult:{JsonConvert.SerializeObject(groupResult)}");
            
            var scanResponse = new ScanResponse
            {
                PercentageComplete = MapperConstants.COMPLETE_PERCENTAGE,
                CurrentLoop = MapperConstants.RESPONSE_CURRENT_LOOP,
                GroupResults = groupResult
            };

            LoggerFactory.Trace<GetPreviousResultsMapper>($"scanResponse:{JsonConvert.SerializeObject(scanResponse)}");
            
            LoggerFactory.Info<GetPreviousResultsMapper>("End");
            return scanResponse;
        }

        /// <summary>
        /// Each diagnostic becomes a group result whose Id is its position among non-null
        /// diagnostics, e.g. "0", "1", and whose module name is lower-cased like the category Id.
        /// ResultDescription is fail when any test's Result exactly equals the failure constant,
        /// otherwise success, so a diagnostic with no tests counts as success.
        /// </summary>
        private List<GroupResult> CreateGroupsResult(LogHistoryModule module)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"module:{JsonConvert.SerializeObject(module)}");
            
            if (module == null)
            {
                LoggerFactory.Info<GetPreviousResultsMapper>($"Trying to convert an empty module object, skipping");
                return new List<GroupResult>();
            }

            // Null diagnostics are removed before indexing, as in CreateGroups, so both id
            // sequences number the same non-null entries.
            var groups = module.Diagnostics.Where(d => d != null).Select((diagnostic, index) =>
                new GroupResult
                {
                    Id = $"{index}",
                    ModuleName = module.Name.ToLower(),
                    ResultCode = diagnostic.ResultCode,
                    ResultDescription = diagnostic.Tests.Any(infoTest =>
                        infoTest.Result == MapperConstants.TEST_RESULT_FAILURE)
                        ? MapperConstants.TEST_GROUP_RESULT_FAIL
                        : MapperConstants.TEST_GROUP_RESULT_SUCCESS,
                    TestResults = CreateTestResults(diagnostic)
                }).ToList();
            
            LoggerFactory.Trace<GetPreviousResultsMapper>($"groups:{JsonConvert.SerializeObject(groups)}");

            LoggerFactory.Info<GetPreviousResultsMapper>("End");
            return groups;
        }

        /// <summary>
        /// Test Ids use the same prefix plus name as CreateTestInformationSummaries, which is how a
        /// result lines up with its summary entry.
        /// </summary>
        private List<TestResult> CreateTestResults(LogHistoryDiagnostic diagnostic)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"diagnostic:{JsonConvert.SerializeObject(diagnostic)}");
            
            if (diagnostic == null)
            {
                LoggerFactory.Info<GetPreviousResultsMapper>($"Trying to convert an empty diagnostic object, skipping");
                return new List<TestResult>();
            }

            var tests = new List<TestResult>();

            foreach (var test in diagnostic.Tests)
            {
                // Duration is parsed as a whole number of milliseconds: "1500" gives 1500, while
                // "1.5", an empty string or null give 0 because long.TryParse rejects them. Each
                // message's Content is copied into Value and its Type kept.
                tests.Add(new TestResult
                {
                    Id = MapperConstants.TEST_PREFIX + test.Name,
                    EllappsedMilliseconds = long.TryParse(test.Duration, out var millis) ? millis : 0,
                    Result = LogStatus.ConsolidateTestResultType(test.Result),
                    PercentageComplete = MapperConstants.COMPLETE_PERCENTAGE,
                    Messages = test.Messages.Select(message => new TestResultMessage{Type = message.Type, Value = message.Content}).ToList()
                });
            }
            
            LoggerFactory.Trace<GetPreviousResultsMapper>($"tests:{JsonConvert.SerializeObject(tests)}");

            LoggerFactory.Info<GetPreviousResultsMapper>("End");
            return tests;
        }

        /// <summary>
        /// Name keeps the module name exactly as given, while Id is its lower-cased form; the
        /// caller's duplicate check relies on Name.
        /// </summary>
        private CategoryInformation CreateCategoryInformation(string token, List<Group> groups)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"token:{JsonConvert.SerializeObject(token)}, groups:{JsonConvert.SerializeObject(groups)}");
            
            var category = new CategoryInformation
            {
                Name = token,
                Id = token.ToLower(),
                Groups = groups
            };
            
            LoggerFactory.Trace<GetPreviousResultsMapper>($"category:{JsonConvert.SerializeObject(category)}");
            
            LoggerFactory.Info<GetPreviousResultsMapper>("End");
            return category;
        }

        /// <summary>
        /// A null collection gives an empty list, whereas null entries inside a non-null collection
        /// are only dropped, shifting later indexes down by one.
        /// </summary>
        private List<Group> CreateGroups(IReadOnlyCollection<LogHistoryDiagnostic> diagnostics)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"diagnostics:{JsonConvert.SerializeObject(diagnostics)}");
            
            if (diagnostics == null)
            {
                LoggerFactory.Info<GetPreviousResultsMapper>($"Trying to convert an empty diagnostics object, skipping");
                return new List<Group>();
            }

            var groups = diagnostics.Where(d => d != null).Select((diagnostic, index) =>
                    new Group
                    {
                        Id = $"{index}",
                        Name = diagnostic.DisplayName,
                        Tests = CreateTestInformationSummaries(diagnostic.Tests),
                        Udi = diagnostic.Udi,
                        MetaInformation = CreateInfoSummaryFromLogHistoryDiagnostic(diagnostic)
                    }
                ).ToList();
            
            LoggerFactory.Trace<GetPreviousResultsMapper>($"groups:{JsonConvert.SerializeObject(groups)}");
            
            LoggerFactory.Info<GetPreviousResultsMapper>("End");
            return groups;
        }

        /// <summary>
        /// A null list yields an empty list; each test becomes a summary carrying the same prefixed
        /// Id used for its TestResult.
        /// </summary>
        private List<TestInformationSummary> CreateTestInformationSummaries(IReadOnlyList<LogHistoryTest> tests)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"tests:{JsonConvert.SerializeObject(tests)}");
            
            if (tests == null)
            {
                LoggerFactory.Info<GetPreviousResultsMapper>($"Trying to convert an empty tests object, skipping");
                return new List<TestInformationSummary>();
            }

            var testsInformation = tests.Select(test =>
            {
                // The suffix is appended before token mapping, so the mapper receives the combined
                // token: a test named T maps from T followed by DESCRIPTION_SUFFIX, not from T
                // alone.
                var description = $"{test.Name}{MapperConstants.DESCRIPTION_SUFFIX}";

                return new TestInformationSummary
                    {
                        Id = MapperConstants.TEST_PREFIX + test.Name,
                        Name = _tokenMapper.UnexpectedTokenToExpectedToken(test.Name),
                        Description = _tokenMapper.UnexpectedTokenToExpectedToken(description)
                    };
                }
            ).ToList();
            
            LoggerFactory.Trace<GetPreviousResultsMapper>($"testsInformation:{JsonConvert.SerializeObject(testsInformation)}");
            
            LoggerFactory.Info<GetPreviousResultsMapper>("End");
            return testsInformation;
        }

        /// <summary>
        /// Order is fixed: property entries come first, then resource entries are appended to the
        /// same list.
        /// </summary>
        private List<InfoSummary> CreateInfoSummaryFromLogHistoryDiagnostic(LogHistoryDiagnostic diagnostic)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"diagnostic:{JsonConvert.SerializeObject(diagnostic)}");
            
            if (diagnostic == null)
            {
                LoggerFactory.Info<GetPreviousResultsMapper>($"Trying to convert an empty diagnostic object, skipping");
                return new List<InfoSummary>();
            }

            var infoSummary = CreateInfoSummaryFromLogHistoryProperties(diagnostic);
            // Mutates the list in place rather than returning a new one, so resource entries
            // always follow the properties.
            CreateInfoSummaryFromLogHistoryResources(diagnostic, infoSummary);

            LoggerFactory.Trace<GetPreviousResultsMapper>($"infoSummary:{JsonConvert.SerializeObject(infoSummary)}");
            LoggerFactory.Info<GetPreviousResultsMapper>("End");

            return infoSummary;
        }

        /// <summary>
        /// Property entries carry an empty Index, which sets them apart from resource entries,
        /// which carry their resource set's index.
        /// </summary>
        private List<InfoSummary> CreateInfoSummaryFromLogHistoryProperties(LogHistoryDiagnostic diagnostic)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"diagnostic:{JsonConvert.SerializeObject(diagnostic)}");

            if (diagnostic == null)
            {
                LoggerFactory.Info<GetPreviousResultsMapper>($"Trying to convert an empty diagnostic object, skipping");
                return new List<InfoSummary>();
            }

            // The display-name property is left out, compared by exact key; every other key and
            // value passes through the token mapper in property order.
            var infoSummary = diagnostic.Properties
                .Where(prop => prop.Key != MapperConstants.PROPERTY_DISPLAY_NAME)
                .Select((LogHistoryProperties prop) => new InfoSummary
                {
                    Name = _tokenMapper.UnexpectedTokenToExpectedToken(prop.Key),
                    Index = "",
                    Value = _tokenMapper.UnexpectedTokenToExpectedToken(prop.Value)
                }).ToList();
            
            LoggerFactory.Trace<GetPreviousResultsMapper>($"infoSummary:{JsonConvert.SerializeObject(infoSummary)}");
            LoggerFactory.Info<GetPreviousResultsMapper>("End");

            return infoSummary;
        }

        /// <summary>
        /// Each element of Resources is itself a set of key-value entries describing one resource.
        /// Sets without an index entry are skipped entirely. From each kept set, every entry other
        /// than the index and type entries becomes an InfoSummary tagged with that set's index.
        /// Example: a set with an index entry "2", a type entry and an entry Model = A1 adds one
        /// summary with mapped name Model, Index "2" and mapped value A1.
        /// </summary>
        private void CreateInfoSummaryFromLogHistoryResources(LogHistoryDiagnostic diagnostic, List<InfoSummary> infoSummary)
        {
            LoggerFactory.Info<GetPreviousResultsMapper>("Start");
            LoggerFactory.Trace<GetPreviousResultsMapper>($"infoSummary:{JsonConvert.SerializeObject(infoSummary)}, infoSummary:{JsonConvert.SerializeObject(infoSummary)}");

            foreach (var resources in diagnostic.Resources.Where(x =>
                x.Any(r => r.Key == MapperConstants.RESOURCE_INDEX)))
            {
                // If a set holds more than one index entry, only the first one's value is used.
                var index = resources.First(x => x.Key.Equals(MapperConstants.RESOURCE_INDEX)).Value;
                var infoSummaryList = resources.Where
                    (resource => resource.Key != MapperConstants.RESOURCE_INDEX && resource.Key != MapperConstants.RESOURCE_TYPE
                    ).Select((LogHistoryResource resource) => new InfoSummary
                        {
                            Name = _tokenMapper.UnexpectedTokenToExpectedToken(resource.Key),
                            Index = index,
                            Value = _tokenMapper.UnexpectedTokenToExpectedToken(resource.Value)
                        }
                    );
                // AddRange enumerates the deferred query at once, so each set's entries are added
                // in set order before the next set is read.
                infoSummary.AddRange(infoSummaryList);
            }

            LoggerFactory.Trace<GetPreviousResultsMapper>($"infoSummary:{JsonConvert.SerializeObject(infoSummary)}");
            LoggerFactory.Info<GetPreviousResultsMapper>("End");
        }
    }
}
