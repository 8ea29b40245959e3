/*
 * Loads a native library by path at run time and turns its exports into managed delegates. Init
 * must run first: it stores the module handle that Invoke later passes to GetProcAddress. Results
 * and the Win32 error code are written to the log, not thrown.
 */
using System;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities;


namespace SmartDisplayAddin.ContractHandlers
{
    public class DllInvoke
    {
        /// <summary>
        /// Module handle set by Init; it stays zero until Init runs, and LoadLibrary also returns
        /// zero when the load fails.
        /// </summary>
        private IntPtr _hLib;

        [DllImport("kernel32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static private extern IntPtr LoadLibrary(string path);
        [DllImport("kernel32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static private extern IntPtr GetProcAddress(IntPtr lib, string funcName);
        [DllImport("kernel32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static private extern bool FreeLibrary(IntPtr lib);
        [DllImport("kernel32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static private extern UInt32 GetLastError();

        /// <summary>
        /// Looks up apiName in the loaded module and wraps the address as a delegate of type t,
        /// which must be a delegate type whose signature matches the export.
        /// </summary>
        public Delegate Invoke(string apiName, Type t)
        {
            IntPtr api = GetProcAddress(this._hLib, apiName);
            LogUtil.Logger.Info("GetProcAddress: " + apiName + " api: " + api.ToString());
            return Marshal.GetDelegateForFunctionPointer(api, t);
        }

        /// <summary>
        /// A failed load does not throw from LoadLibrary itself; the handle and GetLastError are
        /// logged instead, and any managed exception is caught and logged.
        /// </summary>
        public void Init(string dllPath)
        {
            try
            {
                this._hLib = LoadLibrary(dllPath);
                UInt32 err = GetLastError();
                LogUtil.Logger.Info("LoadLibrary ret: " + this._hLib.ToString() + " error: " + err.ToString());
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("Init LoadLibrary Exception " + e.Message);
            }
        }
    }
}
