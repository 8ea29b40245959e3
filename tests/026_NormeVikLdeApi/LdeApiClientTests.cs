using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Evritra.LdeApi.Client;
using Evritra.LdeApi.Core.Constants;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Models;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Wrapper;
using NormeVik.LdeApi.Mapper.Mappers.DoRecoverBadSectors;
using NormeVik.LdeApi.Mapper.Mappers.DoScan;
using NormeVik.LdeApi.Manager.Wrappers;
using Xunit;

namespace Tests.NormeVikLdeApi
{
    public class LdeApiClientTests
    {
        private static LdeApiClient Client(ServerInitMode mode, List<UacStatus> statuses) =>
            new LdeApiClient(System.IO.Path.GetTempPath(), new LdeApiLogger(), statuses.Add, mode, ProcessMonitorProcessName.AddinHost);

        /// <summary>Do-Scan on the in-process engine: each result reaches the scan mapper with its ids and the engine's value, so the memory test the device serves passes and a test id it does not serve fails.</summary>
        [Fact]
        public async Task ScanResultsReachTheMapper()
        {
            const string Pattern = "TEST_QUICK_RANDOM_PATTERN_TEST:::0.1.1:::p:::1", Unknown = "TEST_UNKNOWN_TEST:::0.1.9:::u:::1";
            var request = new DoScanRequest { Requests = { new ScanRequest { Tests = {
                new TestRequest { Id = Pattern, GroupId = "0", ModuleName = "memory" }, new TestRequest { Id = Unknown, GroupId = "0", ModuleName = "memory" } } } } };
            var aggregator = new DoScanRequestMapper().DoScanRequestToDoScanResponseAggregator(request);
            using (var client = Client(ServerInitMode.AsParentProcess, new List<UacStatus>()))
            {
                var loaded = await client.LoadModules(new[] { "ldar_module_memory" });
                loaded[0].Devices.Single().AddTests(new List<Test>(loaded[0].Devices.Single().Tests) { new Test { Id = "9", Name = "UNKNOWN_TEST" } });
                var modules = new DoScanResponseAggregatorMapper().DoScanResponseAggregatorToListOfModules(aggregator, loaded);
                Assert.True(await client.StartExecution(result => new ResultMapper(new DateTimeWrapper()).ResultToDoScanResponseAggregator(aggregator, result), modules));
            }
            var tests = aggregator.Responses.Single().GroupResults.Single().TestResults;
            Assert.Equal(new[] { TestResultType.PASS, TestResultType.Fail }, tests.Select(t => t.Result).ToArray());
            Assert.Equal((100, "FINAL_RESULT_CODE_FAIL"), (aggregator.PercentageComplete, aggregator.ResultDescription));
        }

        /// <summary>DoRecoverBadSectors on the in-process engine: the tool's messages, named by their type, fold into the device's counts and status.</summary>
        [Fact]
        public async Task BadSectorToolResultsReachTheMapper()
        {
            var mapper = new DoRecoverBadSectorsMapper();
            var request = new RecoverBadSectorsRequest { Devices = new List<string> { "0" } };
            var aggregator = mapper.RecoverBadSectorsRequestToRecoverBadSectorsResponseAggregator(request);
            using (var client = Client(ServerInitMode.AsParentProcess, new List<UacStatus>()))
            {
                var modules = mapper.RecoverBadSectorsRequestToStorageModuleList(request, await client.LoadModules(new[] { "ldar_module_storage" }));
                Assert.True(await client.StartExecution(result =>
                {
                    if (!string.IsNullOrEmpty(result.DeviceId)) mapper.ResultToRecoverBadSectorsResponseAggregator(aggregator, result);
                }, modules, true));
            }
            var device = aggregator.Devices.Single();
            Assert.Equal((100, 32768L), (device.PercentageComplete, device.NumberOfSectors));
            Assert.Contains(device.Status, new[] { TestResultType.Successful, TestResultType.AbortedWithBadSectors });
        }

        /// <summary>The child server is started only when signed by Evritra, so no UAC prompt is shown for an unsigned one.</summary>
        [Fact]
        public async Task UnsignedServerIsNotStarted()
        {
            var statuses = new List<UacStatus>();
            using (var client = Client(ServerInitMode.AsElevatedUser, statuses))
            {
                await Assert.ThrowsAsync<SecurityException>(() => client.LoadModules(new[] { "lde_module_cpu" }));
                client.ChangeServerMode();
            }
            Assert.Empty(statuses);
        }
    }
}
