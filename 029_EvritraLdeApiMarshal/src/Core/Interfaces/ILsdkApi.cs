using System;

namespace Evritra.LdeApi.Marshal.Core.Interfaces
{
    /// <summary>
    /// Managed view of the root native SDK instance, to which the other components are attached.
    /// </summary>
    public interface ILsdkApi : IApiHandler, IDisposable
    {
        void Initialize(string applicationName, string version);
        void Uninitialize();
        void SetModuleLoader(IModuleApi moduleApi);
        void SetDeviceScanner(IDeviceApi deviceApi);
        void SetTestVerifier(ITestApi testApi);
        void SetToolVerifier(IToolApi toolApi);
        void SetDiagnosticExecutor(IExecutionApi executionApi);

        void RegisterOnInitialize(Action<IntPtr> onInitialize, IntPtr ffiContext);
        void RegisterOnInitializeError(Action<string, IntPtr> onInitializeError, IntPtr ffiContext);
        void RegisterOnScriptLoadError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnScriptSaveError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnUninitializeError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnAvailableScriptsError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnDeleteScriptError(Action<string, IntPtr> onError, IntPtr ffiContext);
    }
}
