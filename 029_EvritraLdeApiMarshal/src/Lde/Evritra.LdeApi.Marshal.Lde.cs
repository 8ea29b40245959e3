/*
 * Wraps three native objects from lsdk.dll (module, system-info and test) in disposable managed
 * classes. Each class creates its native instance in the constructor, keeps the returned pointer
 * in a single handle field, and passes that field by reference to every native call. The module
 * and test classes also forward string commands, and register managed callbacks that the native
 * side can invoke later. Each callback is stored in a field so it stays reachable while the owning
 * object lives. Dispose or the finalizer destroys the native instance once and then zeroes the
 * handle, so later calls pass a zero handle.
 */
using System;
using System.Runtime.InteropServices;



using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Core.CommonApi;

namespace Evritra.LdeApi.Marshal.Lde
{
    /// <summary>
    /// Owns one native module instance. It exposes commands that return nothing, so any outcome
    /// reaching managed code arrives through the callbacks registered below.
    /// </summary>
    public class ModuleApi : IModuleApi, IApiHandler, IDisposable
    {
        /// <summary>
        /// Every import here uses the cdecl convention and limits the library search to the
        /// directory of this assembly, so lsdk.dll must be deployed next to it.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_create_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern nint ExternCreateInstance();
        /// <summary>
        /// The handle is passed by reference, as in every call below. Dispose still overwrites the
        /// field with zero afterwards, whatever the native side writes back.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_destroy_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternDestroyInstance([In] ref nint moduleHandler);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_getAvailableModules")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternGetAvailableModules([In] ref nint moduleHandler);
        /// <summary>
        /// The modules text is marshaled as a null-terminated UTF-8 buffer that lives only for the
        /// duration of the call; its format is defined by the native side.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_loadModules")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternLoadModules([In] ref nint moduleHandler, [In][MarshalAs(UnmanagedType.LPUTF8Str)] string modules);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_unloadModules")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternUnloadModules([In] ref nint moduleHandler, [In][MarshalAs(UnmanagedType.LPUTF8Str)] string modules);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_updateSettings")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternUpdateSettings([In] ref nint moduleHandler, [In][MarshalAs(UnmanagedType.LPUTF8Str)] string settings);
        /// <summary>
        /// Every registration import takes the handle, a delegate that is marshaled to a native
        /// function pointer, and an opaque context value handed over unchanged.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnGetAvailableModulesError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnGetAvailableModulesError([In] ref nint moduleHandler, [In] StringContextEventHandler onError, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnLoadModuleError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnLoadModuleError([In] ref nint moduleHandler, [In] StringContextEventHandler onError, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnLoadModulesError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnLoadModulesError([In] ref nint moduleHandler, [In] StringContextEventHandler onError, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnModuleError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnModuleError([In] ref nint moduleHandler, [In] StringContextEventHandler onError, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnModuleNotResponsiveError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnModuleNotResponsiveError([In] ref nint moduleHandler, [In] StringContextEventHandler onError, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnUnloadModuleError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnUnloadModuleError([In] ref nint moduleHandler, [In] StringContextEventHandler onError, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnUpdateSettingsError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnUpdateSettingsError([In] ref nint moduleHandler, [In] StringContextEventHandler onError, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnGetAvailableModules")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnGetAvailableModules([In] ref nint moduleHandler, [In] StringContextEventHandler onInitilizeDelegate, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnLoadModule")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnLoadModule([In] ref nint moduleHandler, [In] StringContextEventHandler onLoadModuleDelegate, [In] nint ffiContext);
        /// <summary>
        /// The finish registrations use ContextEventHandler, whose callback carries only the
        /// context value and no string payload.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnLoadModulesFinish")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnLoadModulesFinish([In] ref nint moduleHandler, [In] ContextEventHandler onLoadModulesFinishDelegate, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnUnloadModulesFinish")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnUnloadModulesFinished([In] ref nint moduleHandler, [In] ContextEventHandler onUnloadModulesFinishDelegate, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Module_OnUnloadedModule")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnUnloadedModule([In] ref nint moduleHandler, [In] StringContextEventHandler onUnloadModuleDelegate, [In] nint ffiContext);

