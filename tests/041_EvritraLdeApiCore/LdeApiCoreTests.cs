using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Handlers;
using Evritra.LdeApi.Core.Interfaces;
using Evritra.LdeApi.Core.Mappers;
using Evritra.LdeApi.Core.Models;
using Evritra.LdeApi.Core.Services;
using Evritra.LdeApi.Core.Utils;
using Xunit;
using JsonLogHistory = Evritra.LdeApi.Core.JsonObjects.LogHistory;

namespace Tests.EvritraLdeApiCore
{
    public class LdeApiCoreTests
    {
        private static string Log(string start, string finish, string extra = "") =>
            "{\"application_version\":\"1.2\",\"start_time\":\"" + start + "\",\"finish_time\":\"" + finish + "\"," +
            "\"machine_type_model\":\"20XW\",\"total_iterations\":1" + extra + ",\"iterations\":[{\"overall_status\":\"PASS\"," +
            "\"start_time\":\"" + start + "\",\"finish_time\":\"" + finish + "\",\"modules\":[{\"name\":\"cpu\",\"summary_result\":\"PASS\"," +
            "\"diagnostics\":[{\"display_name\":\"Intel CPU\",\"has_udi\":true,\"udi\":\"U1\",\"start_time\":\"" + start + "\"," +
            "\"properties\":{\"Cores\":\"8\"},\"resources\":[{\"k\":\"v\"},{\"a\":\"b\",\"c\":\"d\"}]," +
            "\"tests\":[{\"name\":\"cpu_test\",\"result\":\"PASS\",\"start_time\":\"" + start + "\",\"finish_time\":\"" + finish + "\"," +
            "\"messages\":[{\"content\":\"ok\",\"type\":\"info\",\"timestamp\":\"" + finish + "\"}]}]}]}]}]}";

        /// <summary>The scan-log and previous-results readers: engine JSON, parsed, filtered, mapped to the client model.</summary>
        [Fact]
        public void LogHistoryJsonReachesTheClientModel()
        {
            var parsed = LogHistoryUtils.ParseLogHistory(Log("20240131T154500", "20240131T155012"));
            var filtered = LogHistoryUtils.FilterLogHistory(new List<JsonLogHistory> { parsed }, new LogHistoryFilters());
            var log = LogHistoryMapper.ConvertLdeApiLogHistoryToClientLogHistory(filtered.Single());

            Assert.Equal(new DateTime(2024, 1, 31, 15, 45, 0), log.StartTime);
            Assert.Equal("20XW", log.MachineTypeModel);
            var diagnostic = log.Iterations.Single().Modules.Single().Diagnostics.Single();
            Assert.Equal("cpu", log.Iterations[0].Modules[0].Name);
            Assert.Equal("8", diagnostic.Properties.Single(p => p.Key == "Cores").Value);
            Assert.Equal(new[] { 1, 2 }, diagnostic.Resources.Select(r => r.Count));
            var message = diagnostic.Tests.Single().Messages.Single();
            Assert.Equal("ok", message.Content);
            Assert.Equal(new DateTime(2024, 1, 31, 15, 50, 12), message.Timestamp);
        }

        [Fact]
        public void FilterKeepsTheNewestLogsUpToTheCountAndDropsUndatedOnes()
        {
            var logs = new List<JsonLogHistory>
            {
                new JsonLogHistory { StartTime = new DateTime(2024, 1, 1), FinishTime = new DateTime(2024, 1, 1, 1, 0, 0) },
                new JsonLogHistory { StartTime = new DateTime(2024, 3, 1), FinishTime = new DateTime(2024, 3, 1, 1, 0, 0) },
                new JsonLogHistory { StartTime = DateTime.MinValue, FinishTime = new DateTime(2024, 5, 1) },
                new JsonLogHistory { StartTime = new DateTime(2024, 2, 1), FinishTime = new DateTime(2024, 2, 1, 1, 0, 0) },
            };

            var newest = LogHistoryUtils.FilterLogHistory(logs, new LogHistoryFilters { NumberOfLog = 2 });
            Assert.Equal(new[] { 3, 2 }, newest.Select(l => l.StartTime.Month));

            var byStart = LogHistoryUtils.FilterLogHistory(logs, new LogHistoryFilters { StartTime = new DateTime(2024, 1, 1), NumberOfLog = 5 });
            Assert.Equal(new DateTime(2024, 1, 1), byStart.Single().StartTime);
        }

        [Fact]
        public void WiredMacFallsBackToAnotherNumberedAddress()
        {
            var log = LogHistoryUtils.ParseLogHistory(Log("20240131T154500", "20240131T155012",
                ",\"wired_ethernet_mac_address_1\":\"\",\"wired_ethernet_mac_address_2\":\"AA-BB\""));
            Assert.Equal("AA-BB", LogHistoryMapper.ConvertLdeApiLogHistoryToClientLogHistory(log).WiredEthernetMacAddress1);
        }

        [Fact]
        public void ModuleNamesMapToEngineIdentifiers()
        {
            Assert.Equal("13", ModuleMapper.MapNameToIdentifier("cpu"));
            Assert.Equal("7", ModuleMapper.MapNameToIdentifier("video_card"));
            Assert.Equal(string.Empty, ModuleMapper.MapNameToIdentifier("lde_module_cpu"));
        }

        /// <summary>
        /// The add-in's callers name the engine's values their own way; each name must land on its
        /// own value, or their lookup tables collide.
        /// </summary>
        [Fact]
        public void CallersNamesReachTheEngineValues()
        {
            Assert.Equal(ModuleLoadingStatus.Success, ModuleLoadingStatus.Loaded);
            Assert.Equal(3, new[] { ServerInitMode.InitTypeStandard, ServerInitMode.InitTypeIsASP, ServerInitMode.InitTypeElevatedTrusted }.Distinct().Count());
            Assert.Equal(3, new[] { ServerInitMode.None, ServerInitMode.Local, ServerInitMode.Support }.Distinct().Count());
            Assert.NotEqual(ServerInitMode.User, ServerInitMode.SystemOrAdmin);
            Assert.Equal(3, new[] { UacStatus.NA, UacStatus.Allowed, UacStatus.Denied }.Distinct().Count());
            Assert.NotEqual(ExecutionTypes.ToolProgress, ExecutionTypes.ToolPercentageComplete);
        }

        private sealed class Capture : ILogger
        {
            public readonly List<(LogLevel, string)> Lines = new List<(LogLevel, string)>();
            public void Log(LogLevel level, string message) => Lines.Add((level, message));
        }

        [Fact]
        public async System.Threading.Tasks.Task ErrorHandlingLogsTheFailureAndReturnsTheFallback()
        {
            var capture = new Capture();
            ErrorHandling.GetInstance().SetLogger(new LoggerService(capture));
            var fallback = new List<Module>();

            var result = await ErrorHandling.GetInstance().TryExecuteAsync<List<Module>>(
                () => throw new InvalidOperationException("boom"), fallback);

            Assert.Same(fallback, result);
            Assert.Equal((LogLevel.Error, "[ErrorHandling::Handle] - Exception: boom"), capture.Lines.Single());
        }
    }
}
