using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Models;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Wrapper.Interfaces;
using NormeVik.LdeApi.Mapper.Mappers;
using NormeVik.LdeApi.Mapper.Mappers.DoRecoverBadSectors;
using NormeVik.LdeApi.Mapper.Mappers.DoScan;
using NormeVik.LdeApi.Mapper.Mappers.GetScanLog;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.NormeVikLdeApiMapper
{
    public class MapperTests
    {
        private sealed class Clock : IDateTimeWrapper
        {
            public DateTime Now { get; set; } = new DateTime(2024, 5, 1, 10, 0, 0);
        }

        private const string MemoryTest = "TEST_MEMORY_TEST:::3.1.12:::mt:::1";

        private static List<Module> Loaded() => new List<Module>
        {
            new Module("3", "memory", new List<Device>
            {
                new Device("d0", "DIMM 0", new List<Test> { new Test { Id = "12", Name = "TEST_MEMORY_TEST", IsQuickTest = true, ShortName = "mt" } })
            })
        };

        /// <summary>Do-Scan: the request becomes engine modules, engine results fold into the response the add-in sends.</summary>
        [Fact]
        public void DoScan_RequestToModulesAndResultsToResponse()
        {
            var request = new DoScanRequest { Requests = { new ScanRequest { Tests = { new TestRequest { Id = MemoryTest, GroupId = "d0", ModuleName = "memory" } } } } };
            var aggregator = new DoScanRequestMapper().DoScanRequestToDoScanResponseAggregator(request);
            var responseMapper = new DoScanResponseAggregatorMapper();

            var module = responseMapper.DoScanResponseAggregatorToListOfModules(aggregator, Loaded()).Single();
            Assert.Equal(("3", "MEMORY", "d0", "12"), (module.Id, module.Name, module.Devices.Single().Id, module.Devices.Single().Tests.Single().Id));
            Assert.True(module.Devices.Single().Tests.Single().IsQuickTest);

            var clock = new Clock();
            void Send(ExecutionTypes type, string message, string test = "12") =>
                new ResultMapper(clock).ResultToDoScanResponseAggregator(aggregator, new Result { Execution = type, ModuleId = "3", DeviceId = "d0", TestId = test, Message = message });
            Send(ExecutionTypes.ExecutionStart, null, null);
            Send(ExecutionTypes.TestStart, null);
            clock.Now = clock.Now.AddSeconds(3);
            Send(ExecutionTypes.TestFinish, "3");
            Send(ExecutionTypes.ExecutionFinish, "FRC-1", null);

            var json = JObject.Parse(responseMapper.DoScanResponseAggregatorToDoScanResponse(aggregator).ToJson());
            var testJson = json["responses"][0]["groupResults"][0]["testResultList"][0];
            Assert.Equal((int)TestResultType.Fail, (int)testJson["result"]);
            Assert.Equal(100, (int)json["percentageComplete"]);
            Assert.Equal("FRC-1", (string)json["finalResultCode"]);
            Assert.Equal("FINAL_RESULT_CODE_FAIL", (string)json["resultDescription"]);
            Assert.Equal(3000, (long)testJson["ellappsedMilliseconds"]);
            Assert.True(aggregator.TestExecutionStarted);
        }

        /// <summary>A scan naming a device the engine did not load is refused before it runs.</summary>
        [Fact]
        public void DoScan_UnknownDeviceIsRefused()
        {
            var request = new DoScanRequest { Requests = { new ScanRequest { Tests = { new TestRequest { Id = MemoryTest, GroupId = "d9", ModuleName = "memory" } } } } };
            var aggregator = new DoScanRequestMapper().DoScanRequestToDoScanResponseAggregator(request);
            Assert.ThrowsAny<Exception>(() => new DoScanResponseAggregatorMapper().DoScanResponseAggregatorToListOfModules(aggregator, Loaded()));
        }

        /// <summary>DoRecoverBadSectors: the engine's closing result code sets the device's status; a script error is an error, a scheduled run is queued.</summary>
        [Theory]
        [InlineData("ErrorExecutionScript", TestResultType.Error)]
        [InlineData("Scheduled", TestResultType.Queued)]
        [InlineData("SUCCESS", TestResultType.Successful)]
        public void RecoverBadSectors_CompletionCodeSetsStatus(string code, TestResultType expected)
        {
            var mapper = new DoRecoverBadSectorsMapper();
            var aggregator = mapper.RecoverBadSectorsRequestToRecoverBadSectorsResponseAggregator(new RecoverBadSectorsRequest { Devices = new List<string> { "d0" } });
            void Send(ExecutionTypes type, string message) =>
                mapper.ResultToRecoverBadSectorsResponseAggregator(aggregator, new Result { Execution = type, ModuleId = "1", DeviceId = "d0", TestId = "50", Message = message });
            Send(ExecutionTypes.StartupTimestamp, "Wed, 01 May 24 10:00:00 UTC");
            Send(ExecutionTypes.CompleteMessageString, "{\"timestamp\":\"Wed, 01 May 24 10:02:30 UTC\",\"result\":\"" + code + "\"}");

            Assert.Equal((expected, "00:02:30"), (aggregator.Devices.Single().Status, aggregator.Devices.Single().ElapsedTime));
        }

        /// <summary>GetScanLog: a stored log becomes the scan log, with each test's result and the group's verdict.</summary>
        [Fact]
        public void ScanLog_FromLogHistory()
        {
            var start = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            LogHistoryTest Test(string name, string result) => new LogHistoryTest("12", start, 0, new List<LogHistoryMessage>(), name, result, start, 0);
            var diagnostic = new LogHistoryDiagnostic("", "DIMM 0", true, new List<LogHistoryProperties>(), new List<IReadOnlyList<LogHistoryResource>>(), null, start, 0,
                new List<LogHistoryTest> { Test("MEMORY_TEST", "SUCCESS"), Test("PATTERN_TEST", "FAILURE") }, "u0");
            var iteration = new LogHistoryIteration("", "FRC", start, 0, new List<LogHistoryModule> { new LogHistoryModule(new[] { diagnostic }, "MEMORY", "FAIL") }, "", start, 0);
            var history = new LogHistory("1.0", "BIOS", start, 0, new[] { iteration }, "model", "SN1", "MTM", "", "", "", "", start, 0, 1, "00:11", "");

            var log = new GetScanLogMapper().LogHistoryToScanLog(history);

            var group = log.modulesResults.Single().Response.GroupResults.Single();
            Assert.Equal(new[] { TestResultType.PASS, TestResultType.Fail }, group.TestResults.Select(t => t.Result).ToArray());
            Assert.Equal("GROUP_RESULT_FAIL", group.ResultDescription);
            Assert.Equal((12000, "12.00"), (group.TestResults[0].EllappsedMilliseconds, group.TestResults[0].Duration));
            Assert.Equal((OverallResultType.Fail, "FINAL_RESULT_CODE_FAIL"), (log.scanSummary.Result, log.scanSummary.FinalResultCodeDescription));
            Assert.Equal("SN1", log.scanSummary.SummaryHeader.SerialNumber);
        }

        /// <summary>Engine result words map onto the add-in's results; unknown words read as unknown, not as passed.</summary>
        [Fact]
        public void LogStatus_ResultWords()
        {
            Assert.Equal(TestResultType.PASS, LogStatus.ConsolidateTestResultType("success"));
            Assert.Equal(TestResultType.CANCEL, LogStatus.ConsolidateTestResultType("ABORTED"));
            Assert.Equal(TestResultType.UNKNOWN, LogStatus.ConsolidateTestResultType("garbled"));
            Assert.Equal(TestResultType.ERROR, LogStatus.ConsolidateTestResultType("WARNING"));
            Assert.Equal(OverallResultType.PASS, LogStatus.ConsolidateScanResult(new List<string> { "skip", "passed" }));
            Assert.Equal(OverallResultType.CANCELED, LogStatus.ConsolidateScanResult(new List<string> { "passed", "canceled" }));
        }
    }
}