        /// <summary>
        /// Returns the raw native pointer so other code can pass it to the library. After disposal
        /// it reads as zero.
        /// </summary>
        public nint ApiHandler
        {
            get { return _moduleHandler; }
        }

        /// <summary>
        /// Starts at zero, so Dispose has nothing to destroy unless the constructor stored a
        /// pointer.
        /// </summary>
        nint _moduleHandler = IntPtr.Zero;

        /// <summary>
        /// Stores whatever the native create call returns. A zero result is kept as is, and Dispose
        /// then skips the destroy call.
        /// </summary>
        public ModuleApi()
        {
            _moduleHandler = ExternCreateInstance();
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization. It still
        /// destroys the native instance, since Dispose(bool) does not branch on its argument.
        /// </summary>
        ~ModuleApi()
        {
            Dispose(false);
        }

        /// <summary>
        /// Destroys the native instance now and removes the object from the finalizer queue, so the
        /// destroy call is not repeated later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Takes no arguments besides the handle; any resulting list can only come back through the
        /// callback registered with RegisterOnGetAvailableModules.
        /// </summary>
        public void GetAvailableModules()
        {
            ExternGetAvailableModules(ref _moduleHandler);
        }

        /// <summary>
        /// Forwards the caller's string as UTF-8 without checking or parsing it here.
        /// </summary>
        public void LoadModules(string modules)
        {
            ExternLoadModules(ref _moduleHandler, modules);
        }

        /// <summary>
        /// Same marshaling as LoadModules, but it goes to the native unload entry point.
        /// </summary>
        public void UnloadModules(string modules)
        {
            ExternUnloadModules(ref _moduleHandler, modules);
        }

        /// <summary>
        /// The settings text is passed through as UTF-8 without any check in managed code.
        /// </summary>
        public void UpdateSettings(string settings)
        {
            ExternUpdateSettings(ref _moduleHandler, settings);
        }

        /// <summary>
        /// Holds the wrapper delegate so the garbage collector cannot collect it while this object
        /// is alive. A marshaled delegate is only kept alive by the runtime for the duration of the
        /// registering call itself.
        /// </summary>
        private StringContextEventHandler? _OnGetAvailableModulesErrorEventHandler;

        public void RegisterOnGetAvailableModulesError(Action<string, nint> onError, nint ffiContext)
        {
            // The lambda adapts the caller's Action to the delegate type that the native signature
            // expects, and forwards the payload and context exactly as received.
            _OnGetAvailableModulesErrorEventHandler = (payload, context) =>
            {
                onError(payload, context);
            };
            // The null-forgiving operator is needed only for the nullable field type; the field
            // was assigned on the line before. ffiContext goes to native code unchanged.
            ExternOnGetAvailableModulesError(ref _moduleHandler, _OnGetAvailableModulesErrorEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnLoadModuleErrorEventHandler;

        /// <summary>
        /// Registering again assigns a new wrapper to the field and registers that one with the
        /// native side.
        /// </summary>
        public void RegisterOnLoadModuleError(Action<string, nint> onError, nint ffiContext)
        {
            _OnLoadModuleErrorEventHandler = (payload, context) =>
            {
                onError(payload, context);
            };
            ExternOnLoadModuleError(ref _moduleHandler, _OnLoadModuleErrorEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnLoadModulesErrorEventHandler;

        /// <summary>
        /// Differs from RegisterOnLoadModuleError only in the native entry point it targets: the
        /// plural error callback versus the per-module one.
        /// </summary>
        public void RegisterOnLoadModulesError(Action<string, nint> onError, nint ffiContext)
        {
            _OnLoadModulesErrorEventHandler = (payload, context) =>
            {
                onError(payload, context);
            };
            ExternOnLoadModulesError(ref _moduleHandler, _OnLoadModulesErrorEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnModuleErrorEventHandler;

        public void RegisterOnModuleError(Action<string, nint> onError, nint ffiContext)
        {
            _OnModuleErrorEventHandler = (payload, context) =>
            {
                onError(payload, context);
            };
            ExternOnModuleError(ref _moduleHandler, _OnModuleErrorEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnModuleNotResponsiveErrorEventHandler;

        /// <summary>
        /// Uses the same wrap, store and register sequence as the other error registrations, so the
        /// caller's Action receives the string payload and context from the native side.
        /// </summary>
        public void RegisterOnModuleNotResponsiveError(Action<string, nint> onError, nint ffiContext)
        {
            _OnModuleNotResponsiveErrorEventHandler = (payload, context) =>
            {
                onError(payload, context);
            };
            ExternOnModuleNotResponsiveError(ref _moduleHandler, _OnModuleNotResponsiveErrorEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnUnloadModuleErrorEventHandler;

        public void RegisterOnUnloadModuleError(Action<string, nint> onError, nint ffiContext)
        {
            _OnUnloadModuleErrorEventHandler = (payload, context) =>
            {
                onError(payload, context);
            };
            ExternOnUnloadModuleError(ref _moduleHandler, _OnUnloadModuleErrorEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnUpdateSettingsErrorEventHandler;

        public void RegisterOnUpdateSettingsError(Action<string, nint> onError, nint ffiContext)
        {
            _OnUpdateSettingsErrorEventHandler = (payload, context) =>
            {
                onError(payload, context);
            };
            ExternOnUpdateSettingsError(ref _moduleHandler, _OnUpdateSettingsErrorEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnGetAvailableModulesEventHandler;

        /// <summary>
        /// Pairs with GetAvailableModules: the string payload passed to the callback is the only
        /// path by which managed code receives that call's result.
        /// </summary>
        public void RegisterOnGetAvailableModules(Action<string, nint> onGetAvailableModules, nint ffiContext)
        {
            _OnGetAvailableModulesEventHandler = (payload, context) =>
            {
                onGetAvailableModules(payload, context);
            };
            ExternOnGetAvailableModules(ref _moduleHandler, _OnGetAvailableModulesEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnLoadModuleEventHandler;

        /// <summary>
        /// Uses the same storage pattern as the error registrations, but it is attached to the
        /// native per-module load notification.
        /// </summary>
        public void RegisterOnLoadModule(Action<string, nint> onLoadModule, nint ffiContext)
        {
            _OnLoadModuleEventHandler = (payload, context) =>
            {
                onLoadModule(payload, context);
            };
            ExternOnLoadModule(ref _moduleHandler, _OnLoadModuleEventHandler!, ffiContext);
        }
        private ContextEventHandler? _OnLoadModulesFinishEventHandler;

        /// <summary>
        /// The callback receives only the context value, because ContextEventHandler has no payload
        /// parameter.
        /// </summary>
        public void RegisterOnLoadModulesFinish(Action<nint> onLoadModulesFinish, nint ffiContext)
        {
            _OnLoadModulesFinishEventHandler = (context) =>
            {
                onLoadModulesFinish(context);
            };
            ExternOnLoadModulesFinish(ref _moduleHandler, _OnLoadModulesFinishEventHandler!, ffiContext);
        }
        private ContextEventHandler? _OnUnloadModulesFinishedEventHandler;

        /// <summary>
        /// Also a context-only callback, registered under the native entry point for the unload
        /// finish notification.
        /// </summary>
        public void RegisterOnUnloadModulesFinished(Action<nint> onUnloadModulesFinish, nint ffiContext)
        {
            _OnUnloadModulesFinishedEventHandler = (context) =>
            {
                onUnloadModulesFinish(context);
            };
            ExternOnUnloadModulesFinished(ref _moduleHandler, _OnUnloadModulesFinishedEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnUnloadedModuleEventHandler;

        /// <summary>
        /// The caller's Action receives the payload string that the native side supplies for each
        /// unloaded-module notification.
        /// </summary>
        public void RegisterOnUnloadedModule(Action<string, nint> onUnloadModule, nint ffiContext)
        {
            _OnUnloadedModuleEventHandler = (payload, context) =>
            {
                onUnloadModule(payload, context);
            };
            ExternOnUnloadedModule(ref _moduleHandler, _OnUnloadedModuleEventHandler!, ffiContext);
        }
        /// <summary>
        /// Called from both Dispose and the finalizer. The disposing flag is not consulted, so both
        /// paths do the same work.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless: after the first call, later calls return here
            // without touching native code.
            if (_disposed) return;

            // Skips the destroy call when the constructor stored zero, or when the handle has
            // already been cleared.
            if (_moduleHandler != IntPtr.Zero)
            {
                ExternDestroyInstance(ref _moduleHandler);
                // Zeroing the field makes ApiHandler and any later forwarding calls pass zero
                // instead of a pointer to a destroyed instance.
                _moduleHandler = IntPtr.Zero;
            }

            _disposed = true;
        }
        /// <summary>
        /// Set only at the end of Dispose(bool), after the handle has been released.
        /// </summary>
        private bool _disposed;
    }

    /// <summary>
    /// Manages only the lifetime of a native system-info instance. Its sole use beyond create and
    /// destroy is handing out the raw pointer through ApiHandler.
    /// </summary>
    public class SystemInfoApi : ISystemInfoApi, IApiHandler, IDisposable
    {
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_SystemInfo_create_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern nint ExternCreateInstance();
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_SystemInfo_destroy_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternDestroyInstance([In] ref nint systemInfoHandler);

        /// <summary>
        /// Returns zero after disposal, because Dispose clears the field.
        /// </summary>
        public nint ApiHandler
        {
            get { return _systemInfoHandler; }
        }

        nint _systemInfoHandler = IntPtr.Zero;

        /// <summary>
        /// Stores the native pointer without checking it; a zero result means Dispose has nothing
        /// to destroy.
        /// </summary>
        public SystemInfoApi()
        {
            _systemInfoHandler = ExternCreateInstance();
        }

        ~SystemInfoApi()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Follows the same pattern as ModuleApi: an early return when already disposed, one
        /// destroy call, then the handle is cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            // A zero handle skips the native destroy call entirely.
            if (_systemInfoHandler != IntPtr.Zero)
            {
                ExternDestroyInstance(ref _systemInfoHandler);
                _systemInfoHandler = IntPtr.Zero;
            }

            _disposed = true;
        }

        /// <summary>
        /// Stays false until the first Dispose call completes.
        /// </summary>
        private bool _disposed;
    }

    /// <summary>
    /// Owns a native test instance. It issues a supported-tests request and registers callbacks
    /// that report results per device and per module, plus an overall finish and device errors.
    /// </summary>
    public class TestApi : ITestApi, IApiHandler, IDisposable
    {
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Test_create_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern nint ExternCreateInstance();
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Test_destroy_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternDestroyInstance([In] ref nint testHandler);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Test_getSupportedTests")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternGetSupportedTests([In] ref nint testHandler, [In][MarshalAs(UnmanagedType.LPUTF8Str)] string moduleDevicesIds);
        /// <summary>
        /// The parameter named deviceHandler is given _testHandler by every caller in this class.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Test_OnGetSupportedTestsFinish")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnGetSupportedTestsFinish([In] ref nint deviceHandler, [In] ContextEventHandler onGetSupportedTestsFinish, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Test_OnModuleSupportsFinish")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnModuleSupportsFinish([In] ref nint deviceHandler, [In] StringContextEventHandler onModuleSupportsFinish, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Test_OnDeviceSupportedTests")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnDeviceSupportedTests([In] ref nint deviceHandler, [In] StringContextEventHandler onDeviceSupportedTests, [In] nint ffiContext);
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Test_OnDeviceSupportsError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern void ExternOnDeviceSupportsError([In] ref nint deviceHandler, [In] StringContextEventHandler onDeviceSupportsError, [In] nint ffiContext);

        public nint ApiHandler
        {
            get { return _testHandler; }
        }

        /// <summary>
        /// Starts at zero, so the null check in Dispose holds if creation never assigns a value.
        /// </summary>
        nint _testHandler = IntPtr.Zero;

        public TestApi()
        {
            _testHandler = ExternCreateInstance();
        }

        ~TestApi()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The id string is passed through as UTF-8; results can only arrive through the four
        /// callbacks registered below.
        /// </summary>
        public void GetSupportedTests(string moduleDevicesIds)
        {
            ExternGetSupportedTests(ref _testHandler, moduleDevicesIds);
        }

        /// <summary>
        /// Keeps the finish wrapper reachable for the lifetime of this object, so the collector
        /// cannot reclaim the delegate that was marshaled to native code.
        /// </summary>
        private ContextEventHandler? _OnGetSupportedTestsFinishEventHandler;

        /// <summary>
        /// The callback receives only a context value, with no payload.
        /// </summary>
        public void RegisterOnGetSupportedTestsFinish(Action<nint> onGetSupportedTestsFinish, nint ffiContext)
        {
            _OnGetSupportedTestsFinishEventHandler = (context) =>
            {
                onGetSupportedTestsFinish(context);
            };
            ExternOnGetSupportedTestsFinish(ref _testHandler, _OnGetSupportedTestsFinishEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnModuleSupportsFinishEventHandler;

        /// <summary>
        /// Each invocation hands the native payload string and context to the caller's Action
        /// without any conversion.
        /// </summary>
        public void RegisterOnModuleSupportsFinish(Action<string, nint> onModuleSupportsFinish, nint ffiContext)
        {
            _OnModuleSupportsFinishEventHandler = (payload, context) =>
            {
                onModuleSupportsFinish(payload, context);
            };
            ExternOnModuleSupportsFinish(ref _testHandler, _OnModuleSupportsFinishEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnDeviceSupportedTestsEventHandler;

        /// <summary>
        /// The wrapper is stored before registration, so the field holds it by the time native code
        /// receives the function pointer.
        /// </summary>
        public void RegisterOnDeviceSupportedTests(Action<string, nint> onDeviceSupportedTests, nint ffiContext)
        {
            _OnDeviceSupportedTestsEventHandler = (payload, context) =>
            {
                onDeviceSupportedTests(payload, context);
            };
            ExternOnDeviceSupportedTests(ref _testHandler, _OnDeviceSupportedTestsEventHandler!, ffiContext);
        }
        private StringContextEventHandler? _OnDeviceSupportsErrorEventHandler;

        /// <summary>
        /// This error callback has the same shape as the others in this class: a string payload
        /// plus the context value.
        /// </summary>
        public void RegisterOnDeviceSupportsError(Action<string, nint> onDeviceSupportsError, nint ffiContext)
        {
            _OnDeviceSupportsErrorEventHandler = (payload, context) =>
            {
                onDeviceSupportsError(payload, context);
            };
            ExternOnDeviceSupportsError(ref _testHandler, _OnDeviceSupportsErrorEventHandler!, ffiContext);
        }
        /// <summary>
        /// Does the same thing whether called from Dispose or the finalizer; the first call
        /// destroys the instance and later calls return immediately.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (_testHandler != IntPtr.Zero)
            {
                ExternDestroyInstance(ref _testHandler);
                // After this, ApiHandler returns zero and GetSupportedTests passes a zero handle.
                _testHandler = IntPtr.Zero;
            }

            _disposed = true;
        }
        private bool _disposed;
    }
}
