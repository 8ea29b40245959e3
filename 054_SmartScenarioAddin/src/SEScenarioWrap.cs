/*
 * Wraps a native scene plugin DLL through P/Invoke and exposes one shared instance.
 * RegisterSEMessage hands the plugin a callback; when the plugin calls it, FNSECallBack decodes
 * three zero-terminated UTF-8 strings, runs the registered managed handler and copies its answer
 * into the plugin's buffer. SyncSendMsg goes the other way: it sends an action, decodes the
 * plugin-allocated reply and returns that memory to the plugin with se_plugin_delete.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Evritra.VantageService.Utilities.LogUtil;
using SmartScenarioAddin.ContractHandlers;

namespace SmartScenarioAddin
{
    public class SEScenarioWrap
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate System.Int32 _fnsecallback(byte* strmodule, byte* action, byte* data, System.IntPtr response, int repLen);

        const string PLUGINNAME = ".\\plugins\\SEScenePlugin\\SEScenePlugin64.dll";
        /// <summary>
        /// Lazily creates the instance under _obj so concurrent first calls share one object.
        /// </summary>
        public static SEScenarioWrap Instance
        {
            get
            {
                lock (_obj)
                {
                    if (_instance == null)
                    {
                        _instance = new SEScenarioWrap();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// The field keeps the delegate referenced while the instance lives, so the garbage
        /// collector does not reclaim it while native code may still call the pointer passed to
        /// se_plugin_init.
        /// </summary>
        private _fnsecallback fnsecallback = null;

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory),
        DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        unsafe private static extern System.Int32 se_plugin_init(System.String strmodule, _fnsecallback callback);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory),
        DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        unsafe private static extern int se_plugin_action(string action, string data, byte** response);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory),
        DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern System.Int32 se_plugin_delete(IntPtr buff);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory),
        DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern System.IntPtr se_plugin_new(int length);

        const string ADDINID = "F0900";
        /// <summary>
        /// Static, so every instance shares one handler; while it is null the callback returns 0
        /// without touching the reply buffer.
        /// </summary>
        private static System.Func<string, string, string, string> _asyncMsgHandle = null;


        /// <summary>
        /// Counts bytes up to the first zero, copies them and decodes UTF-8; for bytes 'o','k',0
        /// the count is 2 and the result is "ok", and a leading zero returns an empty string.
        /// </summary>
        unsafe private static string readString(byte* bp)
        {
            IntPtr pString = (IntPtr)bp;
            if (Marshal.ReadByte(pString) == 0)
                return string.Empty;

            int len = 0;
            for (byte* s = (byte*)pString.ToPointer(); *s != 0; ++s)
                len++;
            byte[] bt = new byte[len];
            Marshal.Copy(pString, bt, 0, len);

            return Encoding.UTF8.GetString(bt, 0, len);
        }

        unsafe public void RegisterSEMessage(Func<System.String, System.String, System.String, System.String> callback)
        {
             _asyncMsgHandle = callback;

            fnsecallback = FNSECallBack;

            se_plugin_init(ADDINID, fnsecallback);
            GC.KeepAlive(fnsecallback);
        }

        unsafe public string SyncSendMsg(string moduleId, string action, string data = "")
        {
            byte* response = null;
            // The plugin writes a pointer to a buffer it allocated into response; a null pointer
            // yields null and nothing to free.
            se_plugin_action(action, data, &response);
            string repRst = response == null ? null : readString(response);
            if(repRst != null)
            {
                se_plugin_delete((IntPtr)response);
            }
            return repRst;
        }

        unsafe private static System.Int32 FNSECallBack(byte* strmodule, byte* action, byte* data, System.IntPtr response, int repLen)
        {
            if (_asyncMsgHandle != null)
            {
                 string moduleString = readString(strmodule);
                string actionString = readString(action);
                string dataString = readString(data);

                string handleResult = _asyncMsgHandle(moduleString, actionString, dataString);
                handleResult = handleResult ?? string.Empty;

                if (response != IntPtr.Zero && repLen > 0)
                {
                    // Copies as many UTF-8 bytes as fit in repLen, leaving room for a
                    // terminating zero.
                    byte[] resultBytes = Encoding.UTF8.GetBytes(handleResult);
                    // Example: repLen 4 and a 5-byte result copy 3 bytes and put the zero at
                    // offset 3.
                    int count = Math.Min(resultBytes.Length, repLen - 1);
                    Marshal.Copy(resultBytes, 0, response, count);
                    Marshal.WriteByte(response, count, 0);
                }
                repLen = handleResult.Length;
            }
            return 0;
        }

        private static SEScenarioWrap _instance = null;
        private static readonly object _obj = new object();

        public SEScenarioWrap()
        {
            
        }


    }


}
