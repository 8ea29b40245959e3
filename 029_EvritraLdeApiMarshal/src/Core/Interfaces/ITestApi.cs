using System;

namespace Evritra.LdeApi.Marshal.Core.Interfaces
{
    /// <summary>
    /// Managed view of the native test verifier: which tests each device supports.
    /// </summary>
    public interface ITestApi : IApiHandler, IDisposable
    {
        void GetSupportedTests(string moduleDevicesIds);

        void RegisterOnGetSupportedTestsFinish(Action<IntPtr> onGetSupportedTestsFinish, IntPtr ffiContext);
        void RegisterOnModuleSupportsFinish(Action<string, IntPtr> onModuleSupportsFinish, IntPtr ffiContext);
        void RegisterOnDeviceSupportedTests(Action<string, IntPtr> onDeviceSupportedTests, IntPtr ffiContext);
        void RegisterOnDeviceSupportsError(Action<string, IntPtr> onDeviceSupportsError, IntPtr ffiContext);
    }
}
