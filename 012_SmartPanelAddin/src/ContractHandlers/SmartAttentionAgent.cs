/*
 * Connects the attention feature to the native SEAttentionPlugin64.dll through a lazily built
 * singleton. The first SendMsg call runs Initialize under InitLockObject. That stores RecMessage
 * as the message handler, hands FNSECallBack to se_plugin_init and sends an "init" action. After
 * that, GetAttention, SetAttentionStatus, SetAttentionDelay and the session hooks build JSON
 * requests and pass them through SendMsg, which maps them to plugin action names and frees each
 * native reply; the reply is then deserialized into Root. Messages the plugin starts flow the
 * other way, from FNSECallBack into RecMessage, which routes them to the logger or the EventHub.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Microsoft.Win32;

namespace SmartPanelAddin.ContractHandlers
{
    public class SmartAttentionAgent
    {
        private const string PLUGINNAME = "SEAttentionPlugin64.dll";

        /// <summary>
        /// Cdecl must match the plugin's callback convention; a mismatch corrupts the stack when
        /// native code calls back. The reply buffer is repLen bytes long; Mono needs that size to
        /// hand it to managed code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate int _fnsecallback(byte* strmodule, byte* action, byte* data, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] response, int repLen);
        /// <summary>
        /// Holds the callback delegate for as long as the singleton lives, because the plugin calls
        /// it after se_plugin_init has returned. A collected delegate would leave the plugin
        /// holding a dangling function pointer.
        /// </summary>
        private _fnsecallback fnsecallback = null;

        [DllImport(PLUGINNAME, EntryPoint = "se_plugin_init", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int se_plugin_init(string strmodule, _fnsecallback callback);
        /// <summary>
        /// The plugin allocates the reply and writes its address into response; callers read it
        /// with readString and must release it with se_plugin_delete.
        /// </summary>
        [DllImport(PLUGINNAME, EntryPoint = "se_plugin_action", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private unsafe static extern int se_plugin_action(string action, string data, byte** response);
        [DllImport(PLUGINNAME, EntryPoint = "se_plugin_delete", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int se_plugin_delete(IntPtr buff);
        [DllImport(PLUGINNAME, EntryPoint = "se_plugin_new", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr se_plugin_new(int length);

        private const string ADDINID = "F4010";
        /// <summary>
        /// Parent key under HKLM whose SmartAttentionAddin subtree DeleteAttentionRegistry removes.
        /// </summary>
        private const string RegistryPath = @"SOFTWARE\Evritra\VantageService\AddinData";

        /// <summary>
        /// Set once the first SendMsg has run Initialize; it is read and written only under
        /// InitLockObject.
        /// </summary>
        private static bool isInit = false;
        /// <summary>
        /// Guards both singleton creation in Instance and the first-call initialization in SendMsg.
        /// </summary>
        private static readonly object InitLockObject = new object();
        private static SmartAttentionAgent _instance = null;

        private const string ATTENTIONEVENTNAME = "AttentionEvent";
        /// <summary>
        /// Handler for plugin-initiated messages, set by RegisterSEMessage; until it is set,
        /// FNSECallBack drops every message.
        /// </summary>
        private static Func<string, string, string, string> _asyncMsgHandle = null;

        /// <summary>
        /// Reads a NUL-terminated UTF-8 string from native memory; a null pointer or an empty
        /// string comes back as string.Empty without copying.
        /// </summary>
        private static unsafe string readString(byte* bp)
        {
            var p = (IntPtr)bp;
            if (p == IntPtr.Zero || Marshal.ReadByte(p) == 0)
                return string.Empty;

            // Counts bytes up to the terminating NUL, so the bytes 'o', 'k', 0 give length 2 and
            // the NUL is neither copied nor decoded.
            int length = 0;
            for (byte* tmp = (byte*)p.ToPointer(); *tmp != 0; ++tmp)
                ++length;

            byte[] buffer = new byte[length];
            Marshal.Copy(p, buffer, 0, length);

            return System.Text.Encoding.UTF8.GetString(buffer, 0, length);
        }

        /// <summary>
        /// Registers RecMessage as the handler for plugin messages; SendMsg calls this only on its
        /// first use.
        /// </summary>
        public void Initialize()
        {
            RegisterSEMessage(RecMessage);
        }

        /// <summary>
        /// GetAttentionLockObject serializes concurrent calls, so each request runs together with
        /// the deserialization of its own reply.
        /// </summary>
        public string GetAttention()
        {
            PayloadTypes.AttentionResponse resp = new PayloadTypes.AttentionResponse();
            lock (GetAttentionLockObject)
            {
                string instanceSendMsg = Instance.SendMsg(ADDINID, "get_attention", string.Empty);

                // An empty reply deserializes to null and is replaced by an empty Root.
                // Convert.ToInt16 of a null string gives 0, so Delay and Available become 0 and
                // Status stays null.
                Root root = JsonConvert.DeserializeObject<Root>(instanceSendMsg) ?? new Root();
                resp.Status = root.status;
                resp.Delay = Convert.ToInt16(root.delay);
                resp.Available =  Convert.ToInt16(root.available);
            }
            return resp.ToJson();
        }

        /// <summary>
        /// Wraps the payload as a 16-bit status in an AttentionStatusCmd, sends it as SetStatus and
        /// returns only the status field of the reply. A non-numeric payload makes Convert.ToInt16
        /// throw.
        /// </summary>
        public string SetAttentionStatus(string payload)
        {
            PayloadTypes.AttentionStatusResponse response = new PayloadTypes.AttentionStatusResponse();
            PayloadTypes.AttentionStatusCmdCell steps = new PayloadTypes.AttentionStatusCmdCell();
            steps.Status = Convert.ToInt16(payload);
            PayloadTypes.AttentionStatusCmd cmd = new PayloadTypes.AttentionStatusCmd();
            cmd.Steps = steps;
            string requestData = cmd.ToJson();
            
            string instanceSendMsg = Instance.SendMsg(ADDINID, "SetStatus", requestData);
            Root root_ = JsonConvert.DeserializeObject<Root>(instanceSendMsg) ?? new Root();
            response.Status = root_.status;
            return response.ToJson();

        }

        /// <summary>
        /// Follows the same flow as SetAttentionStatus, using an AttentionDelayCmd and the SetDelay
        /// action; the reply's delay string is copied into the response unchanged.
        /// </summary>
        public string SetAttentionDelay(string payload)
        {
            PayloadTypes.AttentionDelayResponse response = new PayloadTypes.AttentionDelayResponse();
            PayloadTypes.AttentionDelayCmdCell steps = new PayloadTypes.AttentionDelayCmdCell();
            steps.Delay = Convert.ToInt16(payload);
            PayloadTypes.AttentionDelayCmd cmd = new PayloadTypes.AttentionDelayCmd();
            cmd.Steps = steps;
            string requestData = cmd.ToJson();

            string instanceSendMsg = Instance.SendMsg(ADDINID, "SetDelay", requestData);
            Root root_ = JsonConvert.DeserializeObject<Root>(instanceSendMsg) ?? new Root();
            response.Delay = root_.delay;
            return response.ToJson();

        }

        #region SmartAttention Plugin(SEAttentionPlugin64.dll) Calling Methods

        /// <summary>
        /// Lazy creation under a lock, so only one instance is ever built.
        /// </summary>
        public static SmartAttentionAgent Instance
        {
            get
            {
                lock (InitLockObject)
                {
                    if (_instance == null)
                        _instance = new SmartAttentionAgent();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Stores the handler before calling se_plugin_init, so any callback that arrives from then
        /// on finds it, and then sends the plugin an "init" action.
        /// </summary>
        public unsafe void RegisterSEMessage(Func<string, string, string, string> callback)
        {
            _asyncMsgHandle = callback;

            fnsecallback = new _fnsecallback(FNSECallBack);
            se_plugin_init(ADDINID, fnsecallback);
            // KeepAlive only guarantees the delegate survives up to this call; the fnsecallback
            // field keeps it reachable afterwards.
            System.GC.KeepAlive(fnsecallback);

            byte* response = null;
            se_plugin_action("init", "init", &response);
            if (response != null)
            {
                // The init reply is read and discarded; only freeing the plugin buffer matters
                // here.
                readString(response);
                se_plugin_delete((IntPtr)response);
            }
        }


        /// <summary>
        /// Returns the plugin's decoded reply, or an empty string for an unknown action or when the
        /// plugin returns no buffer. The caller-facing names SetStatus and SetDelay map to
        /// set_attention_status and set_attention_delay; the other accepted names pass through
        /// unchanged.
        /// </summary>
        public unsafe string SendMsg(string moduleId, string action, string data)
        {
            byte* response = null;
            string ret = string.Empty;

            // Only the one-time initialization is locked, so a second first-time caller waits
            // until Initialize has finished; the plugin action calls below run outside the lock.
            lock (InitLockObject)
            {
                if (!isInit)
                {
                    //for first time call
                    Initialize();
                    isInit = true;
                }
            }

            if (action == "get_attention")
            {
                se_plugin_action("get_attention", data, &response);
                ret = readString(response);
            }
            else if (action == "SetStatus")
            {
                se_plugin_action("set_attention_status", data, &response);
                ret = readString(response);
            }
            else if (action == "SetDelay")
            {
                se_plugin_action("set_attention_delay", data, &response);
                ret = readString(response);
            }
            else if (action == "reg_event")
            {
                se_plugin_action("reg_event", data, &response);
                ret = readString(response);
            }
            else if (action == "session_ac")
            {
                se_plugin_action("session_ac", data, &response);
                ret = readString(response);
            }
            else if (action == "session_dc")
            {
                se_plugin_action("session_dc", data, &response);
                ret = readString(response);
            }
            else
            {
                // An unknown action sends nothing to the plugin, which leaves response null and
                // the return value empty.
                LogUtil.Logger.Info("no valid action");
            }
            // The buffer is freed whenever the plugin returned one, including an empty reply.
            if (response != null)
            {
                se_plugin_delete((IntPtr)response);
            }
            return ret;
        }

        /// <summary>
        /// Native entry point for plugin messages. It decodes module, action and data from UTF-8,
        /// passes them to the stored handler and turns a null result into an empty string. It
        /// returns 0 whether or not a handler is set.
        /// </summary>
        private static unsafe int FNSECallBack(byte* strmodule, byte* action, byte* data, byte[] response, int repLen)
        {
            if (_asyncMsgHandle != null)
            {
                string module = readString(strmodule);
                string act = readString(action);
                string json = readString(data);
                string retstr = _asyncMsgHandle(module, act, json);

                retstr = retstr ?? "";

                response = System.Text.Encoding.UTF8.GetBytes(retstr);
                repLen = response.Length;
            }
            return 0;
        }

        /// <summary>
        /// Actions beginning with LOG are log lines whose action names the level. The attention
        /// event is fired on the EventHub with the raw data as its arguments, and any other action
        /// is ignored. An empty string is returned in every case.
        /// </summary>
        private static string RecMessage(string moduleId, string action, string data)
        {
            if (action.StartsWith("LOG"))
            {
                WriteLog(action, data);
            }
            else if (action == ATTENTIONEVENTNAME)
            {
                var attentionEventStatus = new Evritra.VantageService.Utilities.EventHub.EventArgs.Event() { Name = ATTENTIONEVENTNAME, EventArgs = data };

                LogUtil.Logger.Info(" Fire Custom Event: Name = " + attentionEventStatus.Name + ", EventArgs = " + attentionEventStatus.EventArgs + " ");
                EventHelper.FireCustomEvent(attentionEventStatus);
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps the plugin's level names to logger methods; an unrecognized level such as
        /// "LOG_FATAL" is logged as Info.
        /// </summary>
        private static void WriteLog(string level, string log)
        {
            switch (level)
            {
                case "LOG_INFO":
                    LogUtil.Logger.Info(log);
                    break;
                case "LOG_DEBUG":
                    LogUtil.Logger.Debug(log);
                    break;
                case "LOG_WARNING":
                    LogUtil.Logger.Warn(log);
                    break;
                case "LOG_TRACE":
                    LogUtil.Logger.Trace(log);
                    break;
                case "LOG_ERROR":
                    LogUtil.Logger.Error(log);
                    break;
                default:
                    LogUtil.Logger.Info(log);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Used only by GetAttention and kept separate from InitLockObject.
        /// </summary>
        private static object GetAttentionLockObject = new object();
        private static bool isModeSupportAttention = true;

        /// <summary>
        /// Queries the attention state and discards the result; on a first call this also triggers
        /// plugin initialization through SendMsg.
        /// </summary>
        public void AfterSessionLogon()
        {
            GetAttention();
        }

        /// <summary>
        /// Sends status 1 to the plugin before removing the add-in's registry data.
        /// </summary>
        public void Uninstall()
        {
            SetAttentionStatus("1");
            DeleteAttentionRegistry();
        }

        /// <summary>
        /// Any failure is caught and logged as an error. That includes a missing RegistryPath key,
        /// and a missing SmartAttentionAddin subtree, because DeleteSubKeyTree is told to throw in
        /// that case.
        /// </summary>
        void DeleteAttentionRegistry()
        {
            try
            {
               
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath, true))
                {
                    key.DeleteSubKeyTree(@"SmartAttentionAddin", true);
                    LogUtil.Logger.Info("Delete Registry: SmartAttentionAddin");
                }
                
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("An error occurred when delete a registry key: " + e.Message);
            }
        }

        /// <summary>
        /// Sends reg_event with null data, whatever newValue holds.
        /// </summary>
        public void AfterModeChange(string newValue)
        {
            string requestData = null;
            Instance.SendMsg(ADDINID, "reg_event", requestData);
        }

        /// <summary>
        /// AC mode sends session_ac and DC mode sends session_dc, both with empty data; any other
        /// power mode sends nothing.
        /// </summary>
        public void AfterPowerChange(PowerMode powerMode)
        {
            if (powerMode == PowerMode.ACmode)
            {
                string requestData = string.Empty;
                Instance.SendMsg(ADDINID, "session_ac", requestData);
            }
            if (powerMode == PowerMode.DCmode)
            {
                string requestData = string.Empty;
                Instance.SendMsg(ADDINID, "session_dc", requestData);
            }              
        }
    }

    /// <summary>
    /// Shape of the plugin's JSON replies; every field is a string, and fields missing from a reply
    /// stay null.
    /// </summary>
    public class Root
    {
        public string cmd { get; set; }
        public string status { get; set; }
        public string delay { get; set; }
        public string available { get; set; }
    }
}
