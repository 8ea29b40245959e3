using System;
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Factories;
using Xunit;

namespace Tests.EvritraLdeApiMarshalFactories
{
    public class FactoriesTests
    {
        /// <summary>
        /// Each factory builds its wrapper, which holds a native engine instance at once; the
        /// wrappers left to the finalizer release theirs there.
        /// </summary>
        [Fact]
        public void EachFactoryBuildsAWrapperOnTheEngine()
        {
            Func<IApiHandler>[] creates =
            {
                ConfigIniApiFactory.CreateConfigIniApi, DeviceApiFactory.CreateDeviceApi,
                () => ExecutionApiFactory.CreateExecutionApi(null), LogHistoryApiFactory.CreateLogHistoryApi,
                LsdkApiFactory.CreateLsdkApi, ModuleApiFactory.CreateModuleApi,
                SystemInfoApiFactory.CreateSystemInfoApi, TestApiFactory.CreateTestApi, ToolApiFactory.CreateToolApi,
            };
            foreach (var create in creates)
                Assert.NotEqual(IntPtr.Zero, create().ApiHandler);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
