/*
 * Builds a not-yet-run scan response from a scan request. Each request with at least one test
 * becomes one ScanResponseAggregator, and its tests are split by GroupId into group results. Every
 * test is marked NOT_TESTED, with zero progress and zero elapsed time. The public method runs a
 * LINQ pipeline that calls ExtractAddinTestsResultFromGroup for each group, then passes that list
 * and the group's id to ExtractAddinGroupResultFromGroup. Module ids are parsed from test ids
 * through TestInformation.FromTestId.
 */
using System.Collections.Generic;
using System.Linq;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.LSCWrapper;
using NormeVik.LdeApi.Mapper.Models;
using Newtonsoft.Json;

namespace NormeVik.LdeApi.Mapper.Mappers.DoScan
{
    public class DoScanRequestMapper
    {
        public DoScanResponseAggregator DoScanRequestToDoScanResponseAggregator(DoScanRequest doScanRequest)
        {
            LoggerFactory.Info<DoScanRequestMapper>("Start", nameof(DoScanRequestToDoScanResponseAggregator));
                LoggerFactory.Trace<DoScanRequestMapper>($"doScanRequest: {JsonConvert.SerializeObject(doScanRequest)}", nameof(DoScanRequestToDoScanResponseAggregator));
            
            // Requests with no tests are dropped here, so the First() calls below never see an
            // empty sequence. A response's ModuleId comes from its request's first test only.
            // GroupBy never yields empty groups, so the Where(Any) filter keeps every group. For
            // example, tests with GroupIds A, B, A give two groups in order of first appearance: A
            // with two tests and B with one.
            var scanResponseAggregators = doScanRequest.Requests
                .Where(request => request.Tests.Any())
                .Select(request => new {request, firstTest = request.Tests.First()})
                .Select(d => new {request = d.request, d.firstTest, groupedTests = d.request.Tests.GroupBy(test => test.GroupId).Where(groupedTest => groupedTest.Any())})
                .Select(d => new {d.request, d.firstTest, d.groupedTests, groupResultList = d.groupedTests.Select(testGroup => new {testGroup, tests = ExtractAddinTestsResultFromGroup(testGroup)}).Select(g => ExtractAddinGroupResultFromGroup(g.testGroup.First().GroupId, g.tests)).ToList()})
                .Select(d => new ScanResponseAggregator
                {
                    ModuleId = TestInformation.FromTestId(d.firstTest.Id).ModuleId,
                    CurrentLoop = 1,
                    GroupResults = new List<GroupResultAggregator>(d.groupResultList)
                });
            
            // ToList runs the deferred pipeline here, so every helper call and its logging happens
            // at this point, before the debug log below.
            var doScanResponseAggregator = new DoScanResponseAggregator()
            {
                Responses = scanResponseAggregators.ToList()
            };

            LoggerFactory.Debug<DoScanRequestMapper>($"Returned with DoScanResponseAggregator:{JsonConvert.SerializeObject(doScanResponseAggregator)}", nameof(DoScanRequestToDoScanResponseAggregator));
            LoggerFactory.Info<DoScanRequestMapper>("End", nameof(DoScanRequestToDoScanResponseAggregator));
            return doScanResponseAggregator;
        }

        /// <summary>
        /// Turns each test in one group into a placeholder result. The request's Id is kept, TestId
        /// and ModuleId are parsed from that id, and ModuleName is copied from the request. Result
        /// is set to NOT_TESTED, progress and elapsed time to zero, and Description to null.
        /// </summary>
        private List<TestResultAggregator> ExtractAddinTestsResultFromGroup(IGrouping<string, TestRequest> testGroup)
        {
            LoggerFactory.Info<DoScanRequestMapper>("Start", nameof(ExtractAddinTestsResultFromGroup));
                LoggerFactory.Trace<DoScanRequestMapper>($"testGroup: {JsonConvert.SerializeObject(testGroup)}", nameof(ExtractAddinTestsResultFromGroup));
            
            var testResultAggregators = testGroup
                .Select(testRequest => new {testRequest, testInfo = TestInformation.FromTestId(testRequest.Id)})
                .Select(d => new TestResultAggregator
                {
                    Id = d.testRequest.Id,
                    Description = null,
                    ElapsedMilliseconds = 0,
                    ModuleId = d.testInfo.ModuleId,
                    ModuleName = d.testRequest.ModuleName,
                    Result = TestResultType.NOT_TESTED,
                    PercentageComplete = 0,
                    TestId = d.testInfo.Id
                });
            
            var testResultAggregatorsList = testResultAggregators.ToList();
            
            LoggerFactory.Debug<DoScanRequestMapper>($"Returned with list of TestResultAggregator:{JsonConvert.SerializeObject(testResultAggregatorsList)}", nameof(ExtractAddinTestsResultFromGroup));
            LoggerFactory.Info<DoScanRequestMapper>("End", nameof(ExtractAddinTestsResultFromGroup));
            return testResultAggregatorsList;
        }
        
        /// <summary>
        /// Group ModuleId and ModuleName come from the first test in the list, so an empty list
        /// would throw at First(). ResultCode and ResultDescription stay null, and the tests are
        /// copied into a new list.
        /// </summary>
        private GroupResultAggregator ExtractAddinGroupResultFromGroup(string groupId, List<TestResultAggregator> tests)
        {
            LoggerFactory.Info<DoScanRequestMapper>("Start", nameof(ExtractAddinGroupResultFromGroup));
                LoggerFactory.Trace<DoScanRequestMapper>($"groupId: {groupId}, tests: {JsonConvert.SerializeObject(tests)}", nameof(ExtractAddinGroupResultFromGroup));
                
            var firstTest = tests.First();
            var groupResultAggregator = new GroupResultAggregator()
            {
                Id = groupId,
                ModuleId = firstTest.ModuleId,
                ModuleName = firstTest.ModuleName,
                ResultCode = null,
                ResultDescription = null,
                TestResults = new List<TestResultAggregator>(tests)
            };
            
                LoggerFactory.Debug<DoScanRequestMapper>($"Returned with list of GroupResultAggregator:{JsonConvert.SerializeObject(groupResultAggregator)}", nameof(ExtractAddinGroupResultFromGroup));
                LoggerFactory.Info<DoScanRequestMapper>("End", nameof(ExtractAddinGroupResultFromGroup));
            return groupResultAggregator;
        }
    }
}
