/*
 * Wraps a native overclock plug-in as a singleton, loading it at runtime from an
 * architecture-specific subfolder beside the assembly. Creating the instance runs Initialize once,
 * which checks the file's signature status and loads the library through DllInvoke. It then
 * registers a log callback, hooks SmartDispalyResponder's logger, calls InitPlugin and caches
 * GetAbility. Afterwards each public method resolves its export by name on every call and invokes
 * it through the matching delegate type. Plug-in log text travels through DeleLogCallback_IMP and
 * EventLogChanged to the responder's handler.
 */
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using static System.Net.WebRequestMethods;

namespace SmartDisplayAddin.ContractHandlers
{
    public class SmartOCAgent 
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleCallback(IntPtr data, Int32 len);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleLogCallback(string log);

        public delegate void Del_SWRegisterCallback(DeleCallback callback);
        public delegate int DelSWRegisterLogCallback(DeleLogCallback callback);
        public delegate void Del_InitPlugin();
        public delegate int Del_GetAbility();
        public delegate bool Del_IsXPowerMachine();
        public delegate void Del_OCStatucChange();

        public delegate int Del_GetITSMode();

        public delegate int Del_GetPowerMode();
        public delegate int Del_GetIsSMBMachine();

        public delegate void Del_GetOCParam(ref int gpuOCValue, ref int gpuBaseFre, ref int gpuDefualtValue, ref int gpuMaxOCValue, ref int vramOCValue, ref int vramBaseFre, ref int vramDefualtValue, ref int vramMaxOCValue);
        public delegate void Del_SetOCState(int mode, int gpuOcValue, int vramOcValue);
        public delegate int Del_GetOCState();
        public static event DeleCallback EventChanged = null;
        /// <summary>
        /// Raised from the plug-in's log callback; SmartDispalyResponder.InitGPUOCEvent attaches
        /// the single logging handler.
        /// </summary>
        public static event DeleLogCallback EventLogChanged = null;

        /// <summary>
        /// Ability value read once at the end of Initialize; it stays 0 when initialization stops
        /// at the signature check.
        /// </summary>
        public static int GpuAbility = 0;

        private DllInvoke _dll;
        /// <summary>
        /// Lazy in its default mode runs the factory at most once, even under concurrent
        /// GetInstance calls. If the constructor throws, that exception is cached and rethrown by
        /// every later GetInstance.
        /// </summary>
        private static readonly Lazy<SmartOCAgent> _instance = new Lazy<SmartOCAgent>(() => new SmartOCAgent());
        /// <summary>
        /// The static field keeps the callback delegate reachable, so the function pointer handed
        /// to the plug-in remains valid after Initialize returns.
        /// </summary>
        private static DeleLogCallback deleLogCallbackHand;

        private SmartOCAgent()
        {
            Initialize();
        }

        public static SmartOCAgent GetInstance()
        {
            return _instance.Value;
        }
        
        /// <summary>
        /// Like the other wrappers, resolves the export by name on every call; nothing is cached
        /// between calls.
        /// </summary>
        public int GetAbility()
        {
            var getAbility = (Del_GetAbility)_dll.Invoke("GetAbility", typeof(Del_GetAbility));
            return getAbility();
        }

        public bool IsXPowerMachine()
        {
            var isXPower = (Del_IsXPowerMachine)_dll.Invoke("IsXPowerMachine", typeof(Del_IsXPowerMachine));
            return isXPower();
        }

        public void OCStatucChange()
        {
            var ocstatusChange = (Del_OCStatucChange)_dll.Invoke("OCStatucChange", typeof(Del_OCStatucChange));
            ocstatusChange();
        }

        public int GetITSMode()
        {
            var getITSMode = (Del_GetITSMode)_dll.Invoke("GetITSMode", typeof(Del_GetITSMode));
            return getITSMode();
        }

        public int GetPowerMode()
        {
            var getPowerMode = (Del_GetPowerMode)_dll.Invoke("GetPowerMode", typeof(Del_GetPowerMode));
            return getPowerMode();
        }

