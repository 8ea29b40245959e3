using System;

namespace Evritra.LdeApi.Marshal.Core.Interfaces
{
    /// <summary>
    /// Managed view of the native tool verifier: which tools each device supports.
    /// </summary>
    public interface IToolApi : IApiHandler, IDisposable
    {
        void GetSupportedTools(string devicesIds);

        void RegisterOnDeviceSupportedTools(Action<string, IntPtr> onDeviceSupportedTools, IntPtr ffiContext);
        void RegisterOnModuleSupportsFinish(Action<string, IntPtr> onModuleSupportedToolsFinish, IntPtr ffiContext);
        void RegisterOnGetSupportedToolsFinish(Action<IntPtr> onGetSupportedToolsFinish, IntPtr ffiContext);
        void RegisterOnDeviceSupportsError(Action<string, IntPtr> onDeviceSupportedToolsError, IntPtr ffiContext);
    }
}
