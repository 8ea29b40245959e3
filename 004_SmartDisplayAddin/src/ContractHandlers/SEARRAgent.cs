/*
 * Bridges this add-in to a native adaptive-refresh-rate plugin library through P/Invoke, as a
 * singleton created on first use. Creating the instance registers a managed callback with the
 * library and then sends one "ability" query. Outgoing requests go through SyncSendMsg, which
 * passes an action and a data string to se_plugin_action, decodes the NUL-terminated UTF-8 reply
 * and returns the buffer through se_plugin_delete. Calls from the library arrive at FNSECallBack,
 * are decoded and handed to OnARRdCallback. That method either sends them back to the library as a
 * request or writes them to the log.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text;

using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json.Linq;

namespace SmartDisplayAddin.ContractHandlers
{
    public class SEARRAgent
    {
        /// <summary>
        /// Holds the single instance; GetInstance creates it under the _obj lock.
        /// </summary>
        public static SEARRAgent _instance = null;
        private static readonly object _obj = new object();
        /// <summary>
        /// Static so that the static FNSECallBack, which the library calls with no instance, can
        /// reach the handler; each RegisterSEMessage call replaces it.
        /// </summary>
        private static Func<string, string, string, string> _asyncMsgHandle;
        /// <summary>
        /// Module id passed to se_plugin_init and compared in OnARRdCallback to route callback
        /// messages.
        /// </summary>
        const string PLUGINID = "F2004";
        /// <summary>
        /// Level codes kept as strings, matched against the action text of "LOG" messages in
        /// WriteLog.
        /// </summary>
        private const string _EVRITRA_LOG_LEVEL_ERROR = "1";
        private const string _EVRITRA_LOG_LEVEL_WARNING = "2";
        private const string _EVRITRA_LOG_LEVEL_INFO = "3";
        private const string _EVRITRA_LOG_LEVEL_TRACE = "4";
        private const string _EVRITRA_LOG_LEVEL_DEBUG = "5";

        /// <summary>
        /// Every import below names this library and limits the search to the assembly's directory.
        /// </summary>
        private const string NativeDllName = "x64\\SEAdaptiveRefreshRatePlugin.dll";
        /// <summary>
        /// Callback signature: three NUL-terminated input strings, a response location the managed
        /// side writes to, and its capacity in bytes, which writeString checks before writing.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate int _fnsecallback(
            byte* strmodule/*in*/,
            byte* action/*in*/,
            byte* data /*in*/,
            byte** response/*out*/,
            int repLen/*in out*/);

        [DllImport(NativeDllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern int se_plugin_init(string strmodule, _fnsecallback callback);

        /// <summary>
        /// On return *response may point to a reply buffer from the library, which the caller must
        /// pass to se_plugin_delete after reading it.
        /// </summary>
        [DllImport(NativeDllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        unsafe static extern int se_plugin_action(string action, string data, byte** response);

        [DllImport(NativeDllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern int se_plugin_delete(nint buff);

        [DllImport(NativeDllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern nint se_plugin_new(int length);

        /// <summary>
        /// Keeps the delegate reachable from the singleton, because the library holds only a
        /// function pointer to it, and that pointer breaks if the delegate is collected.
        /// </summary>
        private _fnsecallback fnsecallback;
        /// <summary>
        /// Private, so instances come only from GetInstance; construction performs the whole native
        /// registration.
        /// </summary>
        private SEARRAgent()
        {

            this.RegisterSEMessage(this.OnARRdCallback);
        }

        /// <summary>
        /// The lock makes the null check and the creation one step, so concurrent first callers
        /// cannot both run the constructor and register twice.
        /// </summary>
        public static SEARRAgent GetInstance()
        {
            lock (SEARRAgent._obj)
            {
                if (SEARRAgent._instance == null)
                {
                    SEARRAgent._instance = new SEARRAgent();
                }
                return SEARRAgent._instance;
            }
        }

        //register messages
        unsafe public void RegisterSEMessage(Func<string, string, string, string> callback)
        {
            // Set before se_plugin_init, so callbacks from then on find a handler instead of being
            // skipped by FNSECallBack's null check.
            _asyncMsgHandle = callback;
            fnsecallback = new _fnsecallback(FNSECallBack);
            //set up a plugin!!
            se_plugin_init(PLUGINID, fnsecallback);
            GC.KeepAlive(fnsecallback);
            

            // A null reply pointer means no reply and nothing to free.
            byte* pa_addr = null;
            se_plugin_action("ability", "", &pa_addr);
            var abilitystring = (pa_addr != null) ? readString(pa_addr) : string.Empty;
            if (pa_addr != null)
            {
                se_plugin_delete((nint)pa_addr);
            }
        }

        /// <summary>
        /// Decodes the three inputs as UTF-8, passes them to the handler, turns a null reply into
        /// "" and writes it through writeString. Returns 0 in every case, also when no handler is
        /// set.
        /// </summary>
        public static unsafe int FNSECallBack(byte* strmodule, byte* action, byte* data,byte** response, int repLen)
        {

            if (_asyncMsgHandle != null)
            {
                string moduleId = readString(strmodule);
                string actionName = readString(action);
                string dataText = readString(data);

                var reply = _asyncMsgHandle(moduleId, actionName, dataText);
                reply = (reply == null) ? "" : reply;

                writeString(response, repLen, reply);
            }

            return 0;
        }

        /// <summary>
        /// Routes by module id: F2004 messages are resent through SyncSendMsg and its reply
        /// returned; "LOG" messages use action as level and data as text; any other id gets "".
        /// </summary>
        public string OnARRdCallback(string moduleId, string action, string data)
        {
            string strResponse = string.Empty;
            if (moduleId == PLUGINID)
            {
                strResponse = SyncSendMsg(action, data);
            }
            else if (moduleId == "LOG")
            {
                WriteLog(action, data);
            }
            return strResponse;
        }

        /// <summary>
        /// Blocking request/reply. Null data becomes "", and a null reply pointer yields "".
        /// Otherwise the text is copied out before the buffer is freed, so the returned string
        /// stays valid.
        /// </summary>
        public unsafe string SyncSendMsg(string action, string data = "")
        {
            byte* pa_addr = null;
            if (data == null)
                data = string.Empty;
            se_plugin_action(action, data, &pa_addr);
            string sRepVal = string.Empty;
            if (pa_addr != null)
            {
                sRepVal = readString(pa_addr);
                se_plugin_delete((nint)pa_addr);
            }
            return sRepVal;
        }

        /// <summary>
        /// Level "1" maps to Error, "2" to Warn, "3" to Info, "4" to Trace and "5" to Debug; any
        /// other value, null included, goes to Info.
        /// </summary>
        public void WriteLog(string level,string log) 
        {
            switch (level)
            {
                case (_EVRITRA_LOG_LEVEL_INFO):
                    LogUtil.Logger.Info(log);
                    break;

                case (_EVRITRA_LOG_LEVEL_DEBUG):
                    LogUtil.Logger.Debug(log);
                    break;

                case (_EVRITRA_LOG_LEVEL_WARNING):
                    LogUtil.Logger.Warn(log);
                    break;

                case (_EVRITRA_LOG_LEVEL_TRACE):
                    LogUtil.Logger.Trace(log);
                    break;

                case (_EVRITRA_LOG_LEVEL_ERROR):
                    LogUtil.Logger.Error(log);
                    break;

                default:
                    LogUtil.Logger.Info(log);
                    break;
            }
            return;
        }

        //API interface
        public bool Reset()
        {
            // True only when the reply's error_code is 0; JObject.Parse throws on an empty or
            // non-object reply, so those cases surface as exceptions rather than false.
            bool ret = false;
            JObject jsonObj = JObject.Parse(SyncSendMsg("uninstall_resetsetting", string.Empty));
            if (jsonObj != null)
            {
                ret = (jsonObj["error_code"].Value<int>() == 0);
            }

            return ret;
        }

        public string GetAbility()
        {
            return SyncSendMsg("ability", "");
        }

        public string GetARRState()
        {
            return SyncSendMsg("get_arr", "");
        }

        /// <summary>
        /// strParameter is passed unchanged, so the caller supplies the full JSON body.
        /// </summary>
        public string SetARRState(string strParameter)
        {            
            return SyncSendMsg("set_arr", strParameter);
        }

        /// <summary>
        /// Only set_arr uses data, placing it in a fixed JSON body: data 1 gives
        /// {"F2004":{"F2004":1}}. An unknown action is logged and returns "". The result is logged
        /// in every case.
        /// </summary>
        public string PluginAction(string action, int data) 
        {
            string sRepVal = string.Empty;
            if (action == "ability")
            {
                sRepVal = SyncSendMsg("ability", "");
            }
            else if (action == "get_arr")
            {
                sRepVal = SyncSendMsg("get_arr", "");
            }
            else if (action == "set_arr")
            {
                string sdata = data.ToString();
                string json = "{\"F2004\":{\"F2004\":" + sdata + "}}";
                sRepVal = SyncSendMsg("set_arr", json);
            }
            else if (action == "uninstall_resetting")
            {
                sRepVal = SyncSendMsg("uninstall_resetting", "");
            }
            else
            {
                LogUtil.Logger.Info("wrong action!");
            }
            LogUtil.Logger.Info("=====> action: " + action + "strResponse: " + sRepVal);
            return sRepVal;
        }

        /// <summary>
        /// Counts bytes up to the first 0 and decodes them as UTF-8, e.g. 'o','k',0 gives counter 2
        /// and "ok". A leading 0 returns "" before any copy.
        /// </summary>
        unsafe private static string readString(byte* bp)
        {
            nint p = (nint)bp;
            byte[] buffArr = null;
            byte b = Marshal.ReadByte(p);
            if (b == 0)
                return string.Empty;
            int counter = 0;
            while (*bp != 0)
            {
                counter++;
                ++bp;
            }

            buffArr = new byte[counter];
            Marshal.Copy(p, buffArr, 0, counter);
            return Encoding.UTF8.GetString(buffArr, 0, counter);
        }

        /// <summary>
        /// Writes nothing when bpp is 0, str is null, or the UTF-8 length plus the terminator
        /// exceeds buffLength; "ok" needs 3 bytes, so buffLength 2 writes nothing.
        /// </summary>
        unsafe private static void writeString(byte** bpp, int buffLength, string str)
        {
            if ((nint)bpp == 0) return;
            if (str == null) return;
            byte[] buffArr = Encoding.UTF8.GetBytes(str);
            if (buffLength < buffArr.Length + 1) return;
            byte[] outBuffArr = new byte[buffArr.Length + 1];
            Buffer.BlockCopy(buffArr, 0, outBuffArr, 0, buffArr.Length);
            outBuffArr[buffArr.Length] = 0;
            nint p = (nint)bpp;
            Marshal.Copy(outBuffArr, 0, p, outBuffArr.Length);

            return;
        }

    }
}
