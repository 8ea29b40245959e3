/*
 * Wraps the native SmartFps library and decides at start-up whether the display addin should
 * request keep-alive. Init and two styles of method call are declared for x64 and x86, and one of
 * each is bound by process bitness. The Lazy singleton's constructor does nothing, so Initialize
 * has to be called separately: it runs native init and then reads a registry flag, and a value of
 * 1 requests keep-alive. CallMethod goes through se_plugin_action, which writes its reply into a
 * buffer the caller supplies.
 */
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Addin;
using Microsoft.Win32;
using System;
using System.Text;

namespace SmartDisplayAddin.ContractHandlers
{
    class SmartFpsAgent
    {
        //
        //  native dll method
        //
        private const String NativeDllName64 = @"x64\SmartFps.dll";
        private const String NativeDllName32 = @"x86\SmartFps.dll";

        /// <summary>
        /// Native init, declared for both bitnesses; FNPluginInit below binds one of them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(NativeDllName64, EntryPoint = "LZPluginInit", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        private static extern bool PluginInit64();

        [System.Runtime.InteropServices.DllImport(NativeDllName32, EntryPoint = "LZPluginInit", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        private static extern bool PluginInit32();


        /// <summary>
        /// LZPluginMethodCall returns a reply's address and length through refs, while
        /// se_plugin_action below writes into a StringBuilder the caller provides.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(NativeDllName64, EntryPoint = "LZPluginMethodCall", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        private static extern int LZPluginMethodCall64(string method, string in_param, ref long data, ref int size);

        [System.Runtime.InteropServices.DllImport(NativeDllName32, EntryPoint = "LZPluginMethodCall", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        private static extern int LZPluginMethodCall32(string method, string in_param, ref long data, ref int size);

        [System.Runtime.InteropServices.DllImport(NativeDllName64, EntryPoint = "se_plugin_action", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        private static extern int Se_plugin_action64(string method, string in_param, StringBuilder response);

        [System.Runtime.InteropServices.DllImport(NativeDllName32, EntryPoint = "se_plugin_action", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        private static extern int Se_plugin_action32(string method, string in_param, StringBuilder response);


        // delegate declare
        public delegate bool DelPluginInit();
        public delegate int DelPluginMethodCall(string method, string in_param, ref long data, ref int size);

        public delegate int DelSePluginMethodCall(string method, string in_param, StringBuilder response);


        /// <summary>
        /// All three delegates are fixed at type initialisation from Is64BitProcess.
        /// </summary>
        private static readonly DelPluginInit FNPluginInit = System.Environment.Is64BitProcess ? (DelPluginInit)PluginInit64 : (DelPluginInit)PluginInit32;

        private static readonly DelPluginMethodCall FNPluginMethodCall = System.Environment.Is64BitProcess ? (DelPluginMethodCall)LZPluginMethodCall64 : (DelPluginMethodCall)LZPluginMethodCall32;

        private static readonly DelSePluginMethodCall FSeluginMethodCall = System.Environment.Is64BitProcess ? (DelSePluginMethodCall)Se_plugin_action64 : (DelSePluginMethodCall)Se_plugin_action32;

        /// <summary>
        /// Lazy&lt;T&gt; creates the agent once; since the constructor is empty, GetInstance alone
        /// does not touch native code.
        /// </summary>
        private static readonly Lazy<SmartFpsAgent> _instance= new Lazy<SmartFpsAgent>(() => new SmartFpsAgent());

        public static SmartFpsAgent GetInstance()
        {
            return _instance.Value;
        }

        /// <summary>
        /// Native init runs first and its result is ignored; the keep-alive check runs after it
        /// either way.
        /// </summary>
        public void Initialize()
        {
            FNPluginInit();

            // Registry.GetValue gives null when the key or the value is missing, and keep-alive is
            // then not requested.
            object aiChipStatusState = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\VantageService\AddinData\EvritraGamingAddin\Event\MachineLearning\AIChipChangeEvent", "AIChipStatusState", null);
            // Compared as text: a DWORD 1 or the string "1" both give "1" and request keep-alive,
            // while 0 or any other value skips it.
            if (aiChipStatusState != null && aiChipStatusState.ToString().Equals("1"))
            {
                LogUtil.Logger.Info("smartdisplay registry value ::===== " + aiChipStatusState.ToString());
                AddinEnvironment.Setup("SmartDisplayAddin");
                bool ok = AddinEnvironment.RequestKeepAlive();
                LogUtil.Logger.Info("RequestKeepAlive " + ok.ToString());
            }
        }

        /// <summary>
        /// Public, so instances other than the Lazy singleton can also be made.
        /// </summary>
        public SmartFpsAgent()
        {
        }

        ~SmartFpsAgent()
        {
        }



        //
        //  public function
        //


        public string CallMethod(string method, string param, string response)
        {
           // The plug-in writes its reply into a buffer of 1024 characters that starts with the
           // caller's response; a native error code gives null.
           var reply = new StringBuilder(response, 1024);

            return FSeluginMethodCall(method, param, reply) == 0 ? reply.ToString() : null;
        }
    }
}
