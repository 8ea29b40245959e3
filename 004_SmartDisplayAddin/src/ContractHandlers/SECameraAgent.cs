/*
 * Bridges this add-in to a native camera plugin library through P/Invoke, as a singleton created
 * on first use. Construction registers a managed callback with the library and sends an "ability"
 * query. Requests go through SyncSendMsg, which sends an action and data, decodes the
 * NUL-terminated UTF-8 reply and frees the buffer with se_plugin_delete. Calls from the library
 * enter at FNSECallBack, are decoded and routed by OnCameradCallback either back to the library or
 * into the log.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json.Linq;

namespace SmartDisplayAddin.ContractHandlers
{

    public class SECameraAgent
    {
        /// <summary>
        /// Holds the single instance; GetInstance creates it under the _obj lock.
        /// </summary>
        public static SECameraAgent _instance = null;
        private static readonly object _obj = new object();
        /// <summary>
        /// Static because the library calls the static FNSECallBack without an instance; each
        /// RegisterSEMessage call replaces it.
        /// </summary>
        private static Func<string, string, string, string> _asyncMsgHandle;
        /// <summary>
        /// Module id given to se_plugin_init and compared in OnCameradCallback to route incoming
        /// messages.
        /// </summary>
        const string PLUGINID = "F2006";
        /// <summary>
        /// String level codes, compared with the action text of "LOG" messages in WriteLog.
        /// </summary>
        private const string _EVRITRA_LOG_LEVEL_ERROR = "1";
        private const string _EVRITRA_LOG_LEVEL_WARNING = "2";
        private const string _EVRITRA_LOG_LEVEL_INFO = "3";
        private const string _EVRITRA_LOG_LEVEL_TRACE = "4";
        private const string _EVRITRA_LOG_LEVEL_DEBUG = "5";

        /// <summary>
        /// Each import below names this library and searches only the assembly's directory for it.
        /// </summary>
        private const string NativeDllName = "x64\\SECameraPlugin.dll";
        /// <summary>
        /// Callback signature: three NUL-terminated inputs, a response location written by the
        /// managed side, and its capacity in bytes, which writeString checks.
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
        /// May set *response to a reply buffer from the library; callers read it and then free it
        /// with se_plugin_delete.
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
        /// Keeps the delegate reachable from the singleton; the library holds only a function
        /// pointer, and that pointer breaks if the delegate is collected.
        /// </summary>
        private _fnsecallback fnsecallback;
        /// <summary>
        /// Private so GetInstance is the only creator; construction performs the native
        /// registration.
        /// </summary>
        private SECameraAgent()
        {

            this.RegisterSEMessage(this.OnCameradCallback);
        }

        /// <summary>
        /// Check and creation share the lock, so concurrent first callers cannot register the
        /// callback twice.
        /// </summary>
        public static SECameraAgent GetInstance()
        {
            lock (SECameraAgent._obj)
            {
                if (SECameraAgent._instance == null)
                {
                    SECameraAgent._instance = new SECameraAgent();
                }
                return SECameraAgent._instance;
            }
        }

        //register messages
        unsafe public void RegisterSEMessage(Func<string, string, string, string> callback)
        {
            // Assigned before se_plugin_init, so callbacks from then on find a handler and are not
            // skipped by FNSECallBack's null check.
            _asyncMsgHandle = callback;
            fnsecallback = new _fnsecallback(FNSECallBack);
            //set up a plugin!!
            se_plugin_init(PLUGINID, fnsecallback);
            // Holds the delegate alive at least to this point; the field above keeps it reachable
            // afterwards.
            GC.KeepAlive(fnsecallback);


            // The reply is read and freed only when the library returned a non-null pointer.
            byte* pa_addr = null;
            se_plugin_action("ability", "", &pa_addr);
            if (pa_addr != null)
            {
                var abilitystring = readString(pa_addr);
                se_plugin_delete((nint)pa_addr);
            }
        }

        /// <summary>
        /// Decodes the inputs as UTF-8, calls the handler, replaces a null reply with "" and writes
        /// it through writeString; the result is 0 whether or not a handler exists.
        /// </summary>
        public static unsafe int FNSECallBack(byte* strmodule, byte* action, byte* data, byte** response, int repLen)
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
        /// F2006 messages are resent through SyncSendMsg and its reply returned; "LOG" messages
        /// treat action as level and data as text; other ids get "".
        /// </summary>
        public string OnCameradCallback(string moduleId, string action, string data)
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
        /// Null data becomes "" before the call; a null reply pointer yields "". Otherwise the
        /// reply is copied into a managed string before the buffer is freed.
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
        /// "1" maps to Error, "2" to Warn, "3" to Info, "4" to Trace and "5" to Debug; anything
        /// else, including null, goes to Info.
        /// </summary>
        public void WriteLog(string level, string log)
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
            bool ret = false;
            JObject jsonObj = JObject.Parse(SyncSendMsg("uninstall_resetsetting", string.Empty));
            if (jsonObj != null)
            {
                ret = (jsonObj["error_code"].Value<int>() == 0);
            }

            return ret;
        }

        public string GetCameraAbility()
        {
            LogUtil.Logger.Info("GetCameraAbility");
            return SyncSendMsg("ability", "");
        }

        public string GetCameraState()
        {
            LogUtil.Logger.Info("GetCameraState");
            return SyncSendMsg("get_camera_state", "");
        }

        /// <summary>
        /// strParameter is sent as-is, so the caller provides the JSON body.
        /// </summary>
        public string SetGlareState(string strParameter)
        {
            LogUtil.Logger.Info("SetGlareState");
            return SyncSendMsg("set_glare_state", strParameter);
        }

        public string SetAvatarState(string strParameter)
        {
            return SyncSendMsg("set_avatar_state", strParameter);
        }

        /// <summary>
        /// set_glare_state places data into a fixed body: data 1 gives {"F2006":{"F20061":1}}.
        /// Unknown actions are logged and return "", and every call logs the action and the result.
        /// </summary>
        public string PluginAction(string action, int data)
        {
            string sRepVal = string.Empty;
            if (action == "ability")
            {
                sRepVal = SyncSendMsg("ability", "");
            }
            else if (action == "get_camera_state")
            {
                sRepVal = SyncSendMsg("get_camera_state", "");
            }
            else if (action == "set_glare_state")
            {
                string sdata = data.ToString();
                string json = "{\"F2006\":{\"F20061\":" + sdata + "}}";
                sRepVal = SyncSendMsg("set_glare_state", json);
            }
            else if (action == "set_avatar_state")
            {
                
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
        /// Counts bytes to the first 0 and decodes them as UTF-8; 'h','i',0 gives counter 2 and
        /// "hi". A leading 0 returns "" at once.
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
        /// Skips writing when bpp is 0, str is null, or the UTF-8 bytes plus the terminator exceed
        /// buffLength; "hi" needs 3 bytes, so a capacity of 3 fits exactly.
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
