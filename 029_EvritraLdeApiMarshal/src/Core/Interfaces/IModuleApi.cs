using System;

namespace Evritra.LdeApi.Marshal.Core.Interfaces
{
    /// <summary>
    /// Managed view of the native module loader. Module lists and settings are JSON strings.
    /// </summary>
    public interface IModuleApi : IApiHandler, IDisposable
    {
        void GetAvailableModules();
        void LoadModules(string modules);
        void UnloadModules(string modules);
        void UpdateSettings(string settings);

        void RegisterOnGetAvailableModulesError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnLoadModuleError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnLoadModulesError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnModuleError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnModuleNotResponsiveError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnUnloadModuleError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnUpdateSettingsError(Action<string, IntPtr> onError, IntPtr ffiContext);
        void RegisterOnGetAvailableModules(Action<string, IntPtr> onGetAvailableModules, IntPtr ffiContext);
        void RegisterOnLoadModule(Action<string, IntPtr> onLoadModule, IntPtr ffiContext);
        void RegisterOnLoadModulesFinish(Action<IntPtr> onLoadModulesFinish, IntPtr ffiContext);
        void RegisterOnUnloadModulesFinished(Action<IntPtr> onUnloadModulesFinish, IntPtr ffiContext);
        void RegisterOnUnloadedModule(Action<string, IntPtr> onUnloadModule, IntPtr ffiContext);
    }
}
