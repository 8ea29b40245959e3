/*
 * Wraps the native SEAdaptiveDisplay library for adaptive-brightness and color-temperature
 * queries, and forwards its callbacks to a managed event. Every export is imported twice, from the
 * x86 and x64 folders, and a delegate for each is chosen once from Environment.Is64BitProcess when
 * the type initializes. A lazily created singleton runs InitPlugin and then registers the callback
 * in its constructor, so GetInstance is the entry point that makes the library ready. The ability
 * getters call native code only in X64 processes and return 0 everywhere else.
 */
using System;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities;

namespace SmartDisplayAddin.ContractHandlers
{
    public class SmartAutoBrightnessAgent
    {
        /// <summary>
        /// These are relative paths into per-architecture subfolders; the
        /// DefaultDllImportSearchPaths attribute on each import asks the loader to search the
        /// assembly's directory.
        /// </summary>
        private const string NativeDllName86 = "x86\\SEAdaptiveDisplay.dll";
        private const string NativeDllName64 = "x64\\SEAdaptiveDisplay.dll";
        public delegate void Del_InitPlugin();
        /// <summary>
        /// Cdecl matches the native side's calling convention. The pointer and length are handed to
        /// subscribers unchanged.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleCallback(IntPtr data, int len);
        public delegate void Del_SWRegisterCallback(DeleCallback callback);
        public delegate int Del_GetAbility();
        public delegate int Del_GetAutoBrightnessAbility();
        public delegate int Del_GetColorTempAbility();
        public delegate int Del_GetAutoBrigntnessStatus();
        public delegate void Del_SetAutoBrigntnessStatus(int status);
        /// <summary>
        /// Raised from the native callback thread through DeleCallback_IMP; with no subscribers the
        /// data is dropped.
        /// </summary>
        public static event SmartAutoBrightnessAgent.DeleCallback EventChanged = null;

        [DllImport(NativeDllName64, EntryPoint = "InitPlugin", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void InitPlugin64();

        [DllImport(NativeDllName86, EntryPoint = "InitPlugin", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void InitPlugin86();
        [DllImport(NativeDllName64, EntryPoint = "GetAbility", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int GetAbility64();

        [DllImport(NativeDllName86, EntryPoint = "GetAbility", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int GetAbility86();

        [DllImport(NativeDllName64, EntryPoint = "GetAutoBrightnessAbility", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int GetAutoBrightnessAbility64();

        [DllImport(NativeDllName86, EntryPoint = "GetAutoBrightnessAbility", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int GetAutoBrightnessAbility86();

        [DllImport(NativeDllName64, EntryPoint = "GetColorTempAbility", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int GetColorTempAbility64();

        [DllImport(NativeDllName86, EntryPoint = "GetColorTempAbility", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int GetColorTempAbility86();
        [DllImport(NativeDllName64, EntryPoint = "RegisterCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void RegisterCallbacks64(DeleCallback callback);

        [DllImport(NativeDllName86, EntryPoint = "RegisterCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void RegisterCallback86(DeleCallback callback);

        /// <summary>
        /// Chosen once, when the type initializes; a 32-bit process therefore registers through the
        /// x86 DLL.
        /// </summary>
        private static readonly Del_SWRegisterCallback DSWRegisterCallback = Environment.Is64BitProcess ? (Del_SWRegisterCallback)RegisterCallbacks64 : RegisterCallback86;

        private static readonly Del_InitPlugin DInitPlugin = Environment.Is64BitProcess ? (Del_InitPlugin)InitPlugin64 : InitPlugin86;
        private static readonly Del_GetAbility DGetAbility = Environment.Is64BitProcess ? (Del_GetAbility)GetAbility64 : GetAbility86;
        private static readonly Del_GetAutoBrightnessAbility DGetAutoBrightnessAbility = Environment.Is64BitProcess ? (Del_GetAutoBrightnessAbility)GetAutoBrightnessAbility64 : GetAutoBrightnessAbility86;
        private static readonly Del_GetColorTempAbility DGetColorTempAbility = Environment.Is64BitProcess ? (Del_GetColorTempAbility)GetColorTempAbility64 : GetColorTempAbility86;
        /// <summary>
        /// Holding the delegate in a static field keeps it referenced for the life of the type, so
        /// it stays reachable while the native side may still call it.
        /// </summary>
        private static DeleCallback deleCallbackHand;
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the instance only once even on concurrent
        /// first calls, so InitPlugin and callback registration run at most once.
        /// </summary>
        private static readonly Lazy<SmartAutoBrightnessAgent> _instance = new Lazy<SmartAutoBrightnessAgent>(() => { return new SmartAutoBrightnessAgent(); });

        private SmartAutoBrightnessAgent()
        {
            Initialize();
        }

        public static SmartAutoBrightnessAgent GetInstance()
        {
            return _instance.Value;
        }

        public int GetAbility()
        {
            // Any architecture other than X64, including Arm64, gets 0 without a native call; in a
            // 32-bit process the x86 imports are therefore only used for init and callback
            // registration.
            if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
            {
                return DGetAbility();
            }
            else
            {
                return 0;
            }
        }

       public int GetAutoBrightnessAbility()
        {
            if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
            {
                return DGetAutoBrightnessAbility();
            }
            else
            {
                return 0;
            }
        }

        public int GetColorTempAbility()
        {
            if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
            {
                return DGetColorTempAbility();
            }
            else
            {
                return 0;
            }
        }
#region
        /// <summary>
        /// Native entry point for callbacks; it relays the raw buffer pointer and length to
        /// EventChanged subscribers.
        /// </summary>
        static private void DeleCallback_IMP(IntPtr data, int len)
        {
            EventChanged?.Invoke(data, len);
        }
        #endregion
        /// <summary>
        /// The plugin is initialized before the callback is registered, and the delegate is stored
        /// in the static field before its pointer is passed to native code.
        /// </summary>
        private void Initialize()
        {
            DInitPlugin();
            deleCallbackHand = new DeleCallback(DeleCallback_IMP);
            GC.KeepAlive(deleCallbackHand);
            DSWRegisterCallback(deleCallbackHand);
        }
    }
}
