/*
 * Wraps the top-level native lsdk instance. The constructor creates it, Initialize and
 * Uninitialize forward an application name and version and then the teardown request, and Dispose
 * or the finalizer destroys the instance once. The Set methods hand this instance the raw native
 * handle of another API wrapper, and nothing here stops that other wrapper from being disposed
 * afterwards. Each Register method wraps a caller action in a native callback delegate, stores
 * that delegate in its own field and passes it to native code together with an opaque context
 * pointer.
 */
using Evritra.LdeApi.Marshal.Core.CommonApi;
using Evritra.LdeApi.Marshal.Core.Interfaces;
using System;
using System.Runtime.InteropServices;

namespace Evritra.LdeApi.Marshal.Lde
{
    public class LsdkApi : ILsdkApi
    {
        #region Extern Method
        /// <summary>
        /// Every export binds with cdecl and is looked up in this assembly's directory. Handle
        /// parameters are declared in, so the native side receives the address of the handle field.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_create_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern IntPtr ExternCreateInstance();

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_destroy_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternDestroyInstance(in IntPtr lsdkHandler);

        /// <summary>
        /// name and version carry no MarshalAs attribute, so they use DllImport's default string
        /// marshaling, unlike the explicit UTF-8 used for log paths.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_initialize")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternInitialize(in IntPtr lsdkHandler, string name, string version);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_uninitialize")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternUninitialize(in IntPtr lsdkHandler);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_SetModuleLoader")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternSetModuleLoader(in IntPtr lsdkHandler, IntPtr moduleHandler);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_SetDeviceScanner")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternSetDeviceScanner(in IntPtr lsdkHandler, IntPtr deviceHandler);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_SetTestVerifier")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternSetTestVerifier(in IntPtr lsdkHandler, IntPtr testHandler);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_SetToolVerifier")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternSetToolVerifier(in IntPtr lsdkHandler, IntPtr toolHandler);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_SetDiagnosticExecutor")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternSetDiagnosticExecutor(in IntPtr lsdkHandler, IntPtr executionHandler);

        /// <summary>
        /// The initialize callback receives only a context pointer. The error callbacks below also
        /// receive a string payload.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_onInitialize")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnInitialize(in IntPtr lsdkHandler, ContextEventHandler onInitilize, IntPtr ffiContext);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_onInitializeError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnInitializeError(in IntPtr lsdkHandler, StringContextEventHandler onInitilize, IntPtr ffiContext);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_onScriptLoadError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnScriptLoadError(in IntPtr lsdkHandler, StringContextEventHandler onError, IntPtr ffiContext);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_onScriptSaveError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnScriptSaveError(in IntPtr lsdkHandler, StringContextEventHandler onError, IntPtr ffiContext);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_onUninitializeError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnUninitializeError(in IntPtr lsdkHandler, StringContextEventHandler onError, IntPtr ffiContext);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_onAvailableScriptsError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnAvailableScriptsError(in IntPtr lsdkHandler, StringContextEventHandler onError, IntPtr ffiContext);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_onDeleteScriptError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnDeleteScriptError(in IntPtr lsdkHandler, StringContextEventHandler onError, IntPtr ffiContext);
        #endregion
        /// <summary>
        /// One field per native event keeps its wrapper delegate reachable for as long as this
        /// object lives, so native code never calls a delegate the garbage collector has collected.
        /// Each Register call overwrites its own field.
        /// </summary>
        private ContextEventHandler _OnInitialize;
        private StringContextEventHandler _OnInitializeError;
        private StringContextEventHandler _OnScriptLoadError;
        private StringContextEventHandler _OnScriptSaveError;
        private StringContextEventHandler _OnUninitializeError;
        private StringContextEventHandler _OnAvailableScriptsError;
        private StringContextEventHandler _OnDeleteScriptError;
        /// <summary>
        /// Zero before construction and after Dispose, and any call made after Dispose passes this
        /// zero handle to native code.
        /// </summary>
        private IntPtr _lsdkHandler = IntPtr.Zero;
        public IntPtr ApiHandler => _lsdkHandler;

        public LsdkApi() => _lsdkHandler = ExternCreateInstance();

