/*
 * Wraps one native tool instance from lsdk.dll. The constructor creates the native handle, and the
 * Register methods pass managed callbacks to the native side. GetSupportedTools starts a query
 * with a device id string, and the native side delivers device results, module finish, overall
 * finish and errors through whichever callbacks are registered. Dispose or the finalizer destroys
 * the handle at most once.
 */
using Evritra.LdeApi.Marshal.Core;
using Evritra.LdeApi.Marshal.Core.CommonApi;
using Evritra.LdeApi.Marshal.Core.Interfaces;
using System;
using System.Runtime.InteropServices;

namespace Evritra.LdeApi.Marshal.Lde
{
    public class ToolApi : IToolApi
    {
        /// <summary>
        /// Each wrapper delegate is kept in a field so the garbage collector does not collect it
        /// while native code still holds its function pointer. Calling a Register method again
        /// replaces the field and drops the earlier wrapper.
        /// </summary>
        private StringContextEventHandler _OnDeviceSupportedToolsEventHandler;
        private StringContextEventHandler _OnModuleSupportedToolsFinishEventHandler;
        private StringContextEventHandler _OnDeviceSupportsErrorEventHandler;
        private ContextEventHandler _OnGetSupportedToolsFinishEventHandler;

        /// <summary>
        /// Exposes the raw native handle. It is zero after Dispose has destroyed the instance.
        /// </summary>
        public IntPtr ApiHandler => _toolHandler;
        /// <summary>
        /// All imports use Cdecl and load lsdk.dll from the assembly's own directory.
        /// </summary>
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Tool_create_instance", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern IntPtr ExternCreateInstance();

        /// <summary>
        /// The handle is passed by reference, so native code receives the address of the
        /// _toolHandler field rather than a copy of its value.
        /// </summary>
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Tool_destroy_instance", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternDestroyInstance([In] ref IntPtr toolHandler);

        /// <summary>
        /// devicesIds is marshaled as a null-terminated UTF-8 string.
        /// </summary>
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Tool_getSupportedTools", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternGetSupportedTools([In] ref IntPtr toolHandler, [In][MarshalAs(UnmanagedType.LPUTF8Str)] string devicesIds);

        [DllImport("lsdk.dll", EntryPoint = "LSDK_Tool_OnDeviceSupportedTools", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnDeviceSupportedTools([In] ref IntPtr toolHandler, [In] StringContextEventHandler onDeviceSupportedTools, [In] IntPtr ffiContext);

        [DllImport("lsdk.dll", EntryPoint = "LSDK_Tool_OnModuleSupportsFinish", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnModuleSupportsFinish([In] ref IntPtr toolHandler, [In] StringContextEventHandler onModuleSupportedToolsFinish, [In] IntPtr ffiContext);

        [DllImport("lsdk.dll", EntryPoint = "LSDK_Tool_OnGetSupportedToolsFinish", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnGetSupportedToolsFinish([In] ref IntPtr toolHandler, [In] ContextEventHandler onGetSupportedToolsFinish, [In] IntPtr ffiContext);

        [DllImport("lsdk.dll", EntryPoint = "LSDK_Tool_OnDeviceSupportsError", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnDeviceSupportsError([In] ref IntPtr toolHandler, [In] StringContextEventHandler onDeviceSupportedToolsError, [In] IntPtr ffiContext);

        /// <summary>
        /// Stays zero until the constructor assigns the native instance, and is reset to zero after
        /// destruction.
        /// </summary>
        IntPtr _toolHandler = IntPtr.Zero;

        public ToolApi()
        {
            _toolHandler = ExternCreateInstance();
        }

        ~ToolApi()
        {
            // Runs when Dispose was never called, so the native instance is still released.
            Dispose(false);
        }

        bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            // The native handle is already released here, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        public void GetSupportedTools(string devicesIds)
        {
            // The native call returns without a result. Any output arrives through the registered
            // callbacks.
            ExternGetSupportedTools(ref _toolHandler, devicesIds);
            return;
        }

        public void RegisterOnDeviceSupportedTools(Action<string, IntPtr> onDeviceSupportedTools, IntPtr ffiContext)
        {
            // The lambda forwards the payload string and the context pointer from the native
            // callback to the caller's action unchanged.
            _OnDeviceSupportedToolsEventHandler = new StringContextEventHandler((payload, context) =>
            {
                onDeviceSupportedTools.Invoke(payload, context);
                return;
            });
            // ffiContext is stored by the native side alongside the callback. The managed code
            // never reads it.
            ExternOnDeviceSupportedTools(ref _toolHandler, _OnDeviceSupportedToolsEventHandler, ffiContext);

        }
        public void RegisterOnModuleSupportsFinish(Action<string, IntPtr> onModuleSupportedToolsFinish, IntPtr ffiContext)
        {
            _OnModuleSupportedToolsFinishEventHandler = new StringContextEventHandler((payload, context) =>
            {
                onModuleSupportedToolsFinish.Invoke(payload, context);
                return;
            });
            ExternOnModuleSupportsFinish(ref _toolHandler, _OnModuleSupportedToolsFinishEventHandler, ffiContext);

        }

        /// <summary>
        /// Uses ContextEventHandler, so this callback receives only the context pointer and no
        /// payload.
        /// </summary>
        public void RegisterOnGetSupportedToolsFinish(Action<IntPtr> onGetSupportedToolsFinish, IntPtr ffiContext)
        {
            _OnGetSupportedToolsFinishEventHandler = new ContextEventHandler((context) =>
            {
                onGetSupportedToolsFinish.Invoke(context);
                return;
            });
            ExternOnGetSupportedToolsFinish(ref _toolHandler, _OnGetSupportedToolsFinishEventHandler, ffiContext);
        }

        public void RegisterOnDeviceSupportsError(Action<string, IntPtr> onDeviceSupportedToolsError, IntPtr ffiContext)
        {
            _OnDeviceSupportsErrorEventHandler = new StringContextEventHandler((payload, context) =>
            {
                onDeviceSupportedToolsError.Invoke(payload, context);
                return;
            });
            ExternOnDeviceSupportsError(ref _toolHandler, _OnDeviceSupportsErrorEventHandler, ffiContext);

        }
        protected virtual void Dispose(bool disposing)
        {
            // The _disposed flag makes a second Dispose call, or a finalizer run after Dispose, a
            // no-op.
            if (_disposed)
            {
                return;
            }
            if (_toolHandler != IntPtr.Zero)
            {

                ExternDestroyInstance(ref _toolHandler);
                // Zeroing the field after destruction keeps ApiHandler and later checks from
                // seeing a released handle.
                _toolHandler = IntPtr.Zero;
            }
            _disposed = true;
        }
    }
}
