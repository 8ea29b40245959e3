/*
 * Calls exported functions of a native utility DLL whose location is the default value of an HKLM
 * service Settings key. Every public static wrapper follows one path. GetRainbowDllPath resolves
 * and checks the file. GetBaseUtilityAPIAddress checks its certificate, loads it into the shared
 * static DLL_HANDLE and binds the named export to a delegate. The delegate is invoked, and
 * FreeHandle unloads the module and turns the native bool into SUCCESS or FAILED. Each wrapper
 * returning BaseUtilErrorCode exits through ReturnAndAddLog, any exception becomes DLL_EXCEPTION,
 * and because the handle is static, one caller's load or unload affects every other caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;
using System.IO;

using Evritra.CertificateValidation;

namespace ThinkKBDAddin.Entry
{
    /// <summary>
    /// Holds no instance state: Dispose is the only instance member, and it releases the static
    /// module handle that all the static wrappers share.
    /// </summary>
    class BaseUtilityAPI : IDisposable
    {
        #region member parameter
        /// <summary>
        /// Module handle shared by every wrapper. Zero means nothing is loaded;
        /// GetBaseUtilityAPIAddress sets it, and FreeHandle or Dispose resets it to zero.
        /// </summary>
        static IntPtr DLL_HANDLE = IntPtr.Zero;
        /// <summary>
        /// Registry.GetValue needs a full key name that starts with a root hive name, so this
        /// prefix is joined to the subkey path below.
        /// </summary>
        const string REG_LOCAL_MACHINE_ROOT = @"HKEY_LOCAL_MACHINE\";
        const string REG_BASEUTIL_DLL_PATH_REG = @"SYSTEM\CurrentControlSet\Services\TPHKLOAD\Settings";

        /// <summary>
        /// Export names passed to GetProcAddress must match the DLL's exported symbols exactly; a
        /// mismatch gives a null delegate, which the wrapper reports as DLL_METHOD_NOT_FOUND.
        /// </summary>
        const string BASEUTILAPI_GETFNSTATE = "GetFnState";
        const string BASEUTILAPI_SELECTPRIMARYFUNCTION = "SelectPrimaryFunction";
        const string BASEUTILAPI_ENABLEFNSTICKKEY = "EnableFnSticky";
        const string BASEUTILAPI_LOCKFNLOCK = "LockFnLock";
        const string BASEUTILAPI_RESTARTMACHINE = "RestartMachine";
        const string BASEUTILAPI_GETKBDLAYOUTOPTIONS = "GetKeyboardLayoutOptions";
        const string BASEUTILAPI_GETKBDVERSION = "GetKeyboardVersion";
        const string BASEUTILAPI_GETFNASCTRLSTATE = "GetFnAsCtrlState";
        const string BASEUTILAPI_SETFNASCTRL = "SetFnAsCtrl";
        const string BASEUTILAPI_GETFNKEYLOCATION = "GetFnKeyLocation";
        const string BASEUTILAPI_SETFNKEYLOCATION = "SetFnKeyLocation";
        const string BASEUTILAPI_ISEXECUTABLE = "IsWindowsExecutable";
        const string BASEUTILAPI_GETSHADOWCONFIG = "GetShadowConfig";
        const string BASEUTILAPI_ENABLE_PASSWORDPRIVACY = "EnablePasswordPrivacy";
        const string BASEUTILAPI_SETSHADOWLEVEL = "SetShadowLevel";
        const string BASEUTILAPI_GETISSUPPORT = "IsSupportQuickClean";

        //Function define
        static Delegate GetBaseUtilityAPIAddress(string strDLL, string strAPI, Type type)
        {
            // Loads only when no module is held. If DLL_HANDLE is already non-zero, the trust
            // check and the load are skipped and the existing module is searched for strAPI. A
            // failed trust check or two failed loads return null, which callers turn into
            // DLL_METHOD_NOT_FOUND.
            if (IntPtr.Zero == DLL_HANDLE)
            {
                // Validation runs before LoadLibrary; any status other than Success returns null
                // without the file ever being loaded.
                if (FileValidator.GetTrustStatus(strDLL) != TrustStatus.Success)
                {
                    // Returns before LoadLibrary, so DLL_HANDLE stays zero and the next call
                    // repeats the check.
                    LogUtil.Logger.Error($"Certificate validation failed - {strDLL}");
                    return null;
                }
                DLL_HANDLE = NativeMethods.LoadLibrary(strDLL);
                // Read directly after the load, before the logger runs, since later calls may
                // replace the thread's last-error value.
                int lastError = Marshal.GetLastWin32Error();
                LogUtil.Logger.Error("GetBaseUtilityAPIAddress GetLastWin32Error - " + lastError);
                if (IntPtr.Zero == DLL_HANDLE)
                {
                    // A single retry of the same load; the load is reported as failed only if this
                    // attempt also returns zero.
                    DLL_HANDLE = NativeMethods.LoadLibrary(strDLL);
                    int reloadError = Marshal.GetLastWin32Error();
                    LogUtil.Logger.Error("GetBaseUtilityAPIAddress GetLastWin32Error - reload" + reloadError);
                    if (IntPtr.Zero == DLL_HANDLE)
                    {
                        LogUtil.Logger.Error("Failed to load " + strDLL);
                        return null;
                    }
                }
            }

            // Looks up the export on whichever module DLL_HANDLE holds; on failure the handle is
            // left loaded and null is returned.
            IntPtr dllAddress = NativeMethods.GetProcAddress(DLL_HANDLE, strAPI);
            if (IntPtr.Zero == dllAddress)
            {
                LogUtil.Logger.Error("Failed to locate method " + DLL_HANDLE.ToString());
                return null;

            }
            LogUtil.Logger.Info("DLL Load successful : " + strDLL);
            // The returned Delegate is an instance of the requested type, so the caller's cast to
            // that same delegate type succeeds; the delegate signature must match the native
            // export.
            return Marshal.GetDelegateForFunctionPointer(dllAddress, type);
        }

        //Common function
        static BaseUtilErrorCode GetRainbowDllPath(out string fullPath)
        {
            // fullPath is set to empty first so that every early return leaves the out parameter
            // defined.
            string strFullPath = string.Empty;           
            fullPath = strFullPath;
            // Buffer for GetLongPathName, sized to 255 characters; its Capacity is passed as the
            // buffer length.
            StringBuilder fullLongPath = new StringBuilder(255);
            // A null value name reads the key's default value. A missing value yields string.Empty
            // and a missing key yields null, and the IsNullOrEmpty test below covers both cases.
            string strRegPath = (string)Registry.GetValue(REG_LOCAL_MACHINE_ROOT + REG_BASEUTIL_DLL_PATH_REG, null, string.Empty);
            if (string.IsNullOrEmpty(strRegPath))
            {
                LogUtil.Logger.Info("BaseUtillity registry path is not found or empty in registry");
                return BaseUtilErrorCode.REGISTRY_PATH_NOT_FOUND;
            }
            // GetLongPathName expands short 8.3 path components into their long form. It returns 0
            // on failure, and the registry string is then copied in unchanged so a path is still
            // available.
            if (NativeMethods.GetLongPathName(strRegPath, fullLongPath, fullLongPath.Capacity) == 0)
                fullLongPath.Insert(0, strRegPath);

            strFullPath = fullLongPath.ToString();
            fullPath = strFullPath;

            // Checking existence here lets callers report DLL_NOT_FOUND separately from a load
            // failure inside GetBaseUtilityAPIAddress.
            if (!File.Exists(fullPath))
            {
                LogUtil.Logger.Info("No Base Utility DLL present, Please check Base Utility driver installed.");
                return BaseUtilErrorCode.DLL_NOT_FOUND;
            }
            return BaseUtilErrorCode.SUCCESS;
        }

        /// <summary>
        /// Logs the code with the calling method's name and returns it unchanged, so wrappers can
        /// write return ReturnAndAddLog(...) on each exit path and every outcome, including
        /// SUCCESS, gets logged.
        /// </summary>
        static BaseUtilErrorCode ReturnAndAddLog(BaseUtilErrorCode Error, string funName)
        {
            LogUtil.Logger.Info("BaseUtillityInterface -- " + funName + " Returned Error: " + Error.ToString());
            return Error;
        }

        /// <summary>
        /// Turns a null delegate from GetBaseUtilityAPIAddress into DLL_METHOD_NOT_FOUND, which
        /// covers a failed trust check, a failed load and a missing export alike. The log line
        /// names this helper, and the wrapper then logs its own name.
        /// </summary>
        static BaseUtilErrorCode BaseAPIIsNull(object obj)
        {
            if (null == obj)
            {
                return ReturnAndAddLog(BaseUtilErrorCode.DLL_METHOD_NOT_FOUND, "BaseAPIIsNull");
            }

            return BaseUtilErrorCode.SUCCESS;
        }

        /// <summary>
        /// Called after the native function returns: maps true to SUCCESS and false to FAILED, then
        /// unloads the module and clears DLL_HANDLE. As a result, after each completed wrapper call
        /// the next call loads the DLL, and checks its certificate, again.
        /// </summary>
        static BaseUtilErrorCode FreeHandle(bool bAPIRet, string funName)
        {
            BaseUtilErrorCode Error = bAPIRet ? BaseUtilErrorCode.SUCCESS : BaseUtilErrorCode.FAILED;

            if (IntPtr.Zero != DLL_HANDLE)
            {
                NativeMethods.FreeLibrary(DLL_HANDLE);
                LogUtil.Logger.Info("BaseUtillityInterface -- " + funName + " Unloaded BaseUtility DLL");
            }
            // Reset even when nothing was loaded, so the next GetBaseUtilityAPIAddress call starts
            // with a fresh load.
            DLL_HANDLE = IntPtr.Zero;

            return Error;
        }
        #endregion member parameter
        
        #region method LFP interface
        //1 Fn key status
        public delegate bool LFPGETFNSTATE(ref uint pState);
        /// <summary>
        /// Reads the GetFnState value into state. state is passed by reference straight to the
        /// native call, so it keeps the caller's value on any return before the call.
        /// </summary>
        public static BaseUtilErrorCode GetFunctionState(ref uint state)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            // Frame 0 of a new StackTrace is the current method, so funName here is
            // "GetFunctionState"; it tags every log line below.
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                // Marks entry in the log; the matching exit line comes from ReturnAndAddLog.
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                // A null Delegate passes this cast without error and is caught by BaseAPIIsNull in
                // the next step.
                LFPGETFNSTATE proc = (LFPGETFNSTATE)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_GETFNSTATE, typeof(LFPGETFNSTATE));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                bool APIRet = proc(ref state);

                // Logs the value as the DLL returned it, before FreeHandle unloads the module.
                LogUtil.Logger.Info(string.Format("BaseUtilityInterface {0} - {1}", funName, state));

                // Unloads the DLL and maps the native bool; a false return becomes FAILED, while
                // state keeps the value read above.
                Error = FreeHandle(APIRet, funName);
            }
            catch
            {
                // Any exception, from the registry cast, the delegate cast or the native call,
                // becomes DLL_EXCEPTION. FreeHandle is then skipped, so a loaded module stays in
                // DLL_HANDLE until a later completed call or Dispose.
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
        }

        public delegate bool LFPISEXECUTABLE([MarshalAs(UnmanagedType.LPWStr)] string fileName);
        /// <summary>
        /// Passes fileName to IsWindowsExecutable as a UTF-16 LPWStr. The native yes or no comes
        /// back only through the code: true gives SUCCESS and false gives FAILED, so FAILED alone
        /// does not tell a negative answer from a failed call.
        /// </summary>
        public static BaseUtilErrorCode IsExecutable(string fileName)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                // fileName is marshalled on each call; a null fileName reaches the DLL as a null
                // pointer.
                LFPISEXECUTABLE proc = (LFPISEXECUTABLE)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_ISEXECUTABLE, typeof(LFPISEXECUTABLE));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(fileName), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
        }

        public delegate bool LFPGETKBDLAYOUTOPTIONS(ref uint pOptions);
        /// <summary>
        /// Same call sequence as GetFunctionState but without the value log; options receives the
        /// GetKeyboardLayoutOptions result through the by-reference argument.
        /// </summary>
        public static BaseUtilErrorCode GetKeyboardLayoutOptions(ref uint options)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPGETKBDLAYOUTOPTIONS proc = (LFPGETKBDLAYOUTOPTIONS)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_GETKBDLAYOUTOPTIONS, typeof(LFPGETKBDLAYOUTOPTIONS));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(ref options), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
        }

        public delegate bool LFPGETKBDVERSION(ref uint pVersion);
        /// <summary>
        /// Reads the GetKeyboardVersion value into version and logs it as a decimal uint before the
        /// module is unloaded.
        /// </summary>
        public static BaseUtilErrorCode GetKeyboardVersion(ref uint version)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPGETKBDVERSION proc = (LFPGETKBDVERSION)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_GETKBDVERSION, typeof(LFPGETKBDVERSION));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                bool APIRet = proc(ref version);

                LogUtil.Logger.Info(string.Format("BaseUtilityInterface {0} - {1}", funName, version));

                Error = FreeHandle(APIRet, funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
        }

        public delegate bool LFPGETFNASCTRLSTATE(ref uint pState);
        /// <summary>
        /// Reads the GetFnAsCtrlState value into state by reference and logs it; SetFnAsCtrl below
        /// writes the setting and takes its value by value.
        /// </summary>
        public static BaseUtilErrorCode GetFnAsCtrlState(ref uint state)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPGETFNASCTRLSTATE proc = (LFPGETFNASCTRLSTATE)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_GETFNASCTRLSTATE, typeof(LFPGETFNASCTRLSTATE));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                bool APIRet = proc(ref state);

                LogUtil.Logger.Info(string.Format("BaseUtilityInterface {0} - {1}", funName, state));

                Error = FreeHandle(APIRet, funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
        }
        
        public delegate bool LFPSETFNASCTRL(uint pValue);
        /// <summary>
        /// Passes value unchanged to SetFnAsCtrl. No range check is done here, so any uint reaches
        /// the DLL and only its bool result is reported.
        /// </summary>
        public static BaseUtilErrorCode SetFnAsCtrl(uint value)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPSETFNASCTRL proc = (LFPSETFNASCTRL)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_SETFNASCTRL, typeof(LFPSETFNASCTRL));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(value), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);            
        }

        public delegate bool LFPGETFNKEYLOCATION(ref bool bSwapped);
        /// <summary>
        /// The delegate takes a ref bool, which default marshalling passes as a pointer to a 4-byte
        /// Win32 BOOL; bLocation receives the value the DLL writes.
        /// </summary>
        public static BaseUtilErrorCode GetFnKeyLocation(ref bool bLocation)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPGETFNKEYLOCATION proc = (LFPGETFNKEYLOCATION)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_GETFNKEYLOCATION, typeof(LFPGETFNKEYLOCATION));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(ref bLocation), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);

        }

        public delegate bool LFPSETFNKEYLOCATION(bool bSwap, ref bool bReboot);
        /// <summary>
        /// bSwap goes to SetFnKeyLocation by value and bReboot comes back by reference. bReboot
        /// holds whatever the native call left in it, whichever code is returned; on an early
        /// return it keeps the caller's value.
        /// </summary>
        public static BaseUtilErrorCode SetFnKeyLocation(bool bSwap, ref bool bReboot)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPSETFNKEYLOCATION proc = (LFPSETFNKEYLOCATION)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_SETFNKEYLOCATION, typeof(LFPSETFNKEYLOCATION));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(bSwap, ref bReboot), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
        }    

        public delegate bool LFPGETPRIMARYFUNCTION(ref bool bEnable);
        public delegate bool LFPSELECTPRIMARYFUNCTION(bool bEnable, ref bool bReboot);
        /// <summary>
        /// Same shape as SetFnKeyLocation: bEnable is sent by value to SelectPrimaryFunction, and
        /// bReboot is filled in by reference.
        /// </summary>
        public static BaseUtilErrorCode SelectPrimaryFunction(bool bEnable, ref bool bReboot)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPSELECTPRIMARYFUNCTION proc = (LFPSELECTPRIMARYFUNCTION)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_SELECTPRIMARYFUNCTION, typeof(LFPSELECTPRIMARYFUNCTION));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(bEnable, ref bReboot), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
            
        }

        public delegate bool LFPENABLEFNSTICKKEY(bool bEnable);
        /// <summary>
        /// Sends bEnable to EnableFnSticky; the result code carries only the native bool.
        /// </summary>
        public static BaseUtilErrorCode EnableFnSticky(bool bEnable)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPENABLEFNSTICKKEY proc = (LFPENABLEFNSTICKKEY)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_ENABLEFNSTICKKEY, typeof(LFPENABLEFNSTICKKEY));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(bEnable), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
            
        }

        public delegate bool LFPLOCKFNLOCK(bool bLock);
        /// <summary>
        /// Sends bLock to LockFnLock, then unloads the module through FreeHandle like the other
        /// setters.
        /// </summary>
        public static BaseUtilErrorCode LockFnLock(bool bLock)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPLOCKFNLOCK proc = (LFPLOCKFNLOCK)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_LOCKFNLOCK, typeof(LFPLOCKFNLOCK));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(bLock), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
            
        }

        public delegate bool LFPRESTARTMACHINE();
        /// <summary>
        /// Calls the parameterless RestartMachine export. The code reflects only what the export
        /// reports, and FreeHandle still runs if the export returns.
        /// </summary>
        public static BaseUtilErrorCode RestartMachine()
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPRESTARTMACHINE proc = (LFPRESTARTMACHINE)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_RESTARTMACHINE, typeof(LFPRESTARTMACHINE));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
            
        }

        public delegate bool LFPGETSHADOWCONFIG(ref uint pConfig);
        /// <summary>
        /// Reads the GetShadowConfig value into config by reference; no value is logged, only the
        /// result code.
        /// </summary>
        public static BaseUtilErrorCode GetShadowConfig(ref uint config)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPGETSHADOWCONFIG proc = (LFPGETSHADOWCONFIG)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_GETSHADOWCONFIG, typeof(LFPGETSHADOWCONFIG));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(ref config), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);            
        }


        public delegate bool LFPENABLEPASSWORDPRIVACY(bool bWindowsPwd, bool bApplicationPwd);
        /// <summary>
        /// Both flags are sent by value and by position to EnablePasswordPrivacy, so their order
        /// must match the native export's parameter order.
        /// </summary>
        public static BaseUtilErrorCode EnablePasswordPrivacy(bool bWindowsPwd, bool bApplicationPwd)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPENABLEPASSWORDPRIVACY proc = (LFPENABLEPASSWORDPRIVACY)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_ENABLE_PASSWORDPRIVACY, typeof(LFPENABLEPASSWORDPRIVACY));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(bWindowsPwd, bApplicationPwd), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
            
        }

        public delegate bool LFPSETSHADOWLEVEL(uint level);
        /// <summary>
        /// Forwards level to SetShadowLevel without any range check.
        /// </summary>
        public static BaseUtilErrorCode SetShadowLevel(uint level)
        {
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPSETSHADOWLEVEL proc = (LFPSETSHADOWLEVEL)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_SETSHADOWLEVEL, typeof(LFPSETSHADOWLEVEL));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(level), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
            
        }


        #endregion method LFP interface

        #region method VOIP interface
        //VOIP
        public delegate bool LFPCAPABILTIY(ref uint pCapabiltyBit);
        /// <summary>
        /// No wrapper in this class binds these VOIP delegate types; for VOIP the class only
        /// exposes the DLL path through GetVOIPDllPath.
        /// </summary>
        public delegate bool LFPGEVOIPAPPCOUNT(ref uint pCount);
        public delegate bool LFPGEVOIPSUPPORTAPPLIST(ref VoipInfo[] pVOIPSettings);
        public delegate bool LFPGEVOIPVERSION(ref uint pVersion);
        public delegate bool LFPGEVOISELECTEDAPP(ref uint pSelectedApp);
        /// <summary>
        /// Returns the checked DLL path, or string.Empty when the registry value is missing, the
        /// file does not exist or an exception occurs. It never loads the DLL or touches
        /// DLL_HANDLE.
        /// </summary>
        public static string GetVOIPDllPath()
        {
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                BaseUtilErrorCode Error = GetRainbowDllPath(out DLLPath);
                // Only SUCCESS returns the path; any other code falls through to the empty-string
                // return below, so callers test for an empty string rather than an error code.
                if (Error == BaseUtilErrorCode.SUCCESS)
                {
                    return DLLPath;
                }
            }
            catch
            {
                LogUtil.Logger.Info("VOIP interface valicated false ");
                return string.Empty;
            }

            LogUtil.Logger.Info("VOIP interface valicated false ");
            return string.Empty;
        }
        #endregion method VOIP interface

        #region ENETRPRISE
        public delegate bool LFPGETISSUPPROT( ref bool bIsSupport);
        /// <summary>
        /// Sets isSupport to false before anything else, so every early return, and any exception
        /// before the native call, leaves it false.
        /// </summary>
        public static  BaseUtilErrorCode GetIsSupportQuickClean(ref bool isSupport)
        {
            isSupport = false;
            BaseUtilErrorCode Error = BaseUtilErrorCode.SUCCESS;
            string DLLPath = string.Empty;
            string funName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                LogUtil.Logger.Info("=================================== BaseUtillityInterface --" + funName + " Enter ===================================");
                //get the DLL path from reg
                Error = GetRainbowDllPath(out DLLPath);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                LFPGETISSUPPROT proc = (LFPGETISSUPPROT)GetBaseUtilityAPIAddress(DLLPath, BASEUTILAPI_GETISSUPPORT, typeof(LFPGETISSUPPROT));

                Error = BaseAPIIsNull(proc);
                if (Error != BaseUtilErrorCode.SUCCESS)
                {
                    return ReturnAndAddLog(Error, funName);
                }

                //try invoke
                Error = FreeHandle(proc(ref isSupport), funName);
            }
            catch
            {
                Error = BaseUtilErrorCode.DLL_EXCEPTION;
            }

            return ReturnAndAddLog(Error, funName);
        }
        #endregion ENETRPRISE

        #region system function
        /// <summary>
        /// Releases the static handle, so disposing any instance unloads the module for all static
        /// wrappers. After a completed wrapper call DLL_HANDLE is already zero, and this only
        /// repeats the reset.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (IntPtr.Zero != DLL_HANDLE)
                {
                    NativeMethods.FreeLibrary(DLL_HANDLE);
                    LogUtil.Logger.Info("Unloaded BaseUtility DLL");
                }
                DLL_HANDLE = IntPtr.Zero;
            }
            catch (Exception )
            {
                LogUtil.Logger.Info("Exception Thrown : Unloaded BaseUtility DLL - {0}");
            }
        }
        #endregion system function
    }
}
