using System;
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Factories;
using Xunit;

namespace Tests.EvritraLdeApiMarshalFactories
{
    public class FactoriesTests
    {
        /// <summary>
        /// Each factory builds its wrapper, which calls the native engine at once; without lsdk.dll
        /// the DllNotFoundException reaches the factory's caller, and the half-built wrappers are
        /// later finalized without a native destroy call (a throwing finalizer would end the process).
        /// </summary>
        [Fact]
        public void EachFactoryLetsTheMissingEngineReachTheCaller()
        {
            Func<IApiHandler>[] creates =
            {
                ConfigIniApiFactory.CreateConfigIniApi, DeviceApiFactory.CreateDeviceApi,
                () => ExecutionApiFactory.CreateExecutionApi(null), LogHistoryApiFactory.CreateLogHistoryApi,
                LsdkApiFactory.CreateLsdkApi, ModuleApiFactory.CreateModuleApi,
                SystemInfoApiFactory.CreateSystemInfoApi, TestApiFactory.CreateTestApi, ToolApiFactory.CreateToolApi,
            };
            foreach (var create in creates)
                Assert.Throws<DllNotFoundException>(() => create());
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
