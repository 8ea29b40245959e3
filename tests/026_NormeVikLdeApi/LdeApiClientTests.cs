using System;
using System.Collections.Generic;
using System.IO;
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
using NormeVik.LdeApi.Mapper.Mappers.GetScanLog;
using NormeVik.LdeApi.Manager.Wrappers;
using Xunit;

namespace Tests.NormeVikLdeApi
{
    public class LdeApiClientTests
    {
        private static LdeApiClient Client(ServerInitMode mode, List<UacStatus> statuses) =>
            new LdeApiClient(Path.GetTempPath(), new LdeApiLogger(), statuses.Add, mode, ProcessMonitorProcessName.AddinHost);

        /// <summary>Whether the engine's disk, the first of /sys/block, can be opened (in a sandbox it may not).</summary>
        private static bool DiskOpens()
        {
            var disk = Directory.GetDirectories("/sys/block").Select(Path.GetFileName).First(d => !d.StartsWith("loop") && !d.StartsWith("ram") && !d.StartsWith("zram"));
            try { File.OpenRead("/dev/" + disk).Dispose(); return true; } catch (Exception) { return false; }
        }

        private static string FirstLine(string file)
        {
            try { return File.ReadAllText(file).Split('\n')[0]; } catch (Exception) { return ""; }
        }

        /// <summary>The MAC of the first wired or wireless network device (an Ethernet device with a bus device).</summary>
        private static string Mac(bool radio) => Directory.GetDirectories("/sys/class/net").OrderBy(d => d, StringComparer.Ordinal)
            .Where(d => Directory.Exists(d + "/device") && FirstLine(d + "/type") == "1" && radio == (Directory.Exists(d + "/wireless") || Directory.Exists(d + "/phy80211")))
            .Select(d => FirstLine(d + "/address")).FirstOrDefault();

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
            if (!DiskOpens())
            {
                // A disk that can't be opened was not read: no sector is counted bad.
                Assert.Equal((0L, 0L), (device.NumberOfSectors, device.NumberOfBadSectors));
                Assert.NotEqual(TestResultType.AbortedWithBadSectors, device.Status);
                return;
            }
            Assert.Equal((100, 32768L), (device.PercentageComplete, device.NumberOfSectors));
            Assert.Contains(device.Status, new[] { TestResultType.Successful, TestResultType.AbortedWithBadSectors });
        }

        /// <summary>A storage scan's saved log, read back as GetScanLog reads it: the disk under the UDI it was listed with (the
        /// bad-sector support check matches the two), the machine's facts and MAC in the header, and a disk that can't be
        /// opened not tested.</summary>
        [Fact]
        public async Task StorageScanLogCarriesTheDiskUdiAndTheMachine()
        {
            var request = new DoScanRequest { Requests = { new ScanRequest { Tests = {
                new TestRequest { Id = "TEST_TARGETED_READ_TEST:::1.1.1:::r:::1", GroupId = "0", ModuleName = "storage" } } } } };
            var aggregator = new DoScanRequestMapper().DoScanRequestToDoScanResponseAggregator(request);
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "026-log-" + Guid.NewGuid())).FullName;
            try
            {
                using (var client = new LdeApiClient(folder, new LdeApiLogger(), _ => { }, ServerInitMode.AsParentProcess, ProcessMonitorProcessName.AddinHost))
                {
                    var loaded = await client.LoadModules(new[] { "ldar_module_storage" });
                    client.SaveLogHistory(new LogConfig { isSaveLog = true });
                    var modules = new DoScanResponseAggregatorMapper().DoScanResponseAggregatorToListOfModules(aggregator, loaded);
                    Assert.True(await client.StartExecution(result => new ResultMapper(new DateTimeWrapper()).ResultToDoScanResponseAggregator(aggregator, result), modules));
                    var log = new GetScanLogMapper().LogHistoryToScanLog((await client.GetLogHistory(new LogHistoryFilters())).Single());

                    Assert.Equal(loaded[0].Devices.Single().Infos.Single(i => i.Key == "UDI").Value, log.modulesResults.Single().Information.Groups.Single().Udi);
                    var header = log.scanSummary.SummaryHeader;
                    string Dmi(string name) => FirstLine("/sys/class/dmi/id/" + name);
                    Assert.Equal((Dmi("product_version"), Dmi("product_name"), Dmi("product_serial"), Dmi("bios_version")),
                        (header.MachineModel, header.ProductName, header.SerialNumber, header.BiosVersion));
                    Assert.Equal(new[] { Mac(false), Mac(true) }.Where(m => m != null), header.NetworkInterfaces.Select(n => n.MAC));
                    var result = aggregator.Responses.Single().GroupResults.Single().TestResults.Single().Result;
                    if (!DiskOpens())
                        Assert.Equal((TestResultType.NotExecuted, TestResultType.NA),
                            (result, log.modulesResults.Single().Response.GroupResults.Single().TestResults.Single().Result));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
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