        public int GetIsSMBMachine()
        {
            var getIsSMBMachine = (Del_GetIsSMBMachine)_dll.Invoke("GetIsSMBMachine", typeof(Del_GetIsSMBMachine));
            return getIsSMBMachine();
        }
        public void GetOCParam(ref int gpuOCValue, ref int gpuBaseFre, ref int gpuDefualtValue, ref int gpuMaxOCValue, ref int vramOCValue, ref int vramBaseFre, ref int vramDefualtValue, ref int vramMaxOCValue)
        {
            var getOCParam = (Del_GetOCParam)_dll.Invoke("GetOCParam", typeof(Del_GetOCParam));
            getOCParam(ref gpuOCValue, ref gpuBaseFre, ref gpuDefualtValue, ref gpuMaxOCValue, ref vramOCValue, ref vramBaseFre, ref vramDefualtValue,ref vramMaxOCValue);
        }
        
        public void SetOCState(int mode, int gpuOcValue, int vramOcValue)
        {
            var setOCState = (Del_SetOCState)_dll.Invoke("SetOCState", typeof(Del_SetOCState));
            setOCState(mode, gpuOcValue, vramOcValue);
        }

        public int GetOCState()
        {
            var getOCState = (Del_GetOCState)_dll.Invoke("GetOCState", typeof(Del_GetOCState));
            return getOCState();
        }

        /// <summary>
        /// DeleteSubKey throws when the key is missing, still has subkeys or access is denied. Each
        /// case is only logged, so this method always reaches its end log.
        /// </summary>
        public void Uninstall()
        {
            LogUtil.Logger.Info("Uninstall--Uninstall-begin");
            try
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Evritra\SmartDisplayAddin\GPU");
            }
            catch (System.Exception ex)
            {
                LogUtil.Logger.Info("Delete GPU Reg: " + ex.Message);
            }
            LogUtil.Logger.Info("Uninstall--Uninstall-end ");
        }

        private static void DeleCallback_IMP(IntPtr data, Int32 len)
        {
            EventChanged?.Invoke(data, len);
        }
        private static void DeleLogCallback_IMP(string wlog)
        {
            EventLogChanged?.Invoke(wlog);
        }
        private void Initialize()
        {
            // The path is the assembly's directory plus an x64 or arm64 subfolder; any
            // architecture other than X64, x86 included, gets the arm64 file.
            string dllpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (RuntimeInformation.ProcessArchitecture.ToString() == "X64")
            {
                dllpath += @"\x64\SEGPUOCPlugin.dll";
            }
            else
            {
                dllpath += @"\arm64\SEGPUOCPlugin.dll";
            }
            LogUtil.Logger.Info("LoadLibrary SEGPUOCPlugin path: " + dllpath);
            // Only a trusted signature lets the load proceed. On return _dll stays null and every
            // later call throws.
            if (FileValidator.GetTrustStatus(dllpath) != TrustStatus.Trusted)
            {
                LogUtil.Logger.Info("SEGPUOCPlugin.dll is Not Signed");
                return;
            }
            else
            {
                LogUtil.Logger.Info("SEGPUOCPlugin.dll is Signed");
            }
            _dll = new DllInvoke();
            _dll.Init(dllpath);

            // The log callback and the responder's subscription are set up before InitPlugin, so
            // log lines the plug-in emits while initializing already reach the add-in log.
            var SWRegisterLogCallback = (DelSWRegisterLogCallback)_dll.Invoke("SWRegisterLogCallback", typeof(DelSWRegisterLogCallback));
            deleLogCallbackHand = new DeleLogCallback(DeleLogCallback_IMP);
            GC.KeepAlive(deleLogCallbackHand);
            SWRegisterLogCallback(deleLogCallbackHand);
            SmartDispalyResponder.InitGPUOCEvent();

            var initPlugin = (Del_InitPlugin)_dll.Invoke("InitPlugin", typeof(Del_InitPlugin));
            initPlugin();
            // Read right after InitPlugin, so GpuAbility reflects the initialized plug-in.
            var getAbility = (Del_GetAbility)_dll.Invoke("GetAbility", typeof(Del_GetAbility));
            GpuAbility =  getAbility();
        }

        
    }
}
