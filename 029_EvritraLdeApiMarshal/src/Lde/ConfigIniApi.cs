/*
 * Wraps one native configuration-INI instance: the constructor creates the native handle,
 * RegisterOnParseError hands the library a managed callback for parse-error text, and Dispose or
 * the finalizer destroys the handle once. The error callback is stored in a field so it stays
 * reachable for as long as this object lives.
 */
using Evritra.LdeApi.Marshal.Core.CommonApi;
using Evritra.LdeApi.Marshal.Core.Interfaces;
using System;
using System.Runtime.InteropServices;

namespace Evritra.LdeApi.Marshal.Lde
{
    public class ConfigIniApi : IConfigIniApi
    {
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_ConfigIni_create_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern IntPtr ExternCreateInstance();

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_ConfigIni_destroy_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternDestroyInstance([In] ref IntPtr configiniHandler);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_ConfigIni_OnParseError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnParseError([In] ref IntPtr lsdkHandler, [In] StringContextEventHandler onError, [In] IntPtr ffiContext);

        private IntPtr _configIniHandler = IntPtr.Zero;

        public IntPtr ApiHandler => _configIniHandler;

        public ConfigIniApi()
        {
            _configIniHandler = ExternCreateInstance();
        }

        ~ConfigIniApi()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private StringContextEventHandler _OnParseErrorEventHandler;
        public void RegisterOnParseError(Action<string, IntPtr> onError, IntPtr ffiContext)
        {
            // The wrapper delegate forwards the string payload and the context pointer that the
            // native side supplies, unchanged, to the caller's action; ffiContext is passed
            // through to registration as given.
            _OnParseErrorEventHandler = (payload, context) =>
            {
                onError(payload, context);
            };
            ExternOnParseError(ref _configIniHandler, _OnParseErrorEventHandler, ffiContext);
        }

        private bool _disposed = false;
        /// <summary>
        /// Both the explicit Dispose path and the finalizer reach here, and each releases the
        /// native handle; the _disposed flag turns any second call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (_configIniHandler != IntPtr.Zero)
            {
                ExternDestroyInstance(ref _configIniHandler);
                // Zeroing after the destroy call means ApiHandler reads zero afterwards, whatever
                // the native side did with the ref argument.
                _configIniHandler = IntPtr.Zero;
            }
            _disposed = true;
        }
    }
}
