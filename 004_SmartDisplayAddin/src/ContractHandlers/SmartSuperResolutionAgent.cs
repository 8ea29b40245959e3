/*
 * Binds the super-resolution plug-in through static DllImport declarations and exposes it as a
 * lazily created singleton. The library name is relative and searched in the assembly's directory,
 * so the file must sit in the x64 subfolder beside the assembly. Creating the instance runs
 * Initialize once, which registers the data and log callbacks, hooks SmartDispalyResponder's SR
 * logger, then calls InitPlugin. Plug-in callbacks surface as the EventChanged and EventLogChanged
 * events.
 */
using Evritra.VantageService.Utilities;
using System;
using System.Runtime.InteropServices;

namespace SmartDisplayAddin.ContractHandlers
{
    public class SmartSuperResolutionAgent
    {
        //x64
        private const string NativeDllName64 = @"x64\SESuperResolutionPlugin64.dll";

        [DllImport(NativeDllName64, EntryPoint = "InitPlugin")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void InitPlugin64();

        [DllImport(NativeDllName64, EntryPoint = "GetSRState")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int GetSRState64();

        [DllImport(NativeDllName64, EntryPoint = "SetSRState")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void SetSRState64(int mode);

        [DllImport(NativeDllName64, EntryPoint = "GetAbility")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int GetAbility64();

        [DllImport(NativeDllName64, EntryPoint = "RegisterCallback")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void RegisterCallbacks64(DeleCallback callback);

        [DllImport(NativeDllName64, EntryPoint = "SWRegisterLogCallback")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int SWRegisterLogCallback64(DeleLogCallback callback);


        /// <summary>
        /// GetAbility goes through these delegate fields while GetSRState and SetSRState call the
        /// externs directly; both routes end at the same exports.
        /// </summary>
        private static readonly Del_InitPlugin DInitPlugin = InitPlugin64;
        private static readonly Del_SWRegisterCallback DSWRegisterCallback = RegisterCallbacks64;
        private static readonly Del_GetAbility DGetAbility = GetAbility64;
        private static readonly Del_GetSRState DGetSRState = GetSRState64;
        private static readonly DelSWRegisterLogCallback SWRegisterLogCallback = SWRegisterLogCallback64;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleCallback(IntPtr data, Int32 len);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleLogCallback(string log);

        public static event DeleCallback EventChanged = null;
        public static event DeleLogCallback EventLogChanged = null;

        private static readonly Lazy<SmartSuperResolutionAgent> _instance = new Lazy<SmartSuperResolutionAgent>(() => new SmartSuperResolutionAgent());

        /// <summary>
        /// Static fields keep both callback delegates reachable, so the pointers passed to the
        /// plug-in stay valid after Initialize returns.
        /// </summary>
        private static DeleCallback deleCallbackHand;
        private static DeleLogCallback deleLogCallbackHand;

        public delegate void Del_SWRegisterCallback(DeleCallback callback);
        public delegate int DelSWRegisterLogCallback(DeleLogCallback callback);
        public delegate void Del_InitPlugin();
        public delegate int Del_GetAbility();
        public delegate int Del_GetAutoBrigntnessStatus();
        public delegate void Del_SetAutoBrigntnessStatus(int status);
        public delegate int Del_GetSRState();
        public delegate void Del_SetSRState(int status);
        /// <summary>
        /// Lazy creation makes the first GetInstance, whether from a command or from Uninstall, the
        /// call that initializes the plug-in. If that throws, Lazy caches the exception and
        /// rethrows it on later calls.
        /// </summary>
        private SmartSuperResolutionAgent()
        {
            Initialize();
        }

        public static SmartSuperResolutionAgent GetInstance()
        {
            return _instance.Value;
        }

        public int GetAbility()
        {
          
            return DGetAbility();
        }

        /// <summary>
        /// The mode is passed straight through; SmartDispalyResponder sends 1, 2 or 100.
        /// </summary>
        public void SetSRState(int mode)
        {
            SetSRState64(mode);
        }

        public int GetSRState()
        {
            return GetSRState64();
        }

        private static void DeleCallback_IMP(IntPtr data, Int32 len)
        {
            EventChanged?.Invoke(data, len);
        }
        private static void DeleLogCallback_IMP(string wlog)
        {
            EventLogChanged?.Invoke(wlog);
        }
        /// <summary>
        /// Both callbacks and the responder's subscription are registered before InitPlugin, so
        /// events and log lines raised during plug-in initialization are delivered.
        /// </summary>
        private void Initialize()
        {
            deleCallbackHand = new DeleCallback(DeleCallback_IMP);
            GC.KeepAlive(deleCallbackHand);
            DSWRegisterCallback(deleCallbackHand);

            deleLogCallbackHand = new DeleLogCallback(DeleLogCallback_IMP);
            GC.KeepAlive(deleLogCallbackHand);
            SWRegisterLogCallback(deleLogCallbackHand);

            SmartDispalyResponder.InitSREvent();

            DInitPlugin();
        }
    }
}
