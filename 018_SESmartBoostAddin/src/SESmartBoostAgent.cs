/*
 * Bridges the add-in and the native SmartBoost plugin, and posts a one-time notification to the
 * notification center. On first access, the lazily created singleton registers OnCallback with the
 * wrapper and sends "init". Native callbacks either forward app-list updates to EventMerge, which
 * coalesces them, or route plugin log lines to the add-in logger. AddNotification reads the locale
 * from the device-info contract and picks localized text from config.json or falls back to
 * built-in text. It sends the notification over RPC and records success in a per-user registry
 * flag, so later logons skip it.
 */
using System;
using System.IO;
using System.Reflection;

using Microsoft.Win32;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Path = System.IO.Path;
namespace SESmartBoostAddin
{
    /// <summary>
    /// SmartBoostPlugin Agent
    /// </summary>
    public class SESmartBoostAgent
    {
        private const string NCPLUGINID = "F4006";
        private const string REPLUGINID = "F4016";
        //================================
        // Local Log Level
        private const string _EVRITRA_LOG_LEVEL_ERROR = "1";
        private const string _EVRITRA_LOG_LEVEL_WARNING = "2";
        private const string _EVRITRA_LOG_LEVEL_INFO = "3";
        private const string _EVRITRA_LOG_LEVEL_TRACE = "4";
        private const string _EVRITRA_LOG_LEVEL_DEBUG = "5";

        private static SESmartBoostAgent _instance;

        /// <summary>
        /// The callback is registered before "init" is sent, so any callback the plugin makes from
        /// then on reaches OnCallback; this runs only from Instance, under its lock.
        /// </summary>
        private SESmartBoostAgent()
        {
            //Init Wrapper
            SESmartBoostWrap.Instance.RegisterSEMessage(OnCallback);

            ////Init SmartBoost by invoke init
            SESmartBoostWrap.Instance.SyncSendMsg("init");
        }

        /// <summary>
        /// OnCallback
        /// </summary>
        /// <param name="moduleId">moduleId</param>
        /// <param name="action">action</param>
        /// <param name="data">data</param>
        /// <returns>response</returns>
        private static string OnCallback(string moduleId, string action, string data)
        {
            // The reply written back to the plugin is empty in every branch; the callback is used
            // only for its side effects.
            string response = string.Empty;

            if (moduleId == "F0006")
            {
                // data must be JSON object text, because JObject.Parse throws on anything else and
                // nothing here catches it. Both list keys and the matching action are required
                // before the raw text is queued; the parsed object itself is discarded.
                JObject jo = JObject.Parse(data);
                if (jo != null && jo.ContainsKey("batterylife_app_list") && jo.ContainsKey("performance_app_list"))
                {
                    if (action == "F5016")
                    {
                        // Only the last payload of a burst reaches the registered callback, about
                        // 300 ms after the final one.
                        EventMerge.GetInstance().AddEvent(data);
                    }
                }
                response = string.Empty;

            }
            else if (moduleId == "LOG")
            {
                // For log messages the action carries the level code and data carries the text.
                WriteLog(action, data);
            }

            return response;
        }

