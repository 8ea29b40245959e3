/*
 * Wraps the native LuminousNB library, declaring each entry point for both x64 and x86 and binding
 * one set by process bitness when the type is initialised. The singleton's constructor registers a
 * callback that turns each native notification into a custom event, and keeps the result of native
 * init in bInit, which gates requestkeeplive. CallMethod sends a method name and parameter text,
 * copies the reply buffer the library hands back, and returns that buffer to the library to free.
 * Native uninit runs from UnInitialize or from the finalizer.
 */
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SmartDisplayAddin.AddinStatusMgrHandlers;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Evritra.VantageService.Utilities.Addin;

namespace SmartDisplayAddin.ContractHandlers
{
    class LuminousNBAgent
    {
        //
        //  native dll method
        //
        private const String NativeDllName64 = @"x64\LuminousNB.dll";
        private const String NativeDllName32 = @"x86\LuminousNB.dll";

        /// <summary>
        /// The x64 and x86 declarations share entry points and signatures and differ only in the
        /// DLL path, which is looked up under the assembly's directory.
        /// </summary>
        [DllImport(NativeDllName64, EntryPoint = "VTPluginInit", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool PluginInit64(DeleCallback cb);

        [DllImport(NativeDllName64, EntryPoint = "VTPluginUnInit", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool PluginUnInit64();

        [DllImport(NativeDllName64, EntryPoint = "VTPluginMethodCall", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int PluginMethodCall64(string method, string in_param,
                ref long data, ref int size);

        [DllImport(NativeDllName64, EntryPoint = "FreeBuffer", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private unsafe static extern void PluginFreeData64(void* buffer);

        [DllImport(NativeDllName32, EntryPoint = "VTPluginInit", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool PluginInit32(DeleCallback cb);

        [DllImport(NativeDllName32, EntryPoint = "VTPluginUnInit", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool PluginUnInit32();

        [DllImport(NativeDllName32, EntryPoint = "VTPluginMethodCall", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int PluginMethodCall32(string method, string in_param,
                ref long data, ref int size);

        [DllImport("x86\\LuminousNB.dll", EntryPoint = "FreeBuffer", CallingConvention = CallingConvention.Cdecl)]	// 释放数据缓冲区内存
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private unsafe static extern void PluginFreeData32(void* buffer);

        /// <summary>
        /// These delegate types match the extern signatures, so one field per entry point can hold
        /// whichever bitness was chosen.
        /// </summary>
        public delegate bool DelPluginInit(DeleCallback cb);
        public delegate bool DelPluginUnInit();
        public delegate int DelPluginMethodCall(string method, string in_param,
            ref long data, ref int size);

        public unsafe delegate void DelFreeData(void* buffer);

        /// <summary>
        /// Chosen once in the static initialiser: a 64-bit process only ever calls the x64 entry
        /// points, and a 32-bit one the x86 ones.
        /// </summary>
        private static readonly DelPluginInit FNPluginInit =
            System.Environment.Is64BitProcess ? (DelPluginInit)PluginInit64 : (DelPluginInit)PluginInit32;

        private static readonly DelPluginUnInit FNPluginUnInit =
            System.Environment.Is64BitProcess ? (DelPluginUnInit)PluginUnInit64 : (DelPluginUnInit)PluginUnInit32;

        private static readonly DelPluginMethodCall FNPluginMethodCall =
            System.Environment.Is64BitProcess ? (DelPluginMethodCall)PluginMethodCall64 : (DelPluginMethodCall)PluginMethodCall32;

        private static readonly unsafe DelFreeData FNFreeData =
            System.Environment.Is64BitProcess ? (DelFreeData)PluginFreeData64 : (DelFreeData)PluginFreeData32;

        /// <summary>
        /// Holding the callback in a static field keeps it reachable for as long as native code
        /// keeps the pointer it was given at init.
        /// </summary>
        private static DeleCallback deleCallbackHand;

        /// <summary>
        /// Lazy&lt;T&gt; runs the private constructor, and with it native init, once, on the first
        /// GetInstance call.
        /// </summary>
        private static readonly Lazy<LuminousNBAgent> _instance = new Lazy<LuminousNBAgent>(() => new LuminousNBAgent());


        //
        //  data structure
        //
        // notify callback 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleCallback(String notify, String data);

        //
        //  function implement
        //
        // parameter: method, json param 
        // return: resource raw json data
        public bool bInit;
        /// <summary>
        /// The native call returns the reply through the two refs: the buffer's address as a long
        /// and its length in bytes.
        /// </summary>
        public unsafe string CallMethod(string method, string param)
        {
            long in_param = 0;
            int param_size = 0;

            // don't check result, to avoid throw exception
            // no need to get result
            FNPluginMethodCall(method, param, ref in_param, ref param_size);

            // copy unmanaged memory to byte array
            IntPtr pBuffer = new IntPtr(in_param);
            // A zero address means there is no reply, so there is nothing to copy or free and the
            // result is the empty string.
            if (pBuffer == IntPtr.Zero)
            {
                return string.Empty;
            }
            System.IO.UnmanagedMemoryStream ms = new System.IO.UnmanagedMemoryStream(
                (byte*)pBuffer.ToPointer(), param_size);
            // The param_size bytes are copied into a managed array before FreeBuffer runs, so the
            // returned string does not depend on native memory.
            byte[] responseBuffer = new byte[param_size];
            ms.Read(responseBuffer, 0, param_size);
            ms.Close();

            // release memory
            FNFreeData(pBuffer.ToPointer());

            // The bytes are decoded with Encoding.Default, the runtime's default encoding, rather
            // than a fixed one.
            return System.Text.Encoding.Default.GetString(responseBuffer);
        }

        public static LuminousNBAgent GetInstance()
        {
            return _instance.Value;
        }

        private LuminousNBAgent()
        {
            Initialize();
        }

        /// <summary>
        /// Runs native uninit when the instance is finalized, in addition to any explicit
        /// UnInitialize call.
        /// </summary>
        ~LuminousNBAgent()
        {
            // unInit component
            FNPluginUnInit();
        }

        /// <summary>
        /// The native notify string becomes the event name, and the data string is passed on
        /// unchanged as EventArgs.
        /// </summary>
        private static void DeleCallbackIMPL(string method, string data)
        {
            EventHelper.FireCustomEvent(new Event
            {
                Name = method,
                EventArgs = data,
            });
        }


        /// <summary>
        /// Returns whether native init succeeded, not the keep-alive result, which is only logged;
        /// keep-alive is requested only when bInit is true.
        /// </summary>
        public bool requestkeeplive()
        {
            if (bInit)
            {
                AddinEnvironment.Setup("SmartDisplayAddin");
                bool ok = AddinEnvironment.RequestKeepAlive();
                LogUtil.Logger.Info("Lighting RequestKeepAlive " + ok.ToString());
            }
            else
            {
                LogUtil.Logger.Info("LuminousNB init fail");
            }

            return bInit;
        }
        /// <summary>
        /// Called from the constructor: it builds the callback, stores it in the static field,
        /// passes it to native init and keeps the result in bInit.
        /// </summary>
        private void Initialize()
        {
            // init luminous component
            //异常: The delegate must have the same number of arguments as the native function，两参数！
            deleCallbackHand = new DeleCallback(DeleCallbackIMPL);
            GC.KeepAlive(deleCallbackHand);//防止垃圾回收
            bInit = FNPluginInit(deleCallbackHand);
            LogUtil.Logger.Info("FNPluginInit end: " + bInit.ToString());
        }
        public void UnInitialize()
        {
            // unInit component
            FNPluginUnInit();
        }
    }
}
