/*
 * Wraps one native log-history instance from lsdk.dll. The constructor creates it and keeps its
 * handle, every other call passes that handle back to the matching native export, and Dispose or
 * the finalizer destroys it once and then zeroes the handle. The log path is sent in and read back
 * as UTF-8. GetLogHistory returns nothing to the caller, so the only way a history string reaches
 * managed code here is the callback set through RegisterOnGetLogHistory.
 */
using System;
using System.Runtime.InteropServices;
using Evritra.LdeApi.Marshal.Core.CommonApi;
using Evritra.LdeApi.Marshal.Core.Interfaces;

namespace Evritra.LdeApi.Marshal.Lde
{
    public class LogHistoryApi : ILogHistoryApi
    {
        #region Extern Method
        /// <summary>
        /// Every export binds with cdecl and is looked up in this assembly's directory. Handle
        /// parameters are declared in, so the native side receives the address of the handle field
        /// rather than a copy of its value.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_LogHistory_create_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern IntPtr ExternCreateInstance();

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_LogHistory_destroy_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternDestroyInstance(in IntPtr logHistoryHandler);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_LogHistory_UpdateLogPath")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternUpdateLogPath(in IntPtr logHistoryHandler, [MarshalAs(UnmanagedType.LPUTF8Str)] string newPath);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_LogHistory_GetLogPath")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern IntPtr ExternGetLogPath(in IntPtr logHistoryHandler);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_LogHistory_GetLogHistory")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternGetLogHistory(in IntPtr logHistoryHandler);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_LogHistory_OnGetLogHistory")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnGetLogHistory(in IntPtr logHistoryHandler, StringContextEventHandler onGetLogHistoryDelegate, IntPtr ffiContext);
        #endregion
        /// <summary>
        /// Keeps the wrapper delegate reachable while native code may still call it, because a
        /// delegate the garbage collector has collected cannot be called safely from native code.
        /// </summary>
        private StringContextEventHandler _OnGetLogHistoryEventHandler;
        /// <summary>
        /// Zero before construction and after Dispose, and calls made after Dispose pass this zero
        /// handle.
        /// </summary>
        private IntPtr _logHistoryHandler = IntPtr.Zero;
        public IntPtr ApiHandler => _logHistoryHandler;

        public LogHistoryApi() => _logHistoryHandler = ExternCreateInstance();
        /// <summary>
        /// Releases the native instance if Dispose was never called.
        /// </summary>
        ~LogHistoryApi() => Dispose(false);
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            // The native instance is already gone at this point, so the finalizer would have
            // nothing left to do.
            GC.SuppressFinalize(this);
        }

        public void UpdateLogPath(string newPath) => ExternUpdateLogPath(in _logHistoryHandler, newPath);

        /// <summary>
        /// Reads the returned pointer as UTF-8, matching how the path is sent in. A zero
        /// pointer yields null.
        /// </summary>
        public string GetLogPath()
        {
            IntPtr path = ExternGetLogPath(in _logHistoryHandler);
            if (path == IntPtr.Zero)
            {
                return null;
            }
            int length = 0;
            // Counts bytes up to the zero terminator. For the bytes 'l','o','g',0 the count stops
            // at 3, and those three bytes are copied and decoded. A multi-byte UTF-8 character
            // counts as several bytes, which is what the decoder expects.
            while (System.Runtime.InteropServices.Marshal.ReadByte(path, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            System.Runtime.InteropServices.Marshal.Copy(path, bytes, 0, length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        public void GetLogHistory() => ExternGetLogHistory(in _logHistoryHandler);

        public void RegisterOnGetLogHistory(Action<string, nint> onGetLogHistoryDelegate, nint ffiContext)
        {
            // Adapts the caller's Action to the native delegate type and forwards the payload and
            // context unchanged. Registering again overwrites the field, so only the latest
            // wrapper is held here.
            _OnGetLogHistoryEventHandler = (string payload, nint context) => { onGetLogHistoryDelegate.Invoke(payload, context); };
            ExternOnGetLogHistory(in _logHistoryHandler, _OnGetLogHistoryEventHandler, ffiContext);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls a no-op.
            if (_disposed) return;

            // Destroys only a live handle, and zeroing it afterwards keeps it from being destroyed
            // a second time.
            if (_logHistoryHandler != IntPtr.Zero)
            {
                ExternDestroyInstance(in _logHistoryHandler);
                _logHistoryHandler = IntPtr.Zero;
            }

            _disposed = true;
        }
    }
}
