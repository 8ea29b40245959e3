/*
 * Wraps the native Luminous library, whose method call returns a plain int instead of a reply
 * buffer. x64 or x86 entry points are bound by process bitness, and a Lazy singleton's constructor
 * runs native init, with its result discarded; the finalizer runs native uninit. GetLightMode,
 * SetLightMode and GetAbility each send one method name with parameter text and turn the returned
 * int into their result.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;

namespace SmartDisplayAddin.ContractHandlers
{
    class SELuminousAgent
    {
        // 
        // native dll method
        //
        private const string NativeDllName64 = @"x64\Luminous.dll";
        private const string NativeDllName32 = @"x86\Luminous.dll";

        // plugin init
        [DllImport(NativeDllName64, EntryPoint = "PluginInit", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool PluginInit64();

        // plugin unInit
        [DllImport(NativeDllName64, EntryPoint = "PluginUnInit", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool PluginUnInit64();

        // plugin method call
        [DllImport(NativeDllName64, EntryPoint = "PluginMethodCall", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int PluginMethodCall64(
                string method,		// method name
                string in_param);		    // input parameter


        [DllImport(NativeDllName32, EntryPoint = "PluginInit", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool PluginInit32();

        [DllImport(NativeDllName32, EntryPoint = "PluginUnInit", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool PluginUnInit32();

        [DllImport(NativeDllName32, EntryPoint = "PluginMethodCall", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int PluginMethodCall32(
                string method,		// method name
                string in_param);		    // input parameter

        /// <summary>
        /// These delegate types mirror the externs, so one field per entry point can hold whichever
        /// bitness was chosen.
        /// </summary>
        public delegate bool DelPluginInit();
        public delegate bool DelPluginUnInit();
        public delegate int DelPluginMethodCall(string method, string in_param);

        /// <summary>
        /// Bound once at type initialisation from Is64BitProcess.
        /// </summary>
        private static readonly DelPluginInit FNPluginInit =
            System.Environment.Is64BitProcess ? (DelPluginInit)PluginInit64 : (DelPluginInit)PluginInit32;

        private static readonly DelPluginUnInit FNPluginUnInit =
            System.Environment.Is64BitProcess ? (DelPluginUnInit)PluginUnInit64 : (DelPluginUnInit)PluginUnInit32;

        private static readonly DelPluginMethodCall FNPluginMethodCall =
           System.Environment.Is64BitProcess ? (DelPluginMethodCall)PluginMethodCall64 : (DelPluginMethodCall)PluginMethodCall32;

        private static readonly Lazy<SELuminousAgent> _instance = new Lazy<SELuminousAgent>(() => new SELuminousAgent());


        /// <summary>
        /// Sends an empty parameter and returns the native int as the mode, without decoding it.
        /// </summary>
        public int GetLightMode()
        {
            string method = "GetLightMode";
            string clientparam = "";
            int lightMode = FNPluginMethodCall(method, clientparam);

            return lightMode;
        }

        public int SetLightMode(int mode)
        {
            // Built by concatenation, so mode 3 gives {"mode":3}.
            string clientparam = "{\"mode\":" + mode.ToString() + "}";
            string method = "SetLightMode";
            // The native int is returned as is; no success value is checked here.
            int result = FNPluginMethodCall(method, clientparam);

            return result;
        }

        public bool GetAbility()
        {
            string method = "GetAbility";
            string clientparam = "";
            int ability = FNPluginMethodCall(method, clientparam);
            // Only a native result of exactly 1 counts as able; 0, -1 or any other value gives
            // false.
            bool ab = ability == 1;
            return ab;
        }

        /// <summary>
        /// Private, so instances come only from GetInstance; construction runs native init.
        /// </summary>
        private SELuminousAgent()
        {
            Initialize();
        }

        ~SELuminousAgent()
        {
            // unInit component
            FNPluginUnInit();
        }

        // 
        //  Private
        //
        private void Initialize()
        {
            // The bool from native init is not kept, so later method calls go ahead whether or not
            // it succeeded.
            FNPluginInit();
        }

        public static SELuminousAgent GetInstance()
        {
            return _instance.Value;
        }
    }
}
