using System.Threading;
using System.Threading.Tasks;
using Evritra.Uds.ClientEvents;
using Evritra.Uds.ClientEvents.Utilities;
using Xunit;
using static Evritra.Uds.ClientEvents.Services.SyncProcess.SyncResult;

namespace Tests.EvritraUdsClientEvents
{
    public class SyncTests
    {
        private static EventClient Build(string dir, FakeHttp http) =>
            new EventClient.Builder().ForProduct("vantage-windows", "10.2.0").UsingStorage(dir, "uds_telemetry_db")
                .UsingHttp(http).UsingValidator(new FakeValidator()).Build();

        [Fact]
        public async Task SyncStopsWithoutConnectivityAndRunsOneAtATime()
        {
            var http = new FakeHttp { Online = false, Gate = new ManualResetEventSlim() };
            var client = Build(Temp.Dir(), http);
            client.EventLogger.Log("PageView", "Home");

            var first = Task.Run(() => client.Sync.SyncWithCloudAsync());
            http.Entered.Wait();
            Assert.Equal(ResultType.SyncIsAlreadyRunning, (await client.Sync.SyncWithCloudAsync()).Result);
            http.Gate.Set();

            Assert.Equal(ResultType.NoInternet, (await first).Result);
            Assert.Empty(http.Posts);
            Assert.Empty(client.Sync.GetSyncRecords());
        }

        /// <summary>No policy (and, under Mono, the Windows-only SMBIOS read) stops the sync before any upload.</summary>
        [Fact]
        public async Task SyncWithoutPolicySendsNothing()
        {
            var http = new FakeHttp();
            var client = Build(Temp.Dir(), http);
            client.EventLogger.Log("PageView", "Home");

            var result = await client.Sync.SyncWithCloudAsync();

            Assert.NotEqual(ResultType.Complete, result.Result);
            Assert.Empty(http.Posts);
            Assert.Empty(client.Sync.GetSyncRecords());
        }
    }
}
