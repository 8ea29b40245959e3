using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using Evritra.LdeApi.Client;
using Evritra.LdeApi.Core.Constants;
using Evritra.LdeApi.Core.Enums;
using NormeVik.LdeApi.Manager.Wrappers;
using Xunit;

namespace Tests.NormeVikLdeApi
{
    public class LdeApiClientTests
    {
        private static LdeApiClient Client(ServerInitMode mode, List<UacStatus> statuses) =>
            new LdeApiClient(System.IO.Path.GetTempPath(), new LdeApiLogger(), statuses.Add, mode, ProcessMonitorProcessName.AddinHost);

        /// <summary>In the host's own process the engine is started through the marshal wrappers: without lsdk.dll the loader's error reaches the caller.</summary>
        [Fact]
        public async Task InProcessEngineMissingReachesTheCaller()
        {
            var statuses = new List<UacStatus>();
            using (var client = Client(ServerInitMode.AsParentProcess, statuses))
            {
                await Assert.ThrowsAsync<DllNotFoundException>(() => client.LoadModules(new[] { "lde_module_cpu" }));
                Assert.Throws<DllNotFoundException>(() => client.GetStatus());
            }
            Assert.Empty(statuses);
            GC.Collect();
            GC.WaitForPendingFinalizers();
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