        /// <summary>
        /// Releases the native instance if Dispose was never called.
        /// </summary>
        ~LsdkApi() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            // The native instance is already released, so the finalizer would have nothing to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passes the handle and both strings straight through. No state is tracked here, so
        /// repeated or out-of-order calls are left to the native library.
        /// </summary>
        public void Initialize(string applicationName, string version) => ExternInitialize(in _lsdkHandler, applicationName, version);

        public void Uninitialize() => ExternUninitialize(in _lsdkHandler);

        /// <summary>
        /// Only the other wrapper's ApiHandler value crosses over, and a null argument throws
        /// NullReferenceException before the native call. The other Set methods follow the same
        /// pattern.
        /// </summary>
        public void SetModuleLoader(IModuleApi moduleApi) => ExternSetModuleLoader(in _lsdkHandler, moduleApi.ApiHandler);

        public void SetDeviceScanner(IDeviceApi deviceApi) => ExternSetDeviceScanner(in _lsdkHandler, deviceApi.ApiHandler);

        public void SetTestVerifier(ITestApi testApi) => ExternSetTestVerifier(in _lsdkHandler, testApi.ApiHandler);

        public void SetToolVerifier(IToolApi toolApi) => ExternSetToolVerifier(in _lsdkHandler, toolApi.ApiHandler);

        public void SetDiagnosticExecutor(IExecutionApi executionApi) => ExternSetDiagnosticExecutor(in _lsdkHandler, executionApi.ApiHandler);

        public void RegisterOnInitialize(Action<IntPtr> onInitialize, IntPtr ffiContext)
        {
            // The lambda captures onInitialize, so keeping this field also keeps the caller's
            // action reachable. It forwards whatever context pointer native code supplies.
            _OnInitialize =(IntPtr context) => { onInitialize.Invoke(context); };
            ExternOnInitialize(in _lsdkHandler, _OnInitialize, ffiContext);
        }

        /// <summary>
        /// Each error registration follows one shape: wrap the action, store the wrapper in its own
        /// field, then hand the wrapper and ffiContext to the matching export.
        /// </summary>
        public void RegisterOnInitializeError(Action<string, nint> onInitializeError, nint ffiContext)
        {
            _OnInitializeError = (string payload, nint context) => { onInitializeError.Invoke(payload, context); };
            ExternOnInitializeError(in _lsdkHandler, _OnInitializeError, ffiContext);
        }

        public void RegisterOnScriptLoadError(Action<string, nint> onError, nint ffiContext)
        {
            _OnScriptLoadError = (string payload, nint context) => { onError.Invoke(payload, context); };
            ExternOnScriptLoadError(in _lsdkHandler, _OnScriptLoadError, ffiContext);
        }

        public void RegisterOnScriptSaveError(Action<string, nint> onError, nint ffiContext)
        {
            _OnScriptSaveError = (string payload, nint context) => { onError.Invoke(payload, context); };
            ExternOnScriptSaveError(in _lsdkHandler, _OnScriptSaveError, ffiContext);
        }

        public void RegisterOnUninitializeError(Action<string, nint> onError, nint ffiContext)
        {
            _OnUninitializeError = (string payload, nint context) => { onError.Invoke(payload, context); };
            ExternOnUninitializeError(in _lsdkHandler, _OnUninitializeError, ffiContext);
        }

        public void RegisterOnAvailableScriptsError(Action<string, nint> onError, nint ffiContext)
        {
            _OnAvailableScriptsError = (string payload, nint context) => { onError.Invoke(payload, context); };
            ExternOnAvailableScriptsError(in _lsdkHandler, _OnAvailableScriptsError, ffiContext);
        }

        public void RegisterOnDeleteScriptError(Action<string, nint> onError, nint ffiContext)
        {
            _OnDeleteScriptError = (string payload, nint context) => { onError.Invoke(payload, context); };
            ExternOnDeleteScriptError(in _lsdkHandler, _OnDeleteScriptError, ffiContext);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls a no-op.
            if (_disposed) return;

            // Destroys only a live handle, and zeroing it afterwards keeps it from being destroyed
            // a second time.
            if (_lsdkHandler != IntPtr.Zero)
            {
                ExternDestroyInstance(in _lsdkHandler);
                _lsdkHandler = IntPtr.Zero;
            }
            _disposed = true;
        }
        /// <summary>
        /// Set only by Dispose(bool).
        /// </summary>
        private bool _disposed;
    }
}