        /// <summary>
        /// write log
        /// </summary>
        /// <param name="level">level</param>
        /// <param name="log">log</param>
        private static void WriteLog(string level, string log)
        {
            // Maps the level codes "1" to "5" onto Error, Warn, Info, Trace and Debug; an unknown
            // or empty level is logged at Info, so no line is dropped.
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

        private static string OnRecordingCallback(string moduleId, string action, string data)
        {

            // Ignores its arguments and returns an empty string.
            return string.Empty;
        }

        /// <summary>
        /// SmartBoostAgent instance
        /// </summary>
        public static SESmartBoostAgent Instance
        {
            get
            {
                // The lock ensures that concurrent first accesses create only one agent, so "init"
                // is sent to the plugin only once.
                lock (_obj)
                {
                    if (_instance == null)
                    {
                        _instance = new SESmartBoostAgent();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// SyncSendMsg
        /// </summary>
        /// <param name="action">action</param>
        /// <param name="data">data</param>
        /// <returns>result</returns>
        public string SyncSendMsg(string action, string data)
        {
            return SESmartBoostWrap.Instance.SyncSendMsg(action, data);
        }

        /// <summary>
        /// Check if the notification has been sent.
        /// </summary>
        private static bool CheckNotificationSent()
        {
            // Stays 0 when the key or the value is missing, so the default answer is "not sent".
            int sent = 0;

            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(NotificationSentRegPath))
                {
                    if (key != null)
                    {
                        object value = key.GetValue(NotificationSentKey);
                        // The cast expects a DWORD; a value of another type throws
                        // InvalidCastException, which the catch logs, and the result stays false.
                        if (value != null) sent = (int)value;
                        key.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("get reg value failed:" + e.Message);
            }

            // Only a stored value of exactly 1 counts as sent; 0 or any other number gives false.
            return sent == 1 ? true : false;
        }

        /// <summary>
        /// Set the notify sent flag in registry.
        /// </summary>
        private static void SetNotificationSent()
        {

            try
            {
                // CreateSubKey opens the key or creates it together with any missing parent keys,
                // so the flag can be written on first run.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(NotificationSentRegPath))
                {
                    if (key != null)
                    {
                        // An int argument is stored as a DWORD, which matches the (int) cast in
                        // CheckNotificationSent.
                        key.SetValue(NotificationSentKey, 1);
                        key.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is only logged; with no flag stored, the next logon offers the
                // notification again.
                LogUtil.Logger.Error("set reg value failed:" + e.Message);
            }
        }

#region Notification Definition

        // Notification Definition
        private const string NOTIFICATION_ID        = @"ABC1A4B3-C2E9-4531-BDA2-A65A7682DC2A";
        private const string NOTIFICATION_TITLE     = @"Try the new Smart power !";
        private const string NOTIFICATION_CONTENT   = @"Prioritize performance, battery life, fan speed and quiet operation and your PC is the best one to know you!";
        private const string NOTIFICATION_PROTOCOL  = @"evritra-vantage3:power?smart-power-pro";
        private const string NOTIFICATION_LBUTTON_NAME = @"Try it out";

        /// <summary>
        /// Generate AddNotification payload
        /// </summary>
        /// <returns> AddNotification payload </returns>
        private static string GenerateAddNotificationPayload()
        {
            string sTitle;
            string sContent;
            string sLeftButtonName;
            
            // Get text from config file.
            if (!GetNotificationTextFromConfig(out sTitle, out sContent, out sLeftButtonName))
            {
                // If failed to get text from config, use default text instead.
                LogUtil.Logger.Info("Failed to get notification text from config, use default text instead.");
                // All three defaults replace whatever was read, because the config reader fails if
                // any one text is missing, so a notification never mixes localized and default
                // text.
                sTitle = NOTIFICATION_TITLE;
                sContent = NOTIFICATION_CONTENT;
                sLeftButtonName = NOTIFICATION_LBUTTON_NAME;
            }

            // Generate notification body
            JObject body = new JObject
            {
                ["name"] = JValue.CreateNull(),
                ["type"] = "protocol",
                ["param"] = NOTIFICATION_PROTOCOL,
            };

            // The body and the single button carry the same protocol link, so activating either
            // one triggers the same action.
            JArray buttons = new JArray();

            // Generate button
            JObject button = new JObject
            {
                ["name"] = sLeftButtonName,
                ["type"] = "protocol",
                ["param"] = NOTIFICATION_PROTOCOL
            };

            buttons.Add(button);

            // Generate actions
            JObject actions = new JObject
            {
                ["body"] = body,
                ["buttons"] = buttons
            };

            // Generate notification.
            JObject notification = new JObject
            {
                ["id"] = NOTIFICATION_ID,
                ["title"] = sTitle,
                ["content"] = sContent,
                ["initiative"] = "Parts",
                ["category"] = "ActionTriggered",
                ["actions"] = actions
            };

            // Newtonsoft's ToString gives indented JSON shaped as {id, title, content, initiative,
            // category, actions: {body: {name: null, type, param}, buttons: [{name, type,
            // param}]}}.
            return notification.ToString();
        }

        /// <summary>
        /// Add notification by RPC contract
        /// </summary>
        /// <returns>result</returns>
        public bool AddNotification()
        {
            // Check if the notification has been sent.
            if (CheckNotificationSent())
            {
                // Returns true, so to the caller a skipped notification looks the same as a
                // successful one.
                LogUtil.Logger.Info("The notification has already been sent, skip.");
                return true;
            }

            // Stays false unless the response proves success; the RPC call itself is outside the
            // try, so an exception it throws leaves this method.
            bool notifyResult = false;

            // Create an instance of RpcClient with the target plugin ID
            var rpcClient = new GarneVel.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");

            // Create a request object with contract and command.
            var request = new Evritra.VantageService.Utilities.Contract.Request()
            {
                Contract = "NotificationCenter",
                Command = "Add-Notification",
                Payload = GenerateAddNotificationPayload(),
            };

            LogUtil.Logger.Info($"before exec rpcClient.MakeRequest({request.ToJson()})");

            // Make the request and get response from PC Experience
            string rpcResponse = rpcClient.MakeRequest(
                request.ToJson(),
                null,
                null);

            LogUtil.Logger.Info($"After Send Contract: {request.Contract}, Command: {request.Command}, Payload: {request.Payload},response:{rpcResponse}");

            try
            {
                // Success needs a string errordesc equal to "Succeed" exactly. A missing,
                // non-string or differently worded field counts as failure, and so does a response
                // that is not JSON.
                JObject joMain = JObject.Parse(rpcResponse);
                if (joMain != null && joMain["errordesc"] != null && joMain["errordesc"].Type == JTokenType.String &&
                     joMain["errordesc"].ToString() == "Succeed")
                {
                    notifyResult = true;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"An error occurred while parsing JSON:({e.Message})");
            }

            LogUtil.Logger.Info($"result: {notifyResult}");

            if (notifyResult)
            {
                // Set the notify sent flag in registry.
                LogUtil.Logger.Info("Set notification sent flag in registry.");
                // The flag is written only after confirmed success, so a failed attempt is retried
                // at a later logon.
                SetNotificationSent();
            }

            return notifyResult;
        }

#endregion

#region Notification Config File


        /// <summary>
        /// Get locale.
        /// </summary>
        private static string GetLocale()
        {
            // Any failed step leaves this empty, and callers read an empty string as "no locale".
            string locale = string.Empty;

            // Create an instance of RpcClient with the target plugin ID
            var rpcClient = new GarneVel.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");

            // Create a request object with contract and command.
            var request = new Evritra.VantageService.Utilities.Contract.Request()
            {
                Contract = "VantageService.DeviceInfo",
                Command = "Get-DeviceInfo",
                Payload = "",
            };

            LogUtil.Logger.Info($"before exec rpcClient.MakeRequest({request.ToJson()})");

            // Make the request and get response from PC Experience
            string rpcResponse = rpcClient.MakeRequest(
                request.ToJson(),
                null,
                null);

            LogUtil.Logger.Info($"After Send Contract: {request.Contract}, Command: {request.Command}, Payload: {request.Payload},response:{rpcResponse}");

            try
            {
                // payload and os are each read through ToString and parsed again, which accepts
                // them either as nested objects or as strings holding JSON. Example: an os object
                // with locale "en" yields "en"; a missing payload, os or locale, or a non-string
                // locale, leaves the result empty.
                JObject joMain = JObject.Parse(rpcResponse);
                if (joMain != null && joMain["payload"] != null)
                {
                    JObject joPayload = JObject.Parse(joMain["payload"].ToString());
                    if (joPayload != null && joPayload["os"] != null)
                    {
                        JObject joOs = JObject.Parse(joPayload["os"].ToString());
                        if (joOs != null && joOs["locale"] != null && joOs["locale"].Type == JTokenType.String)
                        {
                            locale = joOs["locale"].ToString();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"An error occurred while parsing JSON:({e.Message})");
            }

            LogUtil.Logger.Info($"Got locale: {locale}");

            return locale;
        }

        private static JObject GetJObjectByFile(string sJsonFile)
        {
            // null is how every failure is reported to the caller.
            JObject jMain = null;

            try
            {
                using (StreamReader file = File.OpenText(sJsonFile))
                {
                    // The cast throws if the file's root is an array or a plain value; the general
                    // catch handles that, so the result is still null.
                    jMain = (JObject)JToken.ReadFrom(new JsonTextReader(file));
                    file.Close();
                }
            }
            catch (FileNotFoundException e)
            {
                // Each failure, whether a missing file, malformed JSON or anything else, is logged
                // at Info and swallowed.
                LogUtil.Logger.Info("File not found: " + e.Message + " ");
            }
            catch (JsonReaderException e)
            {
                LogUtil.Logger.Info("JSON parsing error: " + e.Message + " ");
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("An unexpected error occurred: " + e.Message + " ");
            }

            return jMain;
        }

        /// <summary>
        /// Get notification text from config file, the text varies based on different locale.
        /// </summary>
        ///<param name="sTitle">out notification title string</param>
        ///<param name="sContent">out notification content string</param>
        /// <param name="sLeftButtonName">out notification left button name string</param>
        private static bool GetNotificationTextFromConfig(out string sTitle, out string sContent, out string sLeftButtonName)
        {
            // The out values start empty, so each early return leaves them defined; the caller
            // discards them whenever false comes back.
            sTitle = string.Empty;
            sContent = string.Empty;
            sLeftButtonName = string.Empty;

            string locale = GetLocale();

            // With no locale no config key can be formed, so the file is not read at all.
            if (string.IsNullOrEmpty(locale))
            {
                // If no locale, return false
                LogUtil.Logger.Info("locale is empty.");
                return false;
            }

            // config.json is looked for in this assembly's folder, not in the working directory.
            string strModulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string sJsonFile = strModulePath + "\\" + "config.json";
            JObject joConfig = GetJObjectByFile(sJsonFile);

            if (joConfig == null)
            {
                LogUtil.Logger.Info("objMain is null.");
                return false;
            }

            // Example: locale "en" gives the key Notification_Text_en, whose object must hold
            // Title, Content and LeftButton.
            string sTextKey = "Notification_Text_" + locale;
            JToken tokenText = joConfig.SelectToken(sTextKey);

            if (tokenText != null)
            {
                JToken tokenTitle = tokenText.SelectToken("Title");
                JToken tokenContent = tokenText.SelectToken("Content");
                JToken tokenLBtnName = tokenText.SelectToken("LeftButton");

                if (tokenTitle != null)
                {
                    sTitle = tokenTitle.Value<string>();
                }

                if (tokenContent != null)
                {
                    sContent = tokenContent.Value<string>();
                }

                if (tokenLBtnName != null)
                {
                    sLeftButtonName = tokenLBtnName.Value<string>();
                }
            }
            else
            {
                LogUtil.Logger.Info($"Not found {sTextKey} in config");
                return false;
            }

            // All three texts must be non-empty; one missing or empty entry fails the whole
            // lookup, and the caller then switches every text to its default.
            if (string.IsNullOrEmpty(sTitle) || string.IsNullOrEmpty(sContent) || string.IsNullOrEmpty(sLeftButtonName))
            {
                LogUtil.Logger.Info("Failed to get text due to empty text.");
                return false;
            }
            else
            {
                LogUtil.Logger.Info($"Got Title: {sTitle}, Content: {sContent}, LeftButtonName: {sLeftButtonName} from config");
            }

            return true;
        }
#endregion

        /// <summary>
        /// Per-user registry location of the notification-sent flag, which CheckNotificationSent
        /// reads and SetNotificationSent writes.
        /// </summary>
        private const string NotificationSentRegPath = @"Software\Evritra\VantageService\AddinData\SESmartBoostAddin";
        private const string NotificationSentKey = @"NotificationSent";

        /// <summary>
        /// Guards the lazy creation in Instance.
        /// </summary>
        private static readonly object _obj = new object();

    }
}
