/*
 * Connects the addin to two native plugins through their wrappers. On first access it registers a
 * callback with each plugin and sends each an "init" message. Messages the plugins send back
 * arrive in OnNoiseCancelledCallback. There they are routed by module id to the recording plugin,
 * the noise-cancelling plugin or the earphone agent, or handled here as status JSON or log lines.
 * SyncSendMsg sends outgoing actions to the noise-cancelling plugin only.
 */
using Newtonsoft.Json.Linq;
using SmartNoiseCancelledAddin.ContractHandlers;

namespace SmartNoiseCancelledAddin
{
    public class SENoiseCancelledAgent
    {
        private SENoiseCancelledAgent()
        {
            string ret = string.Empty;
            // Each callback is registered before its "init" message, so a message the plugin sends
            // during init already has a handler.
            SENoiseCancellingWrap.Instance.RegisterSEMessage(OnNoiseCancelledCallback);
            ret = SENoiseCancellingWrap.Instance.SyncSendMsg("init");

            SERecordingWrap.Instance.RegisterSEMessage(OnRecordingCallback);
            ret = SERecordingWrap.Instance.SyncSendMsg("init");
        }

        private static readonly object _obj = new object();
        private const string NCPLUGINID = "F4006";
        private const string REPLUGINID = "F4016";
        private static SENoiseCancelledAgent _instance;
        /// <summary>
        /// The lock makes creation happen once even when first access is concurrent, so each plugin
        /// is registered and initialised a single time.
        /// </summary>
        public static SENoiseCancelledAgent Instance
        {
            get
            {
                lock (_obj)
                {
                    if (_instance == null)
                        _instance = new SENoiseCancelledAgent();
                    return _instance;
                }
            }
        }

        public string SyncSendMsg(string action, string data)
        {
            return SENoiseCancellingWrap.Instance.SyncSendMsg(action, data);
        }

        private static string OnNoiseCancelledCallback(string moduleId, string action, string data)
        {
            string ret = string.Empty;
            // Module ids are compared as exact strings. REPLUGINID and NCPLUGINID equal the
            // ADDINID values the two wrappers pass to se_plugin_init, so each of those ids
            // forwards the message to its own plugin. Unknown ids return an empty reply.
            if (moduleId == REPLUGINID)
            {
                ret = SERecordingWrap.Instance.SyncSendMsg(action, data);
            }
            else if (moduleId == NCPLUGINID)
            {
                ret = SENoiseCancellingWrap.Instance.SyncSendMsg(action, data);
            }
            else if (moduleId == "F5001")
            {
                ret = EarphoneTwsAgent.Instance.SendMsgToPlugin(action, data);
            }
            else if(moduleId == "F0006") 
            {
                Newtonsoft.Json.Linq.JObject json = null;
                try
                {
                    json = Newtonsoft.Json.Linq.JObject.Parse(data);
                }
                catch (System.Exception ex)
                {
                    LogUtil.Logger.Error(ex.Message);
                }
                if(json != null && json.ContainsKey("cmd") && json.ContainsKey("error_code"))
                {
                    var cmd = json["cmd"].Value<string>();
                    var errorCode = json["error_code"].Value<int>();
                    if (cmd == "stop_record_voiceid" && json.ContainsKey("seconds"))
                    {
                        SmartNoiseCancelledAgent.GetInstance().SetWaitHandle(errorCode);
                    }else if(cmd == "notify_ui_refresh")
                    {
                        EventMerge.GetInstance().AddEvent();
                    }
                }
                ret = string.Empty;
            }
            else if(moduleId == "LOG")
            {
                // For "LOG" the action carries the level code and the data carries the text; the
                // plugin gets an empty reply.
                WriteLog(action, data);
            }
            return ret;
        }

        private const string _EVRITRA_LOG_LEVEL_ERROR = "1";
        private const string _EVRITRA_LOG_LEVEL_WARNING = "2";
        private const string _EVRITRA_LOG_LEVEL_INFO = "3";
        private const string _EVRITRA_LOG_LEVEL_TRACE = "4";
        private const string _EVRITRA_LOG_LEVEL_DEBUG = "5";

        /// <summary>
        /// Maps the level strings "1" to "5" to error, warning, info, trace and debug. Any other
        /// string is logged at Info.
        /// </summary>
        private static void WriteLog(string level, string log)
        {
            switch (level)
            {
                case _EVRITRA_LOG_LEVEL_INFO:
                    LogUtil.Logger.Info(log);
                    break;
                case _EVRITRA_LOG_LEVEL_DEBUG:
                    LogUtil.Logger.Debug(log);
                    break;
                case _EVRITRA_LOG_LEVEL_WARNING:
                    LogUtil.Logger.Warn(log);
                    break;
                case _EVRITRA_LOG_LEVEL_TRACE:
                    LogUtil.Logger.Trace(log);
                    break;
                case _EVRITRA_LOG_LEVEL_ERROR:
                    LogUtil.Logger.Error(log);
                    break;
                default:
                    LogUtil.Logger.Info(log);
                    break;
            }
        }

        /// <summary>
        /// This is the handler registered with the recording plugin. It returns an empty reply for
        /// every message, so messages that plugin sends cause no action here.
        /// </summary>
        private static string OnRecordingCallback(string moduleId, string action, string data)
        {
            string ret = string.Empty;
            return ret;
        }
    }
}
