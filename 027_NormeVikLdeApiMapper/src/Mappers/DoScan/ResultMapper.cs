using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.Wrapper.Interfaces;
using NormeVik.LdeApi.Mapper.Models;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Models;
using Newtonsoft.Json;

namespace NormeVik.LdeApi.Mapper.Mappers.DoScan
{
    /// <summary>
    /// Folds one engine result of a scan into the scan's aggregator. It keeps no state of its own:
    /// a test's start time is kept on the test, so a new mapper can be made for every result.
    /// </summary>
    public class ResultMapper
    {
        private readonly IDateTimeWrapper _dateTimeWrapper;

        /// <summary>
        /// A finished test's message is its result as a TestResultConstants number.
        /// </summary>
        private static readonly Dictionary<string, TestResultType> TEST_RESULTS = new Dictionary<string, TestResultType>
        {
            { TestResultConstants.INVALID, TestResultType.ERROR },
            { TestResultConstants.PASSED, TestResultType.PASS },
            { TestResultConstants.WARNING, TestResultType.Warning },
            { TestResultConstants.FAILED, TestResultType.Fail },
            { TestResultConstants.NOT_SUPPORTED, TestResultType.NA },
            { TestResultConstants.CANCELED, TestResultType.Cancelled },
            { TestResultConstants.NOT_IMPLEMENTED, TestResultType.NA },
            { TestResultConstants.NOT_EXECUTED, TestResultType.NotExecuted },
            { TestResultConstants.UNKNOWN, TestResultType.UNKNOWN }
        };

        public ResultMapper(IDateTimeWrapper dateTimeWrapper)
        {
            _dateTimeWrapper = dateTimeWrapper;
        }

        public void ResultToDoScanResponseAggregator(DoScanResponseAggregator aggregator, Result ldeApiResult)
        {
            LoggerFactory.Info<ResultMapper>("Start", nameof(ResultToDoScanResponseAggregator));
            LoggerFactory.Trace<ResultMapper>($"ldeApiResult: {JsonConvert.SerializeObject(ldeApiResult)}", nameof(ResultToDoScanResponseAggregator));

            var group = aggregator.Responses?.FirstOrDefault(r => r.ModuleId == ldeApiResult.ModuleId)
                ?.GroupResults?.FirstOrDefault(g => g.Id == ldeApiResult.DeviceId);
            var test = group?.TestResults?.FirstOrDefault(t => t.TestId == ldeApiResult.TestId);

            switch (ldeApiResult.Execution)
            {
                case ExecutionTypes.ExecutionStart:
                    aggregator.StartDate = _dateTimeWrapper.Now.ToUniversalTime().ToString(MapperConstants.ISO_8601_DATE_FORMAT_ZERO_TIMEZONE, CultureInfo.InvariantCulture);
                    break;
                case ExecutionTypes.TestStart when test != null:
                    aggregator.TestExecutionStarted = true;
                    test.TestStartTime = _dateTimeWrapper.Now;
                    test.Result = TestResultType.Running;
                    break;
                case ExecutionTypes.TestProgress when test != null:
                    test.PercentageComplete = ParsePercentage(ldeApiResult.Message, test.PercentageComplete);
                    break;
                case ExecutionTypes.TestProgress when group != null:
                    // Without a test, the message is the device's result code, which tells why
                    // it was not scanned.
                    group.ResultCode = ldeApiResult.Message;
                    break;
                case ExecutionTypes.TestMessage when test != null:
                    test.Messages = test.Messages ?? new List<TestResultAggregatorMessage>();
                    test.Messages.Add(new TestResultAggregatorMessage { Type = ldeApiResult.MessageType, Value = ldeApiResult.Message });
                    break;
                case ExecutionTypes.TestFinish when test != null:
                    test.Result = TEST_RESULTS.TryGetValue(ldeApiResult.Message?.Trim() ?? string.Empty, out var result) ? result : TestResultType.ERROR;
                    test.PercentageComplete = MapperConstants.COMPLETE_PERCENTAGE;
                    test.ElapsedMilliseconds = test.TestStartTime == default(DateTime) ? 0 : (long)(_dateTimeWrapper.Now - test.TestStartTime).TotalMilliseconds;
                    group.ResultDescription = group.TestResults.Any(t => t.Result == TestResultType.Fail)
                        ? MapperConstants.TEST_GROUP_RESULT_FAIL
                        : MapperConstants.TEST_GROUP_RESULT_SUCCESS;
                    break;
                case ExecutionTypes.PercentageComplete:
                    aggregator.PercentageComplete = ParsePercentage(ldeApiResult.Message, aggregator.PercentageComplete);
                    break;
                case ExecutionTypes.ExecutionFinish:
                    aggregator.FinalResultCode = ldeApiResult.Message;
                    aggregator.ResultDescription = aggregator.Responses?.SelectMany(r => r.GroupResults).SelectMany(g => g.TestResults).Any(t => t.Result == TestResultType.Fail) == true
                        ? MapperConstants.FINAL_RESULT_CODE_FAIL
                        : MapperConstants.FINAL_RESULT_CODE_SUCCESS;
                    aggregator.PercentageComplete = MapperConstants.COMPLETE_PERCENTAGE;
                    break;
                default:
                    // Diagnostic start and finish, and results for items not in the scan, change
                    // nothing.
                    LoggerFactory.Debug<ResultMapper>($"Result not applied: {ldeApiResult.Execution}", nameof(ResultToDoScanResponseAggregator));
                    break;
            }

            if (ldeApiResult.Execution == ExecutionTypes.TestProgress || ldeApiResult.Execution == ExecutionTypes.TestFinish)
            {
                UpdatePercentages(aggregator);
            }

            LoggerFactory.Info<ResultMapper>("End", nameof(ResultToDoScanResponseAggregator));
        }

        /// <summary>
        /// A module's progress is the mean of its tests' progress; the scan's is the mean of all
        /// tests.
        /// </summary>
        private static void UpdatePercentages(DoScanResponseAggregator aggregator)
        {
            var allTests = new List<TestResultAggregator>();
            foreach (var response in aggregator.Responses ?? new List<ScanResponseAggregator>())
            {
                var tests = response.GroupResults?.SelectMany(g => g.TestResults ?? new List<TestResultAggregator>()).ToList() ?? new List<TestResultAggregator>();
                response.PercentageComplete = tests.Any() ? (int)tests.Average(t => t.PercentageComplete) : 0;
                allTests.AddRange(tests);
            }

            aggregator.PercentageComplete = allTests.Any() ? (int)allTests.Average(t => t.PercentageComplete) : 0;
        }

        /// <summary>
        /// Reads a whole percentage such as "40" or "40.5"; anything else keeps the current value.
        /// </summary>
        private static int ParsePercentage(string message, int current)
        {
            return double.TryParse(message, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? (int)Math.Max(0, Math.Min(MapperConstants.COMPLETE_PERCENTAGE, value))
                : current;
        }
    }
}
