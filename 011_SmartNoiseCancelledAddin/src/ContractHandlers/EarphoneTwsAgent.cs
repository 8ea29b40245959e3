/*
 * Bridges an earphone plugin, reached through EarphoneTwsWrap, and the host service. Plugin
 * callbacks enter RecMessage and are routed by module and action. Bluetooth, BLE, GATT and toast
 * events reach the internal *EventHandle methods, and most of them forward normalised JSON back to
 * the plugin. A lazily built singleton holds the shared state: the whitelist and ability gates,
 * the machine type, and popup and firmware limits read from config.json. Status queries combine
 * several plugin calls into one reply that carries an update permission and a reason code. Toasts
 * go through the messaging contract, and their dialog ids and timestamps are kept under an HKCU
 * key so later events can dismiss, time out or suppress them.
 */
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.Messaging;
using Evritra.VantageService.Utilities.SerializeUtil;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using Windows.System;

using System.IO.Compression;


namespace SmartNoiseCancelledAddin.ContractHandlers
{
    /// <summary>
    /// A single instance, reached only through Instance, because the constructor is private. Its
    /// gates, machine type and config-derived limits are fixed when it is built, except _isAbility,
    /// which GetEarphoneTWSAbility can refresh.
    /// </summary>
    public class EarphoneTwsAgent
    {
        /// <summary>
        /// Lock object for the lazy singleton in Instance. It is static, so every caller contends
        /// on the same monitor.
        /// </summary>
        private static readonly object _obj = new object();
        private static EarphoneTwsAgent _instance = null;
        /// <summary>
        /// Custom event name used for the GetStatus-shaped payloads that ConnectStatusChangeHandle
        /// fires through EventHelper.
        /// </summary>
        private const string EarphoneTwsEventName = "SmartEngine.EarphoneTWSEvent";
        /// <summary>
        /// Event name for firmware upgrade progress. UpgradePercentHandle fires it with the
        /// plugin's data passed through unchanged.
        /// </summary>
        private const string EarphoneTWSUpgradePercentEventName = "SmartEngine.EarphoneTWSUpgradePercentEvent";
        private const string RegistrPath = @"HKEY_CURRENT_USER\SOFTWARE\Evritra\VantageService\AddinData\SmartNoiseCancellingAddin\EarphoneTWS";

        /// <summary>
        /// Set once in the constructor from the SMBIOS family and never recomputed afterwards.
        /// Together with _isAbility it gates most handlers, which return early when either flag is
        /// false.
        /// </summary>
        private bool _isInWhiteList;
        /// <summary>
        /// Ability flag reported by the plugin, where only an ability value of 1 counts. Only the
        /// constructor and GetEarphoneTWSAbility assign it.
        /// </summary>
        private bool _isAbility;

        /// <summary>
        /// Turns true when config.json's UseQaEnvironment value is greater than zero.
        /// GetUseQaEnvironment reports it to the plugin as "1" or "0".
        /// </summary>
        private bool _UseQaEnvironment = false;

        /// <summary>
        /// Raw SMBIOS family string captured by IsInWhiteList. IsPidAndFamilyNameAllowRun
        /// lowercases it on each use, so it must be set before any advertisement is checked.
        /// </summary>
        private string _familyName;

        /// <summary>
        /// Maps a product id to the family-prefix set that may run it. It holds the same set
        /// objects as _includeFamily and _includeFamilySMB, not copies.
        /// </summary>
        private Dictionary<string, HashSet<string>> _productId2FamilySet;


        /// <summary>
        /// Auto-reset event, so one Set releases exactly one waiter in Connect. A Set that arrives
        /// with no waiter stays signalled until the next Connect call clears it.
        /// </summary>
        private AutoResetEvent _connectEndEvent = new AutoResetEvent(false);
        /// <summary>
        /// Exposes the same AutoResetEvent, so Connect can reset it and wait on it while
        /// ConnectEndHandle sets it.
        /// </summary>
        public AutoResetEvent ConnectEndEventSignal
        {
            get { return _connectEndEvent; }
        }

        /// <summary>
        /// Consumer family prefixes from config.json's includeFamilyConsumer array. They are
        /// matched with StartsWith against a lowercased family name, so an entry containing
        /// uppercase letters never matches.
        /// </summary>
        private HashSet<string> _includeFamily = new HashSet<string>();
        //key is ProductId
        private Dictionary<string, string> _productId2Model = new Dictionary<string, string>()
        {
            { "A07C", "Evritra TWS YOGA PC Edition" },
            { "A089", "Evritra TWS Earbuds (X9 Edition)" },
        };
        /// <summary>
        /// Vendor ids accepted from BLE advertisements. Together with the product-id keys of
        /// _productId2Model it filters BleAdvertisementEventHandle, and both lookups are exact,
        /// case-sensitive string matches.
        /// </summary>
        private HashSet<string> _vendorIdSet = new HashSet<string>()
        {
            { "17EF" },
        };

        /// <summary>
        /// SMB family prefixes from includeFamilySMB. Unlike the consumer list, a prefix match
        /// alone is enough to put the PC on the whitelist.
        /// </summary>
        private HashSet<string> _includeFamilySMB = new HashSet<string>();
        /// <summary>
        /// Toast ids for the first-connect and connected popups, one of each per machine type.
        /// GetToastPopupWndType and MessagingNotificationEventHandle compare incoming ids against
        /// these four constants.
        /// </summary>
        private const string _firstConnectPopupToastId_SMB = "92C804A9-6667-4272-B09B-3AC6206F6848";
        private const string _firstConnectPopupToastId_CONSUMER = "CD77A892-8BDE-41FD-AB20-4220C3550536";
        private const string _connectedPopupToastId_SMB = "D393823A-C9E9-4988-BF72-091B1E1AF966";
        private const string _connectedPopupToastId_CONSUMER = "B67A26EE-C7EC-46B8-BABA-D3BD62021BCB";

        /// <summary>
        /// HKCU subkey that holds the toast dialog ids, the connect start time, the hide-for-today
        /// stamp and prevUpdResult. SetRegValue only opens this key, so writes fail unless the key
        /// already exists.
        /// </summary>
        private const string _keyEarphoneTWS = @"Software\Evritra\VantageService\AddinData\SmartNoiseCancellingAddin\EarphoneTWS";

        /// <summary>
        /// Capability key that InitSmartShareRegistry creates when it is missing, before writing
        /// its value.
        /// </summary>
        private const string _keySmartShare = @"Software\Evritra\VantageService\Routes\Capability\smartshare";
        /// <summary>
        /// A value of 1 selects the Trigger-Message path, which tracks dialog ids in the registry.
        /// Any other value queues the toast on a background thread with no dialog tracking.
        /// </summary>
        private int _enableToastPopupWndOpt = 1;
        /// <summary>
        /// Window in seconds, counted from the recorded Bluetooth connect start, during which a
        /// connected toast may still appear.
        /// </summary>
        private long _BT2BleConnectedMaxAllowSeconds = 30;
        /// <summary>
        /// Shortest time in seconds that a connected toast stays up before the timer dismisses it.
        /// </summary>
        private long _NormalConnectedMinDisplaySeconds = 5;
        /// <summary>
        /// Static one-shot timer reused across popups. It is created on first use and re-armed with
        /// a new interval on later uses.
        /// </summary>
        private static System.Timers.Timer _connectedToastWndDisplayTimer;
        /// <summary>
        /// When 1, a BLE drop (connect_status 1) re-records the connect start time, so a later BLE
        /// reconnect can show the connected toast again.
        /// </summary>
        private int _popupAfterBleReconnect = 0;

        /// <summary>
        /// When 1, GetStatus forces allowUpdate to 0 with reason 7, whatever the device state.
        /// </summary>
        private int _twsFwUpdRemoveFromShelf = 0;

        /// <summary>
        /// Static flag set to true on connect_status 2 and to false on 1. While it is true,
        /// StartBleScan sends nothing.
        /// </summary>
        private static bool bleConnected = false;

        /// <summary>
        /// Firmware update limits that GetTwsFirmwareUpdParam returns to the plugin.
        /// InitTwsFirmwareUpdParam writes the same defaults again before it applies any config
        /// values.
        /// </summary>
        private int _GetUDSServerFWVersionMaxTime = 6;//second
        private int _FwDownloadMaxTime = 240;//second
        private int _FwInstallMaxTime = 120;//second
        private int _FwDownloadUpdPercentInterval = 1000;//ms
        private int _FwUpgradeUpdPercentInterval = 1000;//ms

        /// <summary>
        /// IsInWhiteList overwrites this with CONSUMER, SMB or an empty string. With the empty
        /// value, GetJObjectByCmdAndMachineType finds no toast entry, and the popup and firmware
        /// sections fall back to the consumer labels.
        /// </summary>
        private string _machineType = "CONSUMER";
        /// <summary>
        /// The order of these steps matters. The family sets must be filled before IsInWhiteList
        /// reads them, and IsInWhiteList must set _machineType before the popup and firmware
        /// sections are chosen by it. A missing or unreadable config.json leaves the sets empty, so
        /// the PC is not whitelisted. IsAbility parses the plugin's reply with JObject.Parse, so a
        /// reply that is not JSON throws out of the constructor.
        /// </summary>
        private EarphoneTwsAgent()
        {
            LogUtil.Logger.Info("EarphoneTwsAgent Constructor");
            EarphoneTwsWrap.Instance.RegisterSEMessage(RecMessage);

            // Must run before IsInWhiteList, which matches the family name against these sets.
            InitIncludeFamilySet();

            _isAbility = IsAbility();

            // Also sets _familyName and _machineType, which the later Init calls and the
            // advertisement filter depend on.
            _isInWhiteList = IsInWhiteList();
            LogUtil.Logger.Info($"_isAbility: {_isAbility},  _isInWhiteList: {_isInWhiteList}");

            if (_isInWhiteList && _isAbility)
            {
                FixConnectStatus();
            }
            
            // Binds the product ids to the family sets. Until this runs,
            // IsPidAndFamilyNameAllowRun has no map to look in.
            InitProductIdToFamilySet();

            // Reads the section chosen by _machineType; an empty machine type falls back to the
            // consumer section.
            InitToastPopupWndOptParam();

            InitTwsFirmwareUpdParam();

            // Writes SmartShare as "0" under the capability key on every start-up.
            InitSmartShareRegistry();

        }

        /// <summary>
        /// Lazily created under _obj, so concurrent first callers build only one instance. If the
        /// constructor throws, _instance stays null and the next access tries again.
        /// </summary>
        public static EarphoneTwsAgent Instance
        {
            get
            {
                lock (_obj)
                {
                    if (_instance == null)
                    {
                        _instance = new EarphoneTwsAgent();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Maps the plugin's level names to logger calls. Any unrecognised level, including null,
        /// is logged at Info.
        /// </summary>
        static void WriteLog(string level, string log)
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

        /// <summary>
        /// Single entry point for plugin callbacks, dispatched first by moduleId and then by
        /// action. Only the F0800 parse and parameter actions produce a return value. Every other
        /// path, and any unknown module or action, returns an empty string. Most handlers run
        /// through Instance, so a callback can create the singleton if it does not exist yet.
        /// </summary>
        private static string RecMessage(string moduleId, string action, string data)
        {
            string strResult = string.Empty;
            // LOG messages carry the level name in action and the text in data.
            if (moduleId == "LOG")
            {
                WriteLog(action, data);
            }
            else if (moduleId == "F0006")//call by smartengin plugin
            {
                if (action == "get_tws_connect")
                {
                    // The same handler also serves ReconnectAfterBleAddrChange from the Addin
                    // module, so both payloads must share the get_tws_connect shape.
                    Instance.ConnectStatusChangeHandle(data);
                }
                else if (action == "F5001")// anc status change in F5001
                {
                    Instance.AncStatusChangeHandle(data);
                }
                else if (action == "start_blescan_onlybledisconnect")
                {
                    // Static call that does not touch Instance. It asks the BLE monitor to scan
                    // with no payload and does not check bleConnected.
                    StartBleScanWithoutPayload();
                }
                else if (action == "ToggleBleScan")
                {
                    Instance.ToggleBleScan(data);
                }
                else if (action == "UpgradePercent")
                {
                    Instance.UpgradePercentHandle(data);
                }else if (action == "ResetBleScan")
                {
                    Instance.ResetBleScan(data);
                }
                else if (action == "evritra-vantage3")
                {
                    // Launches a URI built from the plugin's cmd; see GarneVel3Handle.
                    Instance.GarneVel3Handle(data);
                }
            }
            else if (moduleId == "F0800")//call by smartengin plugin
            {
                if (action == "msg_popup")
                {
                    Instance.MsgPopupHandle(data);
                }
                else if (action == "parse_tws_fw_version")
                {
                    // The parse_tws_fw actions take firmware metadata JSON from the plugin and
                    // return one field as a string, or an empty string when parsing fails.
                    strResult = Instance.GetFwVersionFromJsonStr(data);
                }
                else if (action == "parse_tws_fw_downloadurl")
                {
                    strResult = Instance.GetDownloadUriFromJsonStr(data);
                }
                else if (action == "parse_tws_fw_filesize")
                {
                    strResult = Instance.GetFwFileSizeFromJsonStr(data);
                }
                else if (action == "parse_tws_fw_UseQaEnvironment")
                {
                    // The data argument is ignored here; the answer comes from config.json or the
                    // whitelist check.
                    strResult = Instance.GetUseQaEnvironment(data);
                }
                else if (action == "parse_tws_fw_softwaretype")
                {
                    strResult = Instance.GetSoftwareType(data);
                }
                else if (action == "parse_tws_fw_sha256")
                {
                    strResult = Instance.GetFileSha256FromJson(data);
                }
                else if (action == "GetTwsFirmwareUpdParam")
                {
                    strResult = Instance.GetTwsFirmwareUpdParam(data);
                }
                else if (action == "ExtractZipFile")
                {
                    // Here data is a zip file path; the reply is "0" on success and "-1" on
                    // failure.
                    strResult = Instance.ExtractZipFile(data);
                }
            }
            else if (moduleId == "Addin")
            {
                // ConnectEnd releases a Connect call that is waiting on ConnectEndEventSignal.
                if (action == "ConnectEnd")
                {
                    Instance.ConnectEndHandle(data);
                }
                else if (action == "ReconnectAfterBleAddrChange")
                {
                    Instance.ReconnectAfterBleAddrChangeHandle(data);
                }
            }

            return strResult;
        }

        /// <summary>
        /// Expects JSON with "status" as "1" (start) or "0" (stop). A missing status falls through
        /// to the unknown branch. Malformed JSON throws; the plugin callback logs it.
        /// </summary>
        private void ToggleBleScan(string data)
        {
            // The status values are compared as strings, so a numeric JSON 1 is read through
            // Value<string>() as "1" and still starts the scan.
            LogUtil.Logger.Info("Enter ToggleBleScan(" + data + ")....");
            JObject jsonObject = JObject.Parse(data);
           
            string status = "";


            if (jsonObject.SelectToken("status") != null)
            {
                status = jsonObject.SelectToken("status").Value<string>();
            }
            if (status == "1")
            {
                LogUtil.Logger.Info("Before exec  StartBleScan_New1....");
                StartBleScanWithoutPayload();
            }
            else if (status == "0")
            {
                LogUtil.Logger.Info("Before exec  StopBleScan_New1....");
                StopBleScanWithoutPayload();
            }
            else
            {
                LogUtil.Logger.Info("Unknown status is:" + status);
            }
            LogUtil.Logger.Info("Exit ToggleBleScan(" + status + ")....");
        }
        
        /// <summary>
        /// Sends ResetBleScan to the BLE monitor contract with a null payload. The incoming data
        /// and the response are only logged; the response is not checked.
        /// </summary>
        private void ResetBleScan(string data)
        {
            LogUtil.Logger.Info("Enter ResetBleScan(" + data + ")....");
            var rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Request
            {
                Contract = "Vantage.BleDeviceMonitor",
                Command = "ResetBleScan",
                Payload = null,
            };

            var response = rpcClient.MakeRequest(request.ToJson());
            LogUtil.Logger.Info("Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + response);

            LogUtil.Logger.Info("Exit ResetBleScan()....");
        }

        /// <summary>
        /// Decides whitelist membership and machine type from the lowercased SMBIOS family.
        /// Consumer prefixes also need the generation check in IsFamilyNameMatchX80AndLater and are
        /// tried before SMB, while SMB needs only a prefix. _machineType is cleared first, so a PC
        /// that matches neither list ends with an empty machine type.
        /// </summary>
        private bool IsInWhiteList()
        {
            var smbios = Device.Smbios;
            _familyName = smbios.Family.ToString();
            string strFamilyName = smbios.Family.ToString().ToLower();
            _machineType = "";
            if (IsFamilyNameMatchX80AndLater(strFamilyName))
            {
                LogUtil.Logger.Info("Device Family : " + strFamilyName + ", In the whitelist,x80 or above.");
                _machineType = "CONSUMER";
                return true;
            }
            else
            {
                foreach (var item in _includeFamilySMB)
                {
                    if (strFamilyName.StartsWith(item))
                    {
                        LogUtil.Logger.Info("Device Family : " + strFamilyName + ", In the whitelistSMB.");
                        _machineType = "SMB";
                        return true;
                    }
                }
                LogUtil.Logger.Info("Device Family : " + strFamilyName + ", Not on the whitelist.");
            }
            return false;
        }
        

        /// <summary>
        /// Asks the plugin synchronously for its ability, and only an ability value of 1 counts. A
        /// missing field gives false, and a reply that is not JSON makes JObject.Parse throw.
        /// </summary>
        private bool IsAbility()
        {
            JObject jsonObject = JObject.Parse(EarphoneTwsWrap.Instance.SyncSendMsg("ability", ""));
            int ability = 0;
            if (jsonObject.SelectToken("ability") != null)
            {
                ability = jsonObject.SelectToken("ability").Value<int>();
            }

            return ability == 1 ? true : false;
        }

        private void FixConnectStatus()
        {
        }

        private void AncStatusChangeHandle(string data)
        {
        }
        /// <summary>
        /// Passes the payload on to ConnectStatusChangeHandle, so it is handled like a
        /// get_tws_connect callback.
        /// </summary>
        private void ReconnectAfterBleAddrChangeHandle(string data)
        {
            LogUtil.Logger.Info("ReconnectAfterBleAddrChangeHandle...");
            ClearCoreAddinBleDeviceMonitor();
            ConnectStatusChangeHandle(data);
        }

        private void ClearCoreAddinBleDeviceMonitor()
        {
        }

        /// <summary>
        /// Called for the Addin ConnectEnd message, and status is only logged. Setting the
        /// auto-reset event releases at most one waiting Connect call.
        /// </summary>
        private void ConnectEndHandle(string status)
        {
            LogUtil.Logger.Info("[ConnectEndHandle]  Status of the connection by popup:  " + status + ".   Set ConnectEndEventSignal");
            Instance.ConnectEndEventSignal.Set();
        }

        /// <summary>
        /// Drops popup requests on machines that are not whitelisted or lack the ability. Otherwise
        /// the data goes to GenericToastPopup unchanged.
        /// </summary>
        private void MsgPopupHandle(string data)
        {
            if (_isInWhiteList == false || _isAbility == false)
            {
                return;
            }

            GenericToastPopup(data);

        }

        private void BatteryChangeHandle(string data)
        {
            JObject sendData = new JObject();
            sendData["cmd"] = "GetStatus";
            sendData["error_code"] = 0;
            JObject jsonObject = JObject.Parse(data);

            var token = jsonObject.SelectToken("bt_addr");
            if (token != null)
            {
                sendData["bt_addr"] = token.Value<string>();
            }
            else
            {
                sendData["bt_addr"] = "";
            }

            sendData["battery_left"] = 0;
            sendData["battery_right"] = 0;
            sendData["battery_case"] = 0;

            var tokenBattery = jsonObject.SelectToken("battery");
            if (tokenBattery != null)
            {
                var tokenleft = tokenBattery.SelectToken("left");
                var tokenright = tokenBattery.SelectToken("right");
                var tokencase = tokenBattery.SelectToken("case");
                if (tokenleft != null)
                {
                    sendData["battery_left"] = tokenleft.Value<int>();
                }

                if (tokenright != null)
                {
                    sendData["battery_right"] = tokenright.Value<int>();
                }

                if (tokencase != null)
                {
                    sendData["battery_case"] = tokencase.Value<int>();
                }
            }

            Event eventToFire = new Event()
            {
                Name = EarphoneTwsEventName,
                EventArgs = sendData.ToString()
            };

            LogUtil.Logger.Info("Fire Custom Event: Name = " + eventToFire.Name + ", EventArgs = " + eventToFire.EventArgs);
            EventHelper.FireCustomEvent(eventToFire);

        }

        /// <summary>
        /// Turns a connection report from the plugin into a GetStatus-shaped JSON event.
        /// connect_status 2 marks BLE as connected, stops the scan, requests keep-alive and then
        /// queries settings, battery and firmware. A value of 1 marks BLE as disconnected and
        /// cancels keep-alive only when connect_status_bt is 0. Other values send only the basic
        /// fields. Missing fields default to 0 or an empty string, and data that is not JSON
        /// throws.
        /// </summary>
        private void ConnectStatusChangeHandle(string data)
        {
            LogUtil.Logger.Info("[ConnectStatusChangeHandle] data is:" + data);

            JObject sendData = new JObject();
            sendData["cmd"] = "GetStatus";
            sendData["error_code"] = 0;
            // prevUpdResult comes from the registry and is 0 when the value is missing or cannot
            // be parsed.
            long prevUpdResult = GetPrevUpdResultFromReg();
            sendData["prevUpdResult"] = prevUpdResult;


            JObject jsonObject = JObject.Parse(data);

            string bt_addr = "";
            if (jsonObject.SelectToken("bt_addr") != null)
            {
                bt_addr = jsonObject.SelectToken("bt_addr").Value<string>();
            }

            sendData["bt_addr"] = bt_addr;

            sendData["show_tws"] = 0;
            if (jsonObject.SelectToken("show_tws") != null)
            {
                sendData["show_tws"] = jsonObject.SelectToken("show_tws").Value<int>();
            }

            int connect_status = 0;
            if (jsonObject.SelectToken("connect_status") != null)
            {
                connect_status = jsonObject.SelectToken("connect_status").Value<int>();
            }
            LogUtil.Logger.Info($"[ConnectStatusChangeHandle] connect_status is:{connect_status}");

            sendData["connect_status"] = connect_status;

            sendData["model"] = "";
            if (jsonObject.SelectToken("model") != null)
            {
                sendData["model"] = jsonObject.SelectToken("model").Value<string>();
            }
            int connect_status_bt = 0;
            if (jsonObject.SelectToken("connect_status_bt") != null)
            {
                connect_status_bt = jsonObject.SelectToken("connect_status_bt").Value<int>();
            }
            LogUtil.Logger.Info($"[ConnectStatusChangeHandle] connect_status_bt is:{connect_status_bt}");

            int connect_status_ble = 0;
            if (jsonObject.SelectToken("connect_status_ble") != null)
            {
                connect_status_ble = jsonObject.SelectToken("connect_status_ble").Value<int>();
            }
            LogUtil.Logger.Info($"[ConnectStatusChangeHandle] connect_status_bt is:{connect_status_ble}");


            // These steps run before the detail queries below, so the scan is stopped and
            // keep-alive requested even if a later plugin call throws.
            if (connect_status == 2)
            {
                bleConnected = true;
                StopBleScan(data);
                ToggleKeepAlive(true);
            }
            else if (connect_status == 1)
            {
                bleConnected = false;
                if (_popupAfterBleReconnect == 1)
                {
                    // With _popupAfterBleReconnect set, a BLE drop restarts the connected-toast
                    // window from now.
                    SetBTConnectStartTimeToReg();
                }

                // While classic Bluetooth is still connected, keep-alive is left in place.
                if (connect_status_bt == 0)
                {
                    LogUtil.Logger.Info("[ConnectStatusChangeHandle] connect_status_bt is 0 (disconnected),will exec ToggleKeepAlive(false)!");
                    ToggleKeepAlive(false);
                }
                else
                {
                    LogUtil.Logger.Info("[ConnectStatusChangeHandle] connect_status_bt is 1(connected),don't exec ToggleKeepAlive(false)!");
                }
            }


            if (connect_status == 2)
            {
              


                // Each setting missing from the plugin's status reply is reported as 0.
                JObject jsonObjectMain = JObject.Parse(EarphoneTwsWrap.Instance.SyncSendMsg("get_tws_status", ""));
                sendData["switch"] = 0;
                if (jsonObjectMain.SelectToken("switch") != null)
                {
                    sendData["switch"] = jsonObjectMain.SelectToken("switch").Value<int>();
                }
                sendData["answer_hangup"] = 0;
                if (jsonObjectMain.SelectToken("answer_hangup") != null)
                {
                    sendData["answer_hangup"] = jsonObjectMain.SelectToken("answer_hangup").Value<int>();
                }
                sendData["low_battery_popup"] = 0;
                if (jsonObjectMain.SelectToken("low_battery_popup") != null)
                {
                    sendData["low_battery_popup"] = jsonObjectMain.SelectToken("low_battery_popup").Value<int>();
                }


                JObject jsonObjectBattery = JObject.Parse(EarphoneTwsWrap.Instance.SyncSendMsg("get_tws_battery", ""));
                sendData["battery_left"] = 0;
                sendData["battery_right"] = 0;
                sendData["battery_case"] = 0;
                // Raw battery levels kept for the update check. A side missing from the reply
                // stays 0, which counts as low battery.
                int tempbatteryleft = 0;
                int tempbatteryright = 0;
                var tokenBattery = jsonObjectBattery.SelectToken("battery");
                if (tokenBattery != null)
                {
                    var tokenleft = tokenBattery.SelectToken("left");
                    var tokenright = tokenBattery.SelectToken("right");
                    var tokencase = tokenBattery.SelectToken("case");
                    if (tokenleft != null)
                    {
                        tempbatteryleft = tokenleft.Value<int>();
                        sendData["battery_left"] = tokenleft.Value<int>();
                    }

                    if (tokenright != null)
                    {
                        tempbatteryright = tokenright.Value<int>();
                        sendData["battery_right"] = tokenright.Value<int>();
                    }

                    if (tokencase != null)
                    {
                        sendData["battery_case"] = tokencase.Value<int>();
                    }
                }


                string strFwVersion = GetTWSFwVersion();
                sendData["fw_version"] = strFwVersion;

                int allowUpdate = 1;
                // Example: left 80 with right 255 gives reason 2, while left 5 with right 255
                // gives reason 1, because the low-battery test runs first and 255 is above 10.
                int notAllowUpdReson = 0;
                //battery 255 is unknown value,not allow to update
                if (tempbatteryleft <= 10 || tempbatteryright <= 10)
                {
                    allowUpdate = 0;
                    notAllowUpdReson = 1;
                }
                else if (tempbatteryleft == 255 || tempbatteryright == 255)
                {
                    allowUpdate = 0;
                    notAllowUpdReson = 2;
                }

                sendData["allowUpdate"] = allowUpdate;
                sendData["notAllowUpdReson"] = notAllowUpdReson;

                if (strFwVersion == "v0.0.0")//if earphone connected but get tws fw failed,treat it connecting
                {
                    sendData["connect_status"] = 1;
                    // The local copy is downgraded too, so RaiseConnectStatusChangedEvent below
                    // also receives 1.
                    connect_status = 1;
                }


            }
            else if (connect_status == 1)
            {
                // A dropped BLE link reports no settings or firmware, with allowUpdate 0 and
                // reason 6.
                sendData["switch"] = 0;
                sendData["answer_hangup"] = 0;
                sendData["low_battery_popup"] = 0;
                sendData["fw_version"] = "";
                sendData["allowUpdate"] = 0;
                sendData["notAllowUpdReson"] = 6;
            }

            Event eventToFire = new Event()
            {
                Name = EarphoneTwsEventName,
                EventArgs = sendData.ToString()
            };
            // Raised before the custom event, with the possibly downgraded status.
            EarphoneTwsEvent.Instance.RaiseConnectStatusChangedEvent(connect_status);
            LogUtil.Logger.Info("[ConnectStatusChangeHandle] Fire Custom Event: Name = " + eventToFire.Name + ", EventArgs = " + eventToFire.EventArgs);
            int nRet = EventHelper.FireCustomEvent(eventToFire);
            LogUtil.Logger.Info($"[ConnectStatusChangeHandle] 1:After exec EventHelper.FireCustomEvent(),nRet is: = {nRet}!");
            // A nonzero return from FireCustomEvent is retried exactly once, and a second failure
            // is only logged.
            if (0 != nRet)
            {
                nRet = EventHelper.FireCustomEvent(eventToFire);
                LogUtil.Logger.Info($"[ConnectStatusChangeHandle] 2:After exec EventHelper.FireCustomEvent(),nRet is: = {nRet}!");
            }
        }
        private string GetCoreAddinFormatBleAddrByBtAddr(string bt_addr)
        {
          
            string bleAddr = EarphoneTwsWrap.Instance.SyncSendMsg("get_ble_by_bt", bt_addr);
            string hexFormattedBleAddr = GetCoreAddinFormatBleAddrByBleAddr(bleAddr);
            LogUtil.Logger.Info("GetCoreAddinFormatBleAddrByBtAddr: btAddr = " + bt_addr + ", bleAddr = " + bleAddr + ", hexFormattedBleAddr = " + hexFormattedBleAddr);

            return hexFormattedBleAddr;
        }

        private string GetBleAddrByCoreAddinFormatBleAddr(string hexFormattedBleAddr)
        {
            string bleAddr = string.Empty;

            if (!string.IsNullOrEmpty(hexFormattedBleAddr))
            {
                bleAddr = Convert.ToUInt64(hexFormattedBleAddr.Replace("-", string.Empty).ToLower(), 16).ToString();  //test: 0-22-44-FF-F7-16  -->   10009420294678
            }

            LogUtil.Logger.Info("GetBleAddrByCoreAddinFormatBleAddr: hexFormattedBleAddr = " + hexFormattedBleAddr + ",  bleAddr = " + bleAddr);
            return bleAddr;
        }

        private string GetCoreAddinFormatBleAddrByBleAddr(string bleAddr)
        {
            string hexFormattedBleAddr = string.Empty;
            if (!string.IsNullOrEmpty(bleAddr))
            {
                // The hex is padded to 12 digits, then grouped in pairs. For example, 10009420294678
                // is hex 91A7FF0EA16, padded to 091A7FF0EA16, giving "09-1A-7F-F0-EA-16". Convert.ToInt64
                // throws on input that is not numeric.
                hexFormattedBleAddr = Regex.Replace(Convert.ToInt64(bleAddr).ToString("X12"), "(.{2})", "$0-").TrimEnd('-');  //test: 10009420294678  -->   09-1A-7F-F0-EA-16

                hexFormattedBleAddr = hexFormattedBleAddr.ToUpper();
            }

            LogUtil.Logger.Info("GetCoreAddinFormatBleAddrByBleAddr: bleAddr = " + bleAddr + ", hexFormattedBleAddr = " + hexFormattedBleAddr);
            return hexFormattedBleAddr;
        }

        /// <summary>
        /// 0af7e254dae9 --> 0A-F7-E2-54-DA-E9
        /// </summary>
        internal string BtAddrToCoreAddinFormat(string bt_addr)
        {
            return Regex.Replace(bt_addr, "(.{2})", "$0-").TrimEnd('-').ToUpper();
        }

        /// <summary>
        /// Filters BLE advertisements to the known vendor and product ids allowed for this PC's
        /// family. It then forwards a compact JSON summary to the plugin's ble_advertisement_handle
        /// action. The Bluetooth address arrives dash-separated and is sent as lowercase hex
        /// without dashes, and the BLE address is sent as a number.
        /// </summary>
        internal void BleAdvertisementEventHandle(Event @event)
        {
            if (_isInWhiteList == false || _isAbility == false)
            {
                return;
            }
            JObject eventOjbect = JObject.Parse(@event.EventArgs);
            string productId = "";
            if (eventOjbect.SelectToken("ProductId") != null)
            {
                productId = eventOjbect.SelectToken("ProductId").Value<string>();
            }
            string vendorId = "";
            if (eventOjbect.SelectToken("VendorId") != null)
            {
                vendorId = eventOjbect.SelectToken("VendorId").Value<string>();
            }
            // Both tests are exact string matches: the vendor id must be in _vendorIdSet and the
            // product id must be a key of _productId2Model.
            if (!_vendorIdSet.Contains(vendorId) || !_productId2Model.ContainsKey(productId))
            {
                LogUtil.Logger.Info("_vendorIdSet does not contains " + vendorId + " or _productId2Model does not ContainsKey " + productId + "  !");
                return;
            }

            if (!IsPidAndFamilyNameAllowRun(productId))
            {
                LogUtil.Logger.Info("TWS PID " + productId + ") is not allow run in this PC,please check familyname config!");
                return;
            }

            string btAddr = "";
            if (eventOjbect.SelectToken("BluetoothAddress") != null)
            {
                btAddr = eventOjbect.SelectToken("BluetoothAddress").Value<string>();
            }
            string bt_addr = btAddr.Replace("-", string.Empty).ToLower();

            ulong bleAddr = 0;
            if (eventOjbect.SelectToken("BluetoothLEAddress") != null)
            {
                bleAddr = eventOjbect.SelectToken("BluetoothLEAddress").Value<ulong>();

            }

            // btAddr is reused here to hold the raw advertisement data.
            btAddr = "";
            if (eventOjbect.SelectToken("BLEAdvertisementData") != null)
            {
                btAddr = eventOjbect.SelectToken("BLEAdvertisementData").Value<string>();
            }

            string advertisementString = btAddr.Replace("-", string.Empty).ToLower();

            JObject jsonObject = new JObject();

            jsonObject["btAddr"] = bt_addr;
            jsonObject["bleAddr"] = bleAddr;
            // The fields are cut by position from the dash-free hex string: characters 10–11,
            // 12–17 and 30–31. Data shorter than 32 hex digits makes Substring throw.
            jsonObject["sequenceId"] = advertisementString.Substring(10, 2);
            jsonObject["batteryInfor"] = advertisementString.Substring(12, 6);
            jsonObject["isPairing"] = advertisementString.Substring(30, 2);
            // The indexer cannot miss here, because the product id passed the ContainsKey check
            // above.
            jsonObject["model"] = _productId2Model[productId];
            jsonObject["ProductId"] = productId;
            jsonObject["VendorId"] = vendorId;
            EarphoneTwsWrap.Instance.SyncSendMsg("ble_advertisement_handle", jsonObject.ToString());

        }


        /// <summary>
        /// Records the connect start time first, so a later connected toast can be measured against
        /// it. It then tells the plugin the device is connected (status 3) and asks for a BLE scan.
        /// EventArgs is a JSON string that holds the dashed address.
        /// </summary>
        internal void BtDeviceConnectedEventHandle(Event @event)
        {
            if (_isInWhiteList == false || _isAbility == false)
            {
                return;
            }
            SetBTConnectStartTimeToReg();
            string btMac = Serialization<string>.FromJson(@event.EventArgs).Replace("-", string.Empty).ToLower();
            JObject jsonObject = new JObject();
            jsonObject["btMac"] = btMac;
            jsonObject["status"] = (int)DeviceStatus.Connected;

            EarphoneTwsWrap.Instance.SyncSendMsg("bt_status_change", jsonObject.ToString());

            // StartBleScan returns early when BLE is already connected.
            StartBleScan(@event);
        }
        /// <summary>
        /// Reports removal to the plugin as status 5.
        /// </summary>
        internal void BtDeviceRemovedEventHandle(Event @event)
        {
            if (_isInWhiteList == false || _isAbility == false)
            {
                return;
            }
            string btMac = Serialization<string>.FromJson(@event.EventArgs).Replace("-", string.Empty).ToLower();
            JObject jsonObject = new JObject();
            jsonObject["btMac"] = btMac;
            jsonObject["status"] = (int)DeviceStatus.Removed;

            EarphoneTwsWrap.Instance.SyncSendMsg("bt_status_change", jsonObject.ToString());
        }

        /// <summary>
        /// Dismisses a showing connected toast first, then reports the device to the plugin as
        /// Paired (status 2).
        /// </summary>
        internal void BtDeviceDisconnectedEventHandle(Event @event)
        {
            if (_isInWhiteList == false || _isAbility == false)
            {
                return;
            }

            DismissConnectedToastPopupWndInBtDisconnected();

            string btMac = Serialization<string>.FromJson(@event.EventArgs).Replace("-", string.Empty).ToLower();
            JObject jsonObject = new JObject();
            jsonObject["btMac"] = btMac;
            jsonObject["status"] = (int)DeviceStatus.Paired;

            EarphoneTwsWrap.Instance.SyncSendMsg("bt_status_change", jsonObject.ToString());
        }

        /// <summary>
        /// Forwards GATT notifications in which characters 4–7 of the dash-free lowercase hex are
        /// "0a86", and the plugin receives the hex from character 12 on. Other values are ignored,
        /// and a value shorter than 8 hex digits makes Substring throw.
        /// </summary>
        internal void CharacteristicValueChangeEventHandle(Event @event)
        {
            if (_isInWhiteList == false || _isAbility == false)
            {
                return;
            }
            JObject eventOjbect = JObject.Parse(@event.EventArgs);
            string bt_addr = "";
            if (eventOjbect.SelectToken("BluetoothAddress") != null)
            {
                bt_addr = eventOjbect.SelectToken("BluetoothAddress").Value<string>();
            }
            bt_addr.Replace("-", string.Empty).ToLower();

            string advertisementString = "";
            if (eventOjbect.SelectToken("CharacteristicValue") != null)
            {
                advertisementString = eventOjbect.SelectToken("CharacteristicValue").Value<string>();
            }  
            string hexAdvertisementString = advertisementString.Replace("-", string.Empty).ToLower();

            //test 2f-9a-20-20-bc-20-92-80-6e-6d-e5-49-6d-00-0a-86-23-31-03-52-49-44
            if (hexAdvertisementString.Substring(4, 4) == "0a86")
            {
                EarphoneTwsWrap.Instance.SyncSendMsg("notify_handle", hexAdvertisementString.Substring(12));
            }

        }

        /// <summary>
        /// Routes toast button clicks by toast id, reading the clicked button from the notification
        /// arguments. Ids other than the four popup constants are ignored.
        /// </summary>
        internal void MessagingNotificationEventHandle(Event @event)
        {
            LogUtil.Logger.Info("Enter MessagingNotificationEventHandle()...");
            if (_isInWhiteList == false || _isAbility == false)
            {
                LogUtil.Logger.Info("Error _isInWhiteList == false || _isAbility == false!!!");
                return;
            }
           
            JObject eventOjbect = JObject.Parse(@event.EventArgs);        

            string toastId = "";
            if (eventOjbect.SelectToken("notificationId") != null)
            {
                toastId = eventOjbect.SelectToken("notificationId").Value<string>();
            }

            string notificationArguments = "";
            if (eventOjbect.SelectToken("notificationArguments") != null)
            {
                notificationArguments = eventOjbect.SelectToken("notificationArguments").Value<string>();
            }

            string buttonClicked = GetbuttonClickedValue(notificationArguments);

            if ((toastId == _firstConnectPopupToastId_SMB) || (toastId == _firstConnectPopupToastId_CONSUMER))
            {
                FirstConnectPopupActionHandle(buttonClicked);
            }
            else if ((toastId == _connectedPopupToastId_SMB) || (toastId == _connectedPopupToastId_CONSUMER))
            {
                ConnectedPopupActionHandle(buttonClicked);
            }
            else
            {
                return;
            }

        }

        /// <summary>
        /// Connect asks the plugin to connect with an empty payload and does not wait on
        /// ConnectEndEventSignal the way Connect does. Dismiss and any other value do nothing
        /// beyond logging.
        /// </summary>
        public void FirstConnectPopupActionHandle(string buttonClicked)
        {
            LogUtil.Logger.Info("Enter FirstConnectPopupActionHandle(" + buttonClicked + ")...");
            string result = "";
            if (buttonClicked == "Connect")
            {
                result = EarphoneTwsWrap.Instance.SyncSendMsg("connect", "");
            }
            else if (buttonClicked == "Dismiss")
            {

            }

            LogUtil.Logger.Info("FirstConnectPopupActionHandle: result = " + result);
        }

        /// <summary>
        /// Connect opens the audio page through the app's URI scheme without awaiting the launch.
        /// NotToday stores a hide-for-today stamp, which suppresses connected toasts until the
        /// local date changes.
        /// </summary>
        public void ConnectedPopupActionHandle(string buttonClicked)
        {
            LogUtil.Logger.Info("Enter ConnectedPopupActionHandle(" + buttonClicked + ")...");
            if (buttonClicked == "Connect")
            {
                Launcher.LaunchUriAsync(new Uri("evritra-vantage3:audio"));
            }
            else if (buttonClicked == "Dismiss")
            {

            }
            else if (buttonClicked == "NotToday")
            {
                HideForTodayHandle();
            }
        }

        /// <summary>
        /// Returns the plugin's reply unchanged when its error_code is nonzero or absent, since an
        /// absent code counts as 1. Otherwise it rebuilds a GetBattery reply, with each missing
        /// level set to 0.
        /// </summary>
        internal string GetBattery()
        {
            JObject sendData = new JObject();
            sendData["cmd"] = "GetBattery";

            string value = EarphoneTwsWrap.Instance.SyncSendMsg("get_tws_battery", "");
            JObject jsonObject = JObject.Parse(value);
            int error_code = 1;
            if (jsonObject.SelectToken("error_code") != null)
            {
                error_code = jsonObject.SelectToken("error_code").Value<int>();
            }
            if (error_code != 0)
            {
                return value;
            }

            sendData["battery_left"] = 0;
            sendData["battery_right"] = 0;
            sendData["battery_case"] = 0;
            var tokenBattery = jsonObject.SelectToken("battery");
            if (tokenBattery != null)
            {
                var tokenleft = tokenBattery.SelectToken("left");
                var tokenright = tokenBattery.SelectToken("right");
                var tokencase = tokenBattery.SelectToken("case");
                if (tokenleft != null)
                {
                    sendData["battery_left"] = tokenleft.Value<int>();
                }

                if (tokenright != null)
                {
                    sendData["battery_right"] = tokenright.Value<int>();
                }

                if (tokencase != null)
                {
                    sendData["battery_case"] = tokencase.Value<int>();
                }
            }
            sendData["error_code"] = 0;
            return sendData.ToString();
        }

        /// <summary>
        /// Builds the full status reply for the UI. On a whitelisted, capable PC it queries
        /// get_tws_connect and, for status 2, settings, battery and firmware, with the same battery
        /// gating as ConnectStatusChangeHandle; a firmware version of v0.0.0 is reported as it is.
        /// Otherwise it reports show_tws 1 and a reason from GetNotAllowUpdReason. The
        /// remove-from-shelf override is applied last, so it wins in every branch.
        /// </summary>
        internal string GetStatus()
        {
            JObject sendData = new JObject();
            sendData["cmd"] = "GetStatus";
            LogUtil.Logger.Info("Enter GetStatus()...");

            long prevUpdResult = GetPrevUpdResultFromReg();

            sendData["prevUpdResult"] = prevUpdResult;

            if (_isInWhiteList == true && _isAbility == true)
            {
                string connect = EarphoneTwsWrap.Instance.SyncSendMsg("get_tws_connect", "");
                LogUtil.Logger.Info("Call get_tws_connect，return connect is:(" + connect + ")...");
                JObject jsonObjectFirst = JObject.Parse(connect);
                sendData["bt_addr"] = "";
                if (jsonObjectFirst.SelectToken("bt_addr") != null)
                {
                    sendData["bt_addr"] = jsonObjectFirst.SelectToken("bt_addr").Value<string>();
                }

                sendData["show_tws"] = 0;
                if (jsonObjectFirst.SelectToken("show_tws") != null)
                {
                    sendData["show_tws"] = jsonObjectFirst.SelectToken("show_tws").Value<int>();
                }

                int connect_status = 0;
                if (jsonObjectFirst.SelectToken("connect_status") != null)
                {
                    connect_status = jsonObjectFirst.SelectToken("connect_status").Value<int>();
                }
                LogUtil.Logger.Info($"connect_status is:({connect_status})...");
                sendData["connect_status"] = connect_status;

                sendData["model"] = "";
                if (jsonObjectFirst.SelectToken("model") != null)
                {
                    sendData["model"] = jsonObjectFirst.SelectToken("model").Value<string>();
                }
                if (connect_status == 2)
                {
                    JObject jsonObjectMain = JObject.Parse(EarphoneTwsWrap.Instance.SyncSendMsg("get_tws_status", ""));
                    sendData["switch"] = 0;
                    if (jsonObjectMain.SelectToken("switch") !=null)
                    {
                        sendData["switch"] = jsonObjectMain.SelectToken("switch").Value<int>();
                    }
                    sendData["answer_hangup"] = 0;
                    if (jsonObjectMain.SelectToken("answer_hangup") != null)
                    {
                        sendData["answer_hangup"] = jsonObjectMain.SelectToken("answer_hangup").Value<int>(); 
                    }
                    sendData["low_battery_popup"] = 0;
                    if (jsonObjectMain.SelectToken("low_battery_popup") != null)
                    {
                        sendData["low_battery_popup"] = jsonObjectMain.SelectToken("low_battery_popup").Value<int>();
                    }
                    
                    
                    JObject jsonObjectBattery = JObject.Parse(EarphoneTwsWrap.Instance.SyncSendMsg("get_tws_battery", ""));
                    int tempbatteryleft = 0;
                    int tempbatteryright = 0;
                    sendData["battery_left"] = 0;
                    sendData["battery_right"] = 0;
                    sendData["battery_case"] = 0;
                    var tokenBattery = jsonObjectBattery.SelectToken("battery");
                    if (tokenBattery != null)
                    {
                        var tokenleft = tokenBattery.SelectToken("left");
                        var tokenright = tokenBattery.SelectToken("right");
                        var tokencase = tokenBattery.SelectToken("case");
                        if (tokenleft != null)
                        {
                            tempbatteryleft = tokenleft.Value<int>();
                            sendData["battery_left"] = tokenleft.Value<int>();
                        }

                        if (tokenright != null)
                        {
                            tempbatteryright = tokenright.Value<int>();
                            sendData["battery_right"] = tokenright.Value<int>();
                        }

                        if (tokencase != null)
                        {
                            sendData["battery_case"] = tokencase.Value<int>();
                        }
                    }
                    
                    sendData["fw_version"] = GetTWSFwVersion();
                 
                    int allowUpdate = 1;
                    int notAllowUpdReson = 0;
                    //battery 255 is unknown value,not allow to update
                    if (tempbatteryleft <= 10 || tempbatteryright <= 10)
                    {
                        allowUpdate = 0;
                        notAllowUpdReson = 1;
                    } else if (tempbatteryleft == 255 || tempbatteryright == 255)
                    {
                        allowUpdate = 0;
                        notAllowUpdReson = 2;
                    }

                    sendData["allowUpdate"] = allowUpdate;
                    sendData["notAllowUpdReson"] = notAllowUpdReson;
                }
                else if (connect_status == 1)
                {
                    sendData["switch"] = 0;
                    sendData["answer_hangup"] = 0;
                    sendData["low_battery_popup"] = 0;
                    sendData["fw_version"] = "";
                    sendData["allowUpdate"] = 0;
                    sendData["notAllowUpdReson"] = 6;
                }
            }
            else
            {
                // The reason here is 3, 4 or 5, depending on which gate failed.
                sendData["show_tws"] = 1;

                sendData["fw_version"] = "";
                sendData["allowUpdate"] = 0;
                sendData["notAllowUpdReson"] = GetNotAllowUpdReason();

            }

            // Reason 7 replaces whatever reason was computed above.
            if (_twsFwUpdRemoveFromShelf == 1)
            {
                sendData["allowUpdate"] = 0;
                sendData["notAllowUpdReson"] = 7;
            }
            sendData["error_code"] = 0;
            return sendData.ToString();
        }

        /// <summary>
        /// Maps the option name to a plugin setter and passes value through as a string. An
        /// unrecognised option still sends a call, with an empty action name. The reply echoes
        /// option and value with error_code 0, whatever the plugin returned.
        /// </summary>
        internal string SetEarphone(string payload)
        {
            JObject jsonObject = JObject.Parse(payload);

            string option = "";
            if (jsonObject.SelectToken("option") != null)
            {
                option = jsonObject.SelectToken("option").Value<string>();
            }

            string param_value = "";
            if (jsonObject.SelectToken("value") != null)
            {
                param_value = jsonObject.SelectToken("value").Value<string>();
            }

            string value = string.Empty;
            if (option == "switch")
            {
                value = "set_tws_switch";
            }
            else if (option == "answer_hangup")
            {
                value = "set_tws_answer_hangup";
            }
            else if (option == "low_battery_popup")
            {
                value = "set_tws_low_battery_popup";
            }

            EarphoneTwsWrap.Instance.SyncSendMsg(value, param_value);

            return new JObject
            {
                ["cmd"] = "SetEarphone",
                ["option"] = option,
                ["value"] = param_value,
                ["error_code"] = 0,
            }.ToString();
        }

        /// <summary>
        /// Blocks for up to 10 seconds until ConnectEndHandle signals the end of the connection
        /// attempt. It returns error_code 0 whether or not the signal arrived. Resetting first
        /// discards a signal left over from an earlier ConnectEnd, so the wait covers only this
        /// attempt.
        /// </summary>
        internal string Connect(string payload)
        {
            ConnectEndEventSignal.Reset();
            EarphoneTwsWrap.Instance.SyncSendMsg("connect", payload);

            JObject sendData = new JObject();
            sendData["cmd"] = "Connect";
            sendData["error_code"] = 0;

            // Wait for the connect result.
            if (ConnectEndEventSignal.WaitOne(10 * 1000))
            {
                LogUtil.Logger.Info("Get ConnectEndEventSignal, Exit waiting.");
            }
            else
            {
                LogUtil.Logger.Info("Waiting for ConnectEndEventSignal timeout, Exit waiting.");
            }

            return sendData.ToString();
        }

        /// <summary>
        /// Asks the plugin to reset its settings for uninstall, without reading the reply.
        /// </summary>
        internal void Uninstall()
        {
            EarphoneTwsWrap.Instance.SyncSendMsg("uninstall_resetsetting", "");
        }

        /// <summary>
        /// Test hooks forwarded to the plugin; the Ex variant passes the caller's payload through
        /// unchanged.
        /// </summary>
        internal void SimulateLowBattery()
        {
            EarphoneTwsWrap.Instance.SyncSendMsg("simulate_low_battery", "");
        }
        internal void SimulateLowBatteryEx(string payload)
        {
            EarphoneTwsWrap.Instance.SyncSendMsg("simulate_low_battery_ex", payload);
        }

        /// <summary>
        /// Generic pass-through to the plugin that logs the action and data first and returns the
        /// reply unchanged.
        /// </summary>
        public string SendMsgToPlugin(string action, string data = "")
        {
            LogUtil.Logger.Info("SendMsgToPlugin: action=" + action + ", data=" + data);
            return EarphoneTwsWrap.Instance.SyncSendMsg(action, data);
        }

        /// <summary>
        /// A07C runs on consumer families and A089 on SMB families. The sets are shared by
        /// reference, so entries added to them later still count.
        /// </summary>
        private void InitProductIdToFamilySet()
        {
            _productId2FamilySet = new Dictionary<string, HashSet<string>>();
            _productId2FamilySet.Add("A07C", _includeFamily);
            _productId2FamilySet.Add("A089", _includeFamilySMB);
        }

        /// <summary>
        /// Checks whether this PC's family starts with any prefix in the set for productId. A null,
        /// empty or unmapped id gives false. Only the prefix is tested here, so the consumer
        /// generation rule in IsFamilyNameMatchX80AndLater is not applied again.
        /// </summary>
        internal bool IsPidAndFamilyNameAllowRun(string productId)
        {
            bool isAllowRun = false;
            if (productId == null || productId == "" || !_productId2FamilySet.ContainsKey(productId))
            {
                return isAllowRun;
            }

            string strFamilyName = _familyName.ToLower();
            foreach (var item in _productId2FamilySet[productId])
            {
                if (strFamilyName.StartsWith(item))
                {
                    LogUtil.Logger.Info("Device Family : " + strFamilyName + ", In the FamilyNameSet.");
                    isAllowRun = true;
                }
            }

            return isAllowRun;
        }

        /// <summary>
        /// True when the family starts with a consumer prefix, is at least 6 characters long, and
        /// its trailing number, ignoring one final letter, is 8 or more. The number is the last two
        /// characters if both are digits, otherwise the last one. Examples: "abcd x80" gives 80,
        /// true; "abcd x7" gives 7, false; "abcd 8a" skips the a and gives 8, true; "abcd x05"
        /// gives 5, false. With no trailing digit the number stays 0, false.
        /// </summary>
        private bool IsFamilyNameMatchX80AndLater(string sFamilyName)
        {
            bool bRunAndOk = false;
            bool bMatchPrefix = false;
            foreach (var item in _includeFamily)
            {
                if (sFamilyName.StartsWith(item))
                {
                    bMatchPrefix = true;
                    break;
                }
            }

            if (bMatchPrefix && (sFamilyName.Length >= 6))
            {
                char charLast = sFamilyName[sFamilyName.Length - 1];

                bool bIsLastLetter = char.IsLetter(charLast);

                int nIsLastLetter = 0;
                if (bIsLastLetter)
                {
                    nIsLastLetter = 1;
                }
                string sLast2chars = sFamilyName.Substring(sFamilyName.Length - 2 - nIsLastLetter, 2);

                string sLast1char = sFamilyName.Substring(sFamilyName.Length - 1 - nIsLastLetter, 1);

                bool bIsLast2CharsALLDigit = IsALLDigitChar(sLast2chars);
                bool bIsLast1CharALLDigit = IsALLDigitChar(sLast1char);

                int nLast1or2DigitNumber = 0;
                int nLastDigitNum = 0;
                if (bIsLast2CharsALLDigit)
                {
                    nLast1or2DigitNumber = int.Parse(sLast2chars);
                    nLastDigitNum = sLast2chars.Length;
                }
                else if (bIsLast1CharALLDigit)
                {
                    nLast1or2DigitNumber = int.Parse(sLast1char);
                    nLastDigitNum = sLast1char.Length;
                }

                if (nLast1or2DigitNumber >= 8)
                {
                    string sLast3Or4chars = sFamilyName.Substring(sFamilyName.Length - nIsLastLetter - nLastDigitNum - 3, 3);

                    bRunAndOk = true;
                }

            }
            return bRunAndOk;
        }

        /// <summary>
        /// Returns true for an empty string, since no character fails the test.
        /// </summary>
        private bool IsALLDigitChar(string sInput)
        {
            bool bOk = true;

            for (int x = 0; x < sInput.Length; x++)
            {
                if (!char.IsDigit(sInput[x]))
                {
                    bOk = false;
                    break;
                }
            }

            return bOk;
        }

        private bool IsALLLetterChar(string sInput)
        {
            bool bOk = true;

            for (int x = 0; x < sInput.Length; x++)
            {
                if (!char.IsLetter(sInput[x]))
                {
                    bOk = false;
                    break;
                }
            }

            return bOk;
        }

        /// <summary>
        /// Asks the BLE monitor to start scanning unless BLE is already connected. EventArgs is
        /// deserialised as a JSON string and lowercased before the payload is built.
        /// </summary>
        internal void StartBleScan(Event @event)
        {
            //if bleConnected == true,Do not have to Start BLE Scan
            if (bleConnected == true)
            {
                LogUtil.Logger.Info("bleConnected is true,does not Start BLE Scan!");
                return;
            }

            string bt_mac = Serialization<string>.FromJson(@event.EventArgs).ToLower();

            var rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Request
            {
                Contract = "Vantage.BleDeviceMonitor",
                Command = "StartBleScan",
                Payload = GetVIDAndPIDJsonStrByBtAddr(bt_mac),
            };

            var response = rpcClient.MakeRequest(request.ToJson());
            LogUtil.Logger.Info("Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + response);
        }

        /// <summary>
        /// Static variant with a null payload, used for the plugin's
        /// start_blescan_onlybledisconnect and ToggleBleScan start requests. Unlike StartBleScan,
        /// it does not check bleConnected.
        /// </summary>
        internal static void StartBleScanWithoutPayload()
        {
            LogUtil.Logger.Info("Enter StartBleScan_New1()...");
            var rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Request
            {
                Contract = "Vantage.BleDeviceMonitor",
                Command = "StartBleScan",
                Payload = null,
            };

            var response = rpcClient.MakeRequest(request.ToJson());
            LogUtil.Logger.Info("Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + response);
            LogUtil.Logger.Info("Exit StartBleScan_New1()...");
        }

        /// <summary>
        /// Static stop request with a null payload, used when ToggleBleScan receives status "0".
        /// </summary>
        internal static void StopBleScanWithoutPayload()
        {
            LogUtil.Logger.Info("Enter StopBleScan_New1()...");
            var rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Request
            {
                Contract = "Vantage.BleDeviceMonitor",
                Command = "StopBleScan",
                Payload = null,
            };

            var response = rpcClient.MakeRequest(request.ToJson());
            LogUtil.Logger.Info("Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + response);
            LogUtil.Logger.Info("Exit StopBleScan_New1()...");
        }


        /// <summary>
        /// Called on connect_status 2 with the plugin's connection payload. It reads bt_addr from
        /// it and lowercases it to build the stop request.
        /// </summary>
        private void StopBleScan(string data)
        {
            JObject jsonObject = JObject.Parse(data);
            string bt_addr = "";
            if (jsonObject.SelectToken("bt_addr") != null)
            {
                bt_addr = jsonObject.SelectToken("bt_addr").Value<string>();
            }
            bt_addr = bt_addr.ToLower();

            var rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Request
            {
                Contract = "Vantage.BleDeviceMonitor",
                Command = "StopBleScan",
                    Payload = GetVIDAndPIDJsonStrByBtAddr(bt_addr)
                };

            var response = rpcClient.MakeRequest(request.ToJson());
            LogUtil.Logger.Info("Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + response);
        }

        private string GetVIDAndPIDJsonStrByBtAddr(string bt_addr)
        {
            return null;
        }

        /// <summary>
        /// Resolves the toast id and placeholders for the message's cmd and machine type. It then
        /// shows the toast through the registry-tracked Trigger-Message path or, when
        /// _enableToastPopupWndOpt is not 1, queues it on a background thread. Data that is not
        /// JSON throws before any config is read.
        /// </summary>
        private void GenericToastPopup(string data)
        {


            JObject jsonObject = JObject.Parse(data);
            string cmd = "";
            if (jsonObject.SelectToken("cmd") != null)
            {
                cmd = jsonObject.SelectToken("cmd").Value<string>();
            }
            LogUtil.Logger.Info($"GenericToastPopup: cmd = {cmd}");

            string sID;
            Dictionary<string, string> placeholders;
            if (GetToastConfig(data, _machineType, out sID, out placeholders))
            {
                if (_enableToastPopupWndOpt == 1)
                {

                    if (ToastPopupWndMain(sID, placeholders))
                    {
                        LogUtil.Logger.Info($"GenericToastPopup: ToastPopupWndMain(sID, dict1). and will be display later!!sID = {sID}");
                    }
                    else
                    {
                        LogUtil.Logger.Info($"GenericToastPopup: ToastPopupWndMain(sID, dict1) fail!sID = {sID}");
                    }
                }
                else//call messaging Addins QueueMessage()
                {
                    string dlgId = "";
                    ToastPopupWndImplByQueueMessage(sID, placeholders, out dlgId);
                }

            }
            else
            {
                LogUtil.Logger.Info($"GenericToastPopup: GetToastConfig() fail.data = {data}");
            }
        }

        /// <summary>
        /// config.json sits next to the executing assembly, and the toast, whitelist and firmware
        /// settings all come from this one file.
        /// </summary>
        private string GetTwsToastPopupConfig()
        {
            return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\config.json";
        }

        /// <summary>
        /// Finds the config entry for the input's cmd and the given machine type, then returns its
        /// toastId and fills placeholders. Each object-valued property of that entry whose isSend
        /// is not "0" and whose toastFiledName is set becomes a key "%name%". Its value is the
        /// input field with the same property name, or empty when that field is absent. Returns
        /// false when cmd, the entry or toastId is missing.
        /// </summary>
        public bool GetToastConfig(string data, string machineType, out string sId, out Dictionary<string, string> placeholders)
        {
            sId = "";
            placeholders = new Dictionary<string, string>();

            JObject jsonObjectInput = JObject.Parse(data);
            if (jsonObjectInput == null)
            {
                return false;
            }

            string cmd = "";
            var token = jsonObjectInput.SelectToken("cmd");
            if (token != null)
            {
                cmd = token.Value<string>();
            }

            if (cmd == "")
            {
                return false;
            }

            string sToastConfigJsonFile = GetTwsToastPopupConfig();
            JObject jsonObjectMain = GetJObjectByFileAndCmd(sToastConfigJsonFile, cmd, machineType);
            if (jsonObjectMain == null)
            {
                return false;
            }

            token = jsonObjectMain.SelectToken("toastId");
            if (token != null)
            {
                sId = token.Value<string>();
            }
            else
            {
                return false;
            }

            // Two sub-objects with the same toastFiledName would make placeholders.Add throw.
            foreach (JProperty property in jsonObjectMain.Properties())
            {
                string sType = property.Value.GetType().ToString();
                if ("Newtonsoft.Json.Linq.JObject" != sType)
                {
                    continue;
                }

                JObject jsonObjectTemp;
                jsonObjectTemp = GetJObjectByFiledName(jsonObjectMain, property.Name);
                if (jsonObjectTemp == null)
                {
                    continue;
                }

                string sIsSend = "0";
                token = jsonObjectTemp.SelectToken("isSend");
                if (token != null)
                {
                    sIsSend = token.Value<string>();
                }
                if (sIsSend == "0")
                {
                    continue;
                }

                string sFiledName = "";
                token = jsonObjectTemp.SelectToken("toastFiledName");
                if (token != null)
                {
                    sFiledName = token.Value<string>();
                }

                if (sFiledName == "")
                {
                    continue;
                }
                else
                {
                    sFiledName = "%" + sFiledName + "%";
                }

                string sFiledValue = "";
                token = jsonObjectInput.SelectToken(property.Name);
                if (token != null)
                {
                    sFiledValue = token.Value<string>();

                    // Example: a battery field of "80" becomes "80%", and the unknown level "255"
                    // becomes "-%".
                    if (sFiledName.ToLower() == "%_battery_level_left_%" || sFiledName.ToLower() == "%_battery_level_right_%" || sFiledName.ToLower() == "%_battery_level_case_%")
                    {
                        if (sFiledValue == "255")
                        {
                            sFiledValue = "-";
                        }
                        sFiledValue = sFiledValue + "%";
                    }
                }
                placeholders.Add(sFiledName, sFiledValue);
            }

            return sId != "";
        }

        /// <summary>
        /// Reads the file again on every call, so edits to config.json reach later toasts without a
        /// restart.
        /// </summary>
        public JObject GetJObjectByFileAndCmd(string sJsonFileName, string sCmd, string machineType)
        {
            JObject jsonObjectMainTemp = GetJObjectByFile(sJsonFileName);
            if (jsonObjectMainTemp == null)
            {
                return null;
            }

            return GetJObjectByCmdAndMachineType(jsonObjectMainTemp, sCmd,machineType);
        }

        /// <summary>
        /// Returns null when the file is missing, is not valid JSON, or its top level is not an
        /// object. Every failure is caught and logged at Info.
        /// </summary>
        public JObject GetJObjectByFile(string sJsonFile)
        {
            JObject jsonObject = null;
            try
            {
                using (StreamReader file = File.OpenText(sJsonFile))
                using (JsonTextReader reader = new JsonTextReader(file))
                {
                    jsonObject = (JObject)JToken.ReadFrom(reader);
                    file.Close();
                }
            }
            catch (FileNotFoundException e)
            {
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

            return jsonObject;
        }

        /// <summary>
        /// Scans the top-level properties in order and returns a copy of the first object whose cmd
        /// and machineType are both non-empty and equal to the arguments, otherwise null.
        /// Properties whose values are not objects are skipped.
        /// </summary>
        public JObject GetJObjectByCmdAndMachineType(JObject pcount, string cmd,string sMachineType)
        {
            JObject jsonObject = null;

            foreach (JProperty property in pcount.Properties())
            {
                string sType = property.Value.GetType().ToString();
                if ("Newtonsoft.Json.Linq.JObject" == sType)
                {
                    jsonObject = JObject.Parse(property.Value.ToString());

                    if (jsonObject != null)
                    {
                        string sMachineTypeTemp = "";
                        string scmdTemp = "";
                        var token = jsonObject.SelectToken("machineType");
                        if (token != null)
                        {
                            sMachineTypeTemp = token.Value<string>();
                        }

                        token = jsonObject.SelectToken("cmd");
                        if (token != null)
                        {
                            scmdTemp = token.Value<string>();
                        }

                        if (scmdTemp != ""  && cmd != ""  && sMachineTypeTemp!="" && sMachineType!="" && sMachineTypeTemp == sMachineType && cmd == scmdTemp)  
                        {
                            break;
                        }
                        else
                        {
                            // Cleared on a mismatch, so a non-matching last entry is never
                            // returned.
                            jsonObject = null;
                        }

                    }
                }
            }


            return jsonObject;
        }

        /// <summary>
        /// Returns a parsed copy of the first property named filedName whose value is an object, or
        /// null when there is none.
        /// </summary>
        public JObject GetJObjectByFiledName(JObject pcount, string filedName)
        {
            JObject jsonObject = null;

            foreach (JProperty property in pcount.Properties())
            {
                if (property.Name == filedName)
                {
                    string sType = property.Value.GetType().ToString();
                    if ("Newtonsoft.Json.Linq.JObject" == sType)
                    {
                        jsonObject = JObject.Parse(property.Value.ToString());
                        break;
                    }
                }

            }

            return jsonObject;
        }

        /// <summary>
        /// Sets up the add-in environment on every call before requesting or cancelling keep-alive.
        /// The result of the request is only logged.
        /// </summary>
        public void ToggleKeepAlive(bool on)
        {
            AddinEnvironment.Setup("SmartNoiseCancelledAddin");

            if (on)
            {
                bool nret = AddinEnvironment.RequestKeepAlive();
                LogUtil.Logger.Info($"Exec RequestKeepAlive(),ret is: {nret.ToString()}");
            }
            else
            {
                AddinEnvironment.CancelKeepAlive();
                LogUtil.Logger.Info("After exec CancelKeepAlive ");
            }
        }

        /// <summary>
        /// Status codes sent to the plugin in bt_status_change messages.
        /// </summary>
        private enum DeviceStatus
        {
            Unknow = 0,
            UnconnectedUnpaired = 1,
            Paired = 2,
            Connected = 3,
            ConnectedUnpaired = 4,
            Removed = 5,
        }

        /// <summary>
        /// Splits arguments of the form key=value&amp;key=value. Items with no '=' are dropped, a
        /// value containing '=' keeps only its first part, and a repeated key makes Add throw.
        /// Always returns true. Example: "a=1&amp;buttonClicked=Connect" gives {a: 1,
        /// buttonClicked: Connect}.
        /// </summary>
        public bool GetNotificationArgumentsDictionary(string Input,  out Dictionary<string, string> arguments)
        {
            arguments = new Dictionary<string, string>();
            string toast_properties_separator = "&";
            string toast_property_separator = "=";
            var items = new List<string>(Input.Split(new[] { toast_properties_separator }, StringSplitOptions.None));
            foreach (string item in items)
            {

                string[] keyAndValue = item.Split(new[] { toast_property_separator }, StringSplitOptions.None);
                if (keyAndValue.Length >= 2)
                {
                    arguments.Add(keyAndValue[0], keyAndValue[1]);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the buttonClicked argument, or an empty string when it is absent.
        /// </summary>
        public string GetbuttonClickedValue(string notificationArguments)
        {
            string buttonClicked = "";
            Dictionary<string, string> arguments;
            GetNotificationArgumentsDictionary(notificationArguments, out arguments);
            string buttonClicked_key = "buttonClicked";
            if (arguments.ContainsKey(buttonClicked_key))
            {
                buttonClicked = arguments[buttonClicked_key];
            }
            return buttonClicked;
        }

        public enum ToastPopupWndType
        {
            UnknowPopup = 0,
            FirstPopup,
            ConnectedPopup,
        }

        /// <summary>
        /// Either machine type's id maps to the same popup kind, and any other id is UnknowPopup.
        /// </summary>
        public ToastPopupWndType GetToastPopupWndType(string toastId)
        {
            ToastPopupWndType toastWndType = ToastPopupWndType.UnknowPopup;

            if ((toastId == _firstConnectPopupToastId_SMB) || (toastId == _firstConnectPopupToastId_CONSUMER))
            {
                toastWndType = ToastPopupWndType.FirstPopup;
            }
            else if ((toastId == _connectedPopupToastId_SMB) || (toastId == _connectedPopupToastId_CONSUMER))
            {
                toastWndType = ToastPopupWndType.ConnectedPopup;
            }
            return toastWndType;
        }

        /// <summary>
        /// An UnknowPopup id shows nothing and returns false.
        /// </summary>
        private bool ToastPopupWndMain(string sID, Dictionary<string, string> placeholders)
        {
            bool bRet = false;

            ToastPopupWndType toastWndType = GetToastPopupWndType(sID);
            if (toastWndType == ToastPopupWndType.FirstPopup)
            {
                bRet = FirstConnectPopupWndHanle(sID, placeholders);
            }
            else if (toastWndType == ToastPopupWndType.ConnectedPopup)
            {
                bRet = NormalConnectedPopupWndHanle(sID, placeholders);
            }

            return bRet;
        }

        /// <summary>
        /// Keeps at most one first-connect toast. A dialog id saved in the registry is dismissed
        /// and cleared before the new toast is triggered, and the new id is then saved. Returns
        /// true only when the toast was triggered, came back with a dialog id, and that id was
        /// written. A trigger that succeeds without an id still returns false.
        /// </summary>
        private bool FirstConnectPopupWndHanle(string sID, Dictionary<string, string> placeholders)
        {
            bool bRet = false;

            string sPrevDialogId = GetToastDlgIdFromReg("FirstToastPopupDlgId");
            if (sPrevDialogId != "")
            {
                if (DismissToastPopupWndByDlgId(sPrevDialogId))
                {
                    LogUtil.Logger.Info("[FirstConnectPopupWndHanle] DismissToastPopupWndByDlgId() success!sPrevDlgId is: " + sPrevDialogId + "!");
                }
                else
                {
                    LogUtil.Logger.Info("[FirstConnectPopupWndHanle] DismissToastPopupWndByDlgId() fail!sPrevDlgId is: " + sPrevDialogId + "!");
                }

                if (SaveDlgId2Reg("FirstToastPopupDlgId", ""))
                {
                    LogUtil.Logger.Info("[FirstConnectPopupWndHanle] 1:SaveDlgId2Reg() success!");
                }
                else
                {
                    LogUtil.Logger.Info("[FirstConnectPopupWndHanle] 1:SaveDlgId2Reg() fail!");
                }
            }

            string sDialogId = "";
            if (ToastPopupWndImplMain(sID, placeholders, out sDialogId))
            {
                LogUtil.Logger.Info("[FirstConnectPopupWndHanle] ToastPopupWndImplMain() success!");
                if (sDialogId != "")
                {
                    bRet = SaveDlgId2Reg("FirstToastPopupDlgId", sDialogId);
                    if (bRet)
                    {
                        LogUtil.Logger.Info("[FirstConnectPopupWndHanle] 2:SaveDlgId2Reg() success!");
                    }
                    else
                    {
                        LogUtil.Logger.Info("[FirstConnectPopupWndHanle] 2:SaveDlgId2Reg() fail!");
                    }
                }
            }
            else
            {
                LogUtil.Logger.Info("[FirstConnectPopupWndHanle] ToastPopupWndImplMain() fail!");
            }

            return bRet;
        }

        /// <summary>
        /// Shows the connected toast only within _BT2BleConnectedMaxAllowSeconds of the recorded
        /// connect start and not on a hidden-for-today date. Example with a 30 s window and a 5 s
        /// minimum: a start 10 s ago leaves 20 s, so the timer dismisses the toast after 20 s; a
        /// start 28 s ago leaves 2 s, raised to 5 s; a start 31 s ago shows nothing. A start time
        /// of 0 makes the interval the whole epoch, so nothing shows.
        /// </summary>
        private bool NormalConnectedPopupWndHanle(string sID, Dictionary<string, string> placeholders)
        {
            bool bRet = false;

            long currentTimeStamp = GetCurrentTimeStamp();
            long BT2Ble_startTimeStampFromReg = GetBTConnectStartTimeFromReg();
            long dTimeStampInterval = currentTimeStamp - BT2Ble_startTimeStampFromReg;
            LogUtil.Logger.Info($"[NormalConnectedPopupWndHanle] Tcurrent is:{currentTimeStamp}，Treg is:{BT2Ble_startTimeStampFromReg},Td is:{dTimeStampInterval} !");
            if (dTimeStampInterval > _BT2BleConnectedMaxAllowSeconds)
            {
                LogUtil.Logger.Info($"[NormalConnectedPopupWndHanle] Td({dTimeStampInterval}) > _BT2BleConnectedMaxAllowSeconds({_BT2BleConnectedMaxAllowSeconds}),don't popup windows!");
                return bRet;
            }

            long TimeStampIntervalLeft = _BT2BleConnectedMaxAllowSeconds - dTimeStampInterval;
            LogUtil.Logger.Info($"[NormalConnectedPopupWndHanle] 1:Ty is:{TimeStampIntervalLeft}!");
            if (TimeStampIntervalLeft < _NormalConnectedMinDisplaySeconds)
            {
                TimeStampIntervalLeft = _NormalConnectedMinDisplaySeconds;
            }
            LogUtil.Logger.Info($"[NormalConnectedPopupWndHanle] 2:Ty is:{TimeStampIntervalLeft}!");

            if (NotDisplayPopupWndDueToHideForToday())
            {
                LogUtil.Logger.Info($"[NormalConnectedPopupWndHanle] NotDisplayPopupWndDueToHideForToday return true!");
                return bRet;
            }

            string sDialogId = "";
            if (ToastPopupWndImplMain(sID, placeholders, out sDialogId))
            {
                LogUtil.Logger.Info("[NormalConnectedPopupWndHanle] ToastPopupWndImplMain() success!");
                if (sDialogId != "")
                {
                    bRet = SaveDlgId2Reg("NormalToastPopupDlgId", sDialogId);
                    if (bRet)
                    {
                        LogUtil.Logger.Info("[NormalConnectedPopupWndHanle] 2:SaveDlgId2Reg() success!");
                        StartConnectedToastPopupWndDisplayTimer(TimeStampIntervalLeft);
                        // Zeroing the start time after a successful popup stops the same
                        // connection from producing a second connected toast.
                        ResetBTConnectStartTimeToReg();

                    }
                    else
                    {
                        LogUtil.Logger.Info("[NormalConnectedPopupWndHanle] 2:SaveDlgId2Reg() fail!");
                    }
                }
               
            }
            else
            {
                LogUtil.Logger.Info("[NormalConnectedPopupWndHanle] ToastPopupWndImplMain() fail!");
            }

            return bRet;
        }

        /// <summary>
        /// Arms the shared one-shot timer for the given number of seconds. The first call creates
        /// it and subscribes the handler, and later calls only change Interval, so the handler is
        /// attached once.
        /// </summary>
        private void StartConnectedToastPopupWndDisplayTimer(long seconds)
        {
            LogUtil.Logger.Info($"[StartConnectedToastPopupWndDisplayTimer] Enter:seconds is:{seconds} s!");
            if (_connectedToastWndDisplayTimer == null)
            {
                _connectedToastWndDisplayTimer = new System.Timers.Timer(seconds * 1000);
                _connectedToastWndDisplayTimer.Elapsed += OnConnectedPopupWndDisplayTimedEvent;
                _connectedToastWndDisplayTimer.AutoReset = false;
            }
            else
            {
                _connectedToastWndDisplayTimer.Interval = seconds * 1000;
            }

            LogUtil.Logger.Info($"[StartConnectedToastPopupWndDisplayTimer] Start timer,_connectedToastWndDisplayTimer.Interval is:{_connectedToastWndDisplayTimer.Interval} ms!");
            _connectedToastWndDisplayTimer.Enabled = true;
        }

        /// <summary>
        /// Runs when the one-shot timer elapses, on a thread-pool thread because the timer has no
        /// synchronizing object.
        /// </summary>
        private void OnConnectedPopupWndDisplayTimedEvent(Object source, ElapsedEventArgs e)
        {
            LogUtil.Logger.Info("[OnConnectedPopupWndDisplayTimedEvent] Time out event triggered!");
            DismissConnectedToastPopupWndInTimeout();
        }

        /// <summary>
        /// Clears the saved id even when the dismiss request fails. An empty id means the toast was
        /// already dismissed, for example on Bluetooth disconnect.
        /// </summary>
        private void DismissConnectedToastPopupWndInTimeout()
        {
            string sDlgId = GetToastDlgIdFromReg("NormalToastPopupDlgId");
            if (sDlgId != "")
            {
                if (DismissToastPopupWndByDlgId(sDlgId))
                {
                    LogUtil.Logger.Info("[DismissToastPopupWndInTimeout] DismissToastPopupWndByDlgId() success!DlgId is: " + sDlgId + "!");
                }
                else
                {
                    LogUtil.Logger.Info("[DismissToastPopupWndInTimeout] DismissToastPopupWndByDlgId() fail!DlgId is: " + sDlgId + "!");
                }

                if (SaveDlgId2Reg("NormalToastPopupDlgId", ""))
                {
                    LogUtil.Logger.Info("[DismissToastPopupWndInTimeout] SaveDlgId2Reg() success!");
                }
                else
                {
                    LogUtil.Logger.Info("[DismissToastPopupWndInTimeout] SaveDlgId2Reg() fail!");
                }
            }
            else
            {
                LogUtil.Logger.Info("[DismissToastPopupWndInTimeout] sDlgId is empty!Maybe is caused by bt disconnect!");
            }

        }

        /// <summary>
        /// Unlike the timeout path, this clears the saved id only after a successful dismiss. After
        /// a failed dismiss the id stays for the timer to try again.
        /// </summary>
        private void DismissConnectedToastPopupWndInBtDisconnected()
        {
            string sDlgId = GetToastDlgIdFromReg("NormalToastPopupDlgId");
            if (sDlgId != "")
            {
                if (DismissToastPopupWndByDlgId(sDlgId))
                {
                    LogUtil.Logger.Info("[DismissConnectedToastPopupWndInBtDisconnected] DismissToastPopupWndByDlgId() success!DlgId is: " + sDlgId + "!");
                    if (SaveDlgId2Reg("NormalToastPopupDlgId", ""))
                    {
                        LogUtil.Logger.Info("[DismissConnectedToastPopupWndInBtDisconnected] SaveDlgId2Reg() success!");
                    }
                    else
                    {
                        LogUtil.Logger.Info("[DismissConnectedToastPopupWndInBtDisconnected] SaveDlgId2Reg() fail!");
                    }
                }
                else
                {
                    LogUtil.Logger.Info("[DismissConnectedToastPopupWndInBtDisconnected] DismissToastPopupWndByDlgId() fail!DlgId is: " + sDlgId + "!");
                }
                
            }
            else
            {
                LogUtil.Logger.Info("[DismissConnectedToastPopupWndInBtDisconnected] sDlgId is empty!Maybe is not popup window!");
            }
        }

        /// <summary>
        /// Returns 0 when the value is missing or cannot be parsed, and
        /// NormalConnectedPopupWndHanle then finds itself outside the window.
        /// </summary>
        private long GetBTConnectStartTimeFromReg()
        {
            long lValue = 0;

            RegistryKey rootkey = Registry.CurrentUser;
            string KeyPath = _keyEarphoneTWS;
            string valueName = "ToastPopupStartTime";
            if (!GetRegValue(rootkey, KeyPath, valueName, out lValue))
            {
                LogUtil.Logger.Info("[GetBTConnectStartTimeFromReg] GetRegValue() fail!KeyPath is: " + KeyPath + ",valueName is: " + valueName + " ");
            }
            return lValue;
        }

        /// <summary>
        /// Stores the current epoch seconds as the connect start. A second copy is written under
        /// ToastPopupStartTimeCopy; its result is not checked, and the reset leaves it in place.
        /// </summary>
        private void SetBTConnectStartTimeToReg()
        {
            RegistryKey rootkey = Registry.CurrentUser;
            string KeyPath = _keyEarphoneTWS;
            string valueName = "ToastPopupStartTime";

            long currentTimeStamp = GetCurrentTimeStamp();

            if (!SetRegValue(rootkey, KeyPath, valueName, currentTimeStamp))
            {
                LogUtil.Logger.Info("[SetBTConnectStartTimeToReg] SetRegValue() fail!KeyPath is: " + KeyPath + ",valueName is: " + valueName + " ");
            }
            else
            {
                LogUtil.Logger.Info($"[SetBTConnectStartTimeToReg] SetRegValue() successful!KeyPath is: {KeyPath},valueName is: {valueName} ,Tcurrent is:{currentTimeStamp}!");
            }

            valueName = "ToastPopupStartTimeCopy";
            SetRegValue(rootkey, KeyPath, valueName, currentTimeStamp);
        }

        /// <summary>
        /// Writes 0, which puts any later connected popup outside the time window until a new start
        /// is recorded.
        /// </summary>
        private void ResetBTConnectStartTimeToReg()
        {
            RegistryKey rootkey = Registry.CurrentUser;
            string KeyPath = _keyEarphoneTWS;
            string valueName = "ToastPopupStartTime";
            long startTimeStamp = 0;
            if (!SetRegValue(rootkey, KeyPath, valueName, startTimeStamp))
            {
                LogUtil.Logger.Info("SetRegValue() fail!KeyPath is: " + KeyPath + ",valueName is: " + valueName + " ");
            }
            else
            {
                LogUtil.Logger.Info($"SetRegValue() successful!KeyPath is: {KeyPath},valueName is: {valueName} ,Tcurrent is:{startTimeStamp}!");
            }
        }

        /// <summary>
        /// Returns an empty string when the key or the value is missing, and callers read that as
        /// no toast showing.
        /// </summary>
        private string GetToastDlgIdFromReg(string valueName)
        {
            RegistryKey rootkey = Registry.CurrentUser;
            string KeyPath = _keyEarphoneTWS;

            string sValue = "";
            if (!GetRegValue(rootkey, KeyPath, valueName, out sValue))
            {
                LogUtil.Logger.Info("[GetToastDlgIdFromReg] GetRegValue() fail!KeyPath is: " + KeyPath + ",valueName is: " + valueName + " ");
            }
            return sValue;
        }

        /// <summary>
        /// Sends Dismiss-Message for the dialog id. It reports success only when the reply's result
        /// is Success.
        /// </summary>
        private bool DismissToastPopupWndByDlgId(string sId)
        {
            var rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Request
            {
                Contract = "SystemManagement.Messaging",
                Command = "Dismiss-Message",
                Payload = GenerateDismissMessagePayload(sId),
            };
            LogUtil.Logger.Info("[DismissToastPopupWndByDlgId] before exec rpcClient.MakeRequest(" + request.ToJson() + ")");
            var response = rpcClient.MakeRequest(request.ToJson());
            LogUtil.Logger.Info("[DismissToastPopupWndByDlgId] After Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + response);

            string strDlgId;
            return ParseContractReturnJsonStr(response, out strDlgId);
        }

        private string GenerateDismissMessagePayload(string sDlgId)
        {
            JObject payload = new JObject
            {
                ["toastDialogId"] = sDlgId,
            };
            return payload.ToString();
        }

        /// <summary>
        /// Always goes through Trigger-Message, so every registry-tracked popup takes its dialog id
        /// from the contract reply.
        /// </summary>
        private bool ToastPopupWndImplMain(string sID, Dictionary<string, string> placeholders, out string sDialogId)
        {
            sDialogId = "";
            return ToastPopupWndImplByTriggerMessage(sID, placeholders, out sDialogId);           
        }


        /// <summary>
        /// Carries one queued toast to a background thread, and each StartThread call starts a new
        /// thread.
        /// </summary>
        public class ToastPopupWndByQueueMessage
        {
            public string m_ToastID = "";
            public Dictionary<string, string> m_toastDict = new Dictionary<string, string>();

            public void StartThread()
            {
                Thread newThread = new Thread(ToastPopupWndThreadMethod);
                newThread.Start();
            }

            /// <summary>
            /// An empty placeholder dictionary is sent as null, and the queue result is only
            /// logged.
            /// </summary>
            private void ToastPopupWndThreadMethod()
            {
                if (m_toastDict.Count() > 0)
                {
                    LogUtil.Logger.Info("before exec MessagingHelper.QueueMessage(sID, dict1),sID is:" + (m_ToastID));
                    foreach (var d in m_toastDict)
                        LogUtil.Logger.Info("dict1.Key = " + d.Key + ", dict1.Value = " + d.Value);

                    // Queued for the same associated app that GenerateTriggerMessagePayload names.
                    if (MessagingHelper.QueueMessage(m_ToastID, m_toastDict, "E046963F.EvritraCompanion_k1h2ywk1493x8"))
                    {
                        LogUtil.Logger.Info("MessagingHelper.QueueMessage(sID, dict1)() success,queued by GenericMessagingAddin, and will be display later!!sID = " + m_ToastID);
                    }
                    else
                    {
                        LogUtil.Logger.Info("MessagingHelper.QueueMessage(sID, dict1) fail!sID = " + m_ToastID);
                    }
                }
                else
                {
                    if (MessagingHelper.QueueMessage(m_ToastID, null, "E046963F.EvritraCompanion_k1h2ywk1493x8"))
                    {
                        LogUtil.Logger.Info("QueueMessage() success,queued by GenericMessagingAddin, and will be display later!!sID = " + m_ToastID);
                    }
                    else
                    {
                        LogUtil.Logger.Info("QueueMessage() fail!sID = " + m_ToastID);
                    }
                }

            }

        }

        /// <summary>
        /// Fire-and-forget: returns true at once with an empty dialog id. The placeholder
        /// dictionary is handed over by reference, not copied.
        /// </summary>
        private bool ToastPopupWndImplByQueueMessage(string sID, Dictionary<string, string> placeholders, out string sDialogId)
        {
            sDialogId = "";

            ToastPopupWndByQueueMessage queuedPopup = new ToastPopupWndByQueueMessage();
            if (queuedPopup != null)
            {
                queuedPopup.m_ToastID = sID;
                queuedPopup.m_toastDict=placeholders;

                LogUtil.Logger.Info("Before exec obj1.StartThread()...");
                queuedPopup.StartThread();
                LogUtil.Logger.Info("After exec obj1.StartThread()...");
            }

            return true;
        }

        /// <summary>
        /// Triggers a toast through the messaging contract and returns the dialog id taken from the
        /// reply.
        /// </summary>
        private bool ToastPopupWndImplByTriggerMessage(string sID, Dictionary<string, string> placeholders, out string sDialogId)
        {
            sDialogId = "";
            var rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Request
            {
                Contract = "SystemManagement.Messaging",
                Command = "Trigger-Message",
                Payload = GenerateTriggerMessagePayload(sID, placeholders),
            };
            LogUtil.Logger.Info("before exec rpcClient.MakeRequest(" + request.ToJson() + ")");
            var response = rpcClient.MakeRequest(request.ToJson());
            LogUtil.Logger.Info("After Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + response);

            return ParseContractReturnJsonStr(response, out sDialogId);
        }

        /// <summary>
        /// Expects a reply like {"payload":{"result":"Success","toastDialogId":"…"}}, and the
        /// payload is parsed again from its text. Any parse error is caught and gives false. A
        /// Success without a toastDialogId gives true with an empty id.
        /// </summary>
        private bool ParseContractReturnJsonStr(string response, out string dlgId)
        {
            dlgId = "";
            bool bSuccess = false;
            try
            {

                JObject jObjectRes = JObject.Parse(response);

                if (jObjectRes != null && jObjectRes["payload"] != null)
                {
                    JObject jObjectPayload = JObject.Parse(jObjectRes["payload"].ToString());

                    if (jObjectPayload != null)
                    {
                        var token = jObjectPayload.SelectToken("result");
                        if (token != null)
                        {
                            if (token.Value<string>() == "Success")
                            {
                                bSuccess = true;
                                token = jObjectPayload.SelectToken("toastDialogId");
                                if (token != null)
                                {
                                    dlgId = token.Value<string>();
                                }
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("An error occurred while parsing JSON:(" + ex.Message + ")");
            }
            return bSuccess;
        }
        /// <summary>
        /// Builds the Trigger-Message payload from the toast id, the associated app, each
        /// placeholder as a key/value resource, and canPopupAtSameTime set to true. Example:
        /// {"%x%": "80%"} becomes resources [{key: "%x%", value: "80%"}].
        /// </summary>
        private string GenerateTriggerMessagePayload(string sDlgId, Dictionary<string, string> placeholders)
        {
            JArray resources = new JArray();
            foreach (KeyValuePair<string, string> pair in placeholders)
            {
                JObject resource = new JObject
                {
                    ["key"] = pair.Key,
                    ["value"] = pair.Value
                };
                resources.Add(resource);
            }

            JObject jsonObject = new JObject
            {
                ["id"] = sDlgId,
                ["associatedApp"] = "E046963F.EvritraCompanion_k1h2ywk1493x8",
                ["resources"] = resources,
                ["canPopupAtSameTime"] = true
            };
            return jsonObject.ToString();
        }

        /// <summary>
        /// An empty sDlgId clears the saved id by overwriting it; the value is not deleted.
        /// </summary>
        private bool SaveDlgId2Reg(string sValueName, string sDlgId)
        {
            RegistryKey rootkey = Registry.CurrentUser;
            string KeyPath = _keyEarphoneTWS;
            return SetRegValue(rootkey, KeyPath, sValueName, sDlgId);
        }

        /// <summary>
        /// Opens an existing subkey for writing and never creates it. A missing key or any
        /// exception gives false and is only logged.
        /// </summary>
        private static bool SetRegValue(RegistryKey rootkey, string KeyPath, string valueName, string value)
        {
            bool bRet = false;
            try
            {
                using (RegistryKey registryKey = rootkey.OpenSubKey(KeyPath, true))
                {
                    if (registryKey != null)
                    {
                        registryKey.SetValue(valueName, value, RegistryValueKind.String);
                        bRet = true;
                    }
                    else
                    {
                        LogUtil.Logger.Info("The registry key cannot be found。registryKeyPath: " + KeyPath + ", valueName1: " + valueName + "！");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("exception occurred: " + ex.Message);
            }
            return bRet;
        }

        /// <summary>
        /// Same as the string overload, but stores the value as a QWORD.
        /// </summary>
        private static bool SetRegValue(RegistryKey rootkey, string KeyPath, string valueName, long value)
        {
            bool bRet = false;
            try
            {
                using (RegistryKey registryKey = rootkey.OpenSubKey(KeyPath, true))
                {
                    if (registryKey != null)
                    {
                        registryKey.SetValue(valueName, value, RegistryValueKind.QWord);
                        bRet = true;
                    }
                    else
                    {
                        LogUtil.Logger.Info("The registry key cannot be found。registryKeyPath: " + KeyPath + ", valueName1: " + valueName + "！");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("exception occurred: " + ex.Message);
            }
            return bRet;
        }

        /// <summary>
        /// Returns true when the key exists even if the value is missing; value is then "".
        /// </summary>
        private static bool GetRegValue(RegistryKey rootkey, string KeyPath, string valueName, out string value)
        {
            value = "";
            bool bRet = false;


            try
            {
                using (RegistryKey registryKey = rootkey.OpenSubKey(KeyPath))
                {
                    if (registryKey != null)
                    {
                        object registryValue = registryKey.GetValue(valueName);
                        if (registryValue != null)
                        {
                            value = registryValue.ToString();
                        }
                        else
                        {
                            LogUtil.Logger.Info("Cannot find the registry key value。1:registryKeyPath: " + KeyPath + ", valueName1: " + valueName + "！");
                        }
                        bRet = true;
                    }
                    else
                    {
                        LogUtil.Logger.Info("Cannot find the registry key value。2:registryKeyPath: " + KeyPath + ", valueName1: " + valueName + "！");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("exception occurred: " + ex.Message);
            }

            return bRet;
        }

        /// <summary>
        /// Returns true only if the value exists and parses as Int64. Otherwise value stays 0,
        /// which callers treat as "unset".
        /// </summary>
        private static bool GetRegValue(RegistryKey rootkey, string KeyPath, string valueName, out long value)
        {
            value = 0;
            bool bRet = false;

            try
            {
                using (RegistryKey registryKey = rootkey.OpenSubKey(KeyPath))
                {
                    if (registryKey != null)
                    {
                        object registryValue = registryKey.GetValue(valueName);
                        if (registryValue != null)
                        {
                            value = Int64.Parse(registryValue.ToString());
                            bRet = true;
                        }
                        else
                        {
                            LogUtil.Logger.Info("Cannot find the registry key value。1:registryKeyPath: " + KeyPath + ", valueName1: " + valueName + "！");
                        }

                    }
                    else
                    {
                        LogUtil.Logger.Info("Cannot find the registry key value。2:registryKeyPath: " + KeyPath + ", valueName1: " + valueName + "！");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("exception occurred: " + ex.Message);
            }

            return bRet;
        }

        /// <summary>
        /// Unix epoch seconds. The local DateTime is converted together with its offset, so the
        /// result does not depend on the time zone.
        /// </summary>
        private static long GetCurrentTimeStamp()
        {
            return ((DateTimeOffset)DateTime.Now).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Resets the popup options to their defaults, then overrides each one present in the
        /// consumer or SMB section of config.json. A missing file or section keeps all defaults,
        /// and a key missing from the section keeps its own default.
        /// </summary>
        private void InitToastPopupWndOptParam()
        {
            _enableToastPopupWndOpt = 1;
            _NormalConnectedMinDisplaySeconds = 5;
            _BT2BleConnectedMaxAllowSeconds = 30;
            _popupAfterBleReconnect = 0;

            string sToastConfigJsonFile = GetTwsToastPopupConfig();
            JObject jsonObjectMain = GetJObjectByFile(sToastConfigJsonFile);
            if (jsonObjectMain == null)
            {
                return;
            }

            string strlable = "toastPopupWndOptimizeParamConsumer";
            if (_machineType == "SMB")
            {
                strlable = "toastPopupWndOptimizeParamSMB";
            }

            var token = jsonObjectMain.SelectToken(strlable);
            if (token == null)
            {
                return;
            }

            var enableOptToken = token.SelectToken("enableOpt");
            var maxAllowSecondsToken = token.SelectToken("connectedMaxAllowSeconds");
            var minDisplaySecondsToken = token.SelectToken("connectedMinDisplaySeconds");
            var popupAfterReconnectToken = token.SelectToken("popupAfterBleReconnect");
            if (enableOptToken != null)
            {
                _enableToastPopupWndOpt = enableOptToken.Value<int>();
            }
            if (maxAllowSecondsToken != null)
            {
                _BT2BleConnectedMaxAllowSeconds = maxAllowSecondsToken.Value<long>();
            }
            if (minDisplaySecondsToken != null)
            {
                _NormalConnectedMinDisplaySeconds = minDisplaySecondsToken.Value<long>();
            }
            if (popupAfterReconnectToken != null)
            {
                _popupAfterBleReconnect = popupAfterReconnectToken.Value<int>();
            }
        }

        /// <summary>
        /// Fills both family-prefix sets from config.json. An absent array leaves its set empty,
        /// but a value that is present and not an array makes the cast throw out of the
        /// constructor.
        /// </summary>
        private void InitIncludeFamilySet()
        {
            LogUtil.Logger.Info("Enter InitIncludeFamilySet()...");
            string sToastConfigJsonFile = GetTwsToastPopupConfig();
            JObject jsonObjectMain = GetJObjectByFile(sToastConfigJsonFile);
            if (jsonObjectMain == null)
            {
                LogUtil.Logger.Info("objMain is null.");
                return;
            }
            JArray includeFamilyConsumerArray = (JArray)jsonObjectMain["includeFamilyConsumer"];
            if (includeFamilyConsumerArray != null)
            {
                foreach (var item_comsumer in includeFamilyConsumerArray)
                {
                    _includeFamily.Add(item_comsumer.ToString());
                }
            }
            else
            {
                LogUtil.Logger.Info("includeFamilyConsumerArray is null!");
            }

            JArray includeFamilySMBArray = (JArray)jsonObjectMain["includeFamilySMB"];
            if (includeFamilySMBArray != null)
            {
                foreach (var item_SMB in includeFamilySMBArray)
                {
                    _includeFamilySMB.Add(item_SMB.ToString());
                }
            }
            else
            {
                LogUtil.Logger.Info("includeFamilySMBArray is null!");
            }
            LogUtil.Logger.Info("_includeFamily is:");
            foreach (var item_consumer in _includeFamily)
            {
                LogUtil.Logger.Info("item_consumer: " + item_consumer.ToString());
            }
            LogUtil.Logger.Info("_includeFamilySMB is:");
            foreach (var item_smb in _includeFamilySMB)
            {
                LogUtil.Logger.Info("item_SMB: " + item_smb.ToString());
            }

        }

        /// <summary>
        /// When the messaging service reports a displayed toast whose dialog id matches the saved
        /// first-connect id, the saved id is cleared. FirstConnectPopupWndHanle will then not try
        /// to dismiss that toast later.
        /// </summary>
        internal void MsgDisplayResultNotificationEventHandle(Event @event)
        {
            LogUtil.Logger.Info("Enter MsgDisplayResultNotificationEventHandle()...");
            if (_isInWhiteList == false || _isAbility == false)
            {
                LogUtil.Logger.Info("Error _isInWhiteList == false || _isAbility == false!!!");
                return;
            }

            JObject eventOjbect = JObject.Parse(@event.EventArgs);
            if (eventOjbect != null)
            {
                string dialogId = "";
                if (eventOjbect.SelectToken("toastDialogId") != null)
                {
                    dialogId = eventOjbect.SelectToken("toastDialogId").Value<string>();
                }

                string sFirstDlgId = GetToastDlgIdFromReg("FirstToastPopupDlgId");
                if (sFirstDlgId != "" && sFirstDlgId == dialogId)
                {
                    if (SaveDlgId2Reg("FirstToastPopupDlgId", ""))
                    {
                        LogUtil.Logger.Info("SaveDlgId2Reg() success!");
                    }
                    else
                    {
                        LogUtil.Logger.Info("SaveDlgId2Reg() fail!");
                    }
                }
            }
            else
            {
                LogUtil.Logger.Info("eventOjbect = JObject.Parse(@event.EventArgs) fail!");
            }

            LogUtil.Logger.Info("Exit MsgDisplayResultNotificationEventHandle()...");

        }

        /// <summary>
        /// Result of the last firmware update as stored in the registry; 0 when missing or not
        /// parsable.
        /// </summary>
        private long GetPrevUpdResultFromReg()
        {
            long lValue = 0;

            RegistryKey rootkey = Registry.CurrentUser;
            string KeyPath = _keyEarphoneTWS;
            string valueName = "prevUpdResult";
            if (!GetRegValue(rootkey, KeyPath, valueName, out lValue))
            {
                LogUtil.Logger.Info("GetRegValue(prevUpdResult) fail!KeyPath is: " + KeyPath + ",valueName is: " + valueName + " ");
            }
            return lValue;
        }

        /// <summary>
        /// Reason 5 when both gates fail, 4 when only the whitelist fails, and 3 when only the
        /// ability check fails. GetStatus calls this only after a gate has failed, so it never
        /// receives 0.
        /// </summary>
        private long GetNotAllowUpdReason()
        {
            long reason = 0;
            if (!_isInWhiteList && !_isAbility)
            {
                reason = 5;
            }
            else if (!_isInWhiteList)
            {
                reason = 4;
            }
            else if (!_isAbility)
            {
                reason = 3;
            }

            return reason;
        }

        /// <summary>
        /// Parses the plugin's get_tws_fw reply and returns an empty string when fw_version is
        /// absent. A reply that is not JSON throws.
        /// </summary>
        private string GetTWSFwVersion()
        {
            string strVer = "";
            JObject jsonObject = JObject.Parse(EarphoneTwsWrap.Instance.SyncSendMsg("get_tws_fw", ""));
            if (jsonObject.SelectToken("fw_version") != null)
            {
                strVer = jsonObject.SelectToken("fw_version").Value<string>();
            }
            return strVer;
        }

        /// <summary>
        /// Resets the update parameters to their defaults, then applies the consumer or SMB
        /// section. UseQaEnvironment turns on only for values above 0.
        /// </summary>
        private void InitTwsFirmwareUpdParam()
        {
            _twsFwUpdRemoveFromShelf = 0;
            _UseQaEnvironment = false;
            //defaul GetUDSServerFWVersionMaxTime,FwDownloadMaxTime,FwInstallMaxTime,FwDownloadUpdPercentInterval,FwUpgradeUpdPercentInterval
            _GetUDSServerFWVersionMaxTime = 6;
            _FwDownloadMaxTime = 240;
            _FwInstallMaxTime = 120;
            _FwDownloadUpdPercentInterval = 1000;
            _FwUpgradeUpdPercentInterval = 1000;
            string sToastConfigJsonFile = GetTwsToastPopupConfig();
            JObject jsonObjectMain = GetJObjectByFile(sToastConfigJsonFile);
            if (jsonObjectMain == null)
            {
                return;
            }

            string strlable = "twsFirmwareUpdParamConsumer";
            if (_machineType == "SMB")
            {
                strlable = "twsFirmwareUpdParamSMB";
            }

            var token = jsonObjectMain.SelectToken(strlable);
            if (token == null)
            {
                return;
            }

            var removeFromShelfToken = token.SelectToken("removeFromShelf");
            if (removeFromShelfToken != null)
            {
                _twsFwUpdRemoveFromShelf = removeFromShelfToken.Value<int>();
            }

            var useQaEnvironmentToken = token.SelectToken("UseQaEnvironment");
            if (useQaEnvironmentToken != null)
            {
                if (useQaEnvironmentToken.Value<int>() > 0)
                {
                    _UseQaEnvironment = true;
                }

            }

            var limitToken = token.SelectToken("GetUDSServerFWVersionMaxTime");
            if (limitToken != null)
            {
                _GetUDSServerFWVersionMaxTime = limitToken.Value<int>();
            }
            limitToken = token.SelectToken("FwDownloadMaxTime");
            if (limitToken != null)
            {
                _FwDownloadMaxTime = limitToken.Value<int>();
            }
            limitToken = token.SelectToken("FwInstallMaxTime");
            if (limitToken != null)
            {
                _FwInstallMaxTime = limitToken.Value<int>();
            }
            limitToken = token.SelectToken("FwDownloadUpdPercentInterval");
            if (limitToken != null)
            {
                _FwDownloadUpdPercentInterval = limitToken.Value<int>();
            }
            limitToken = token.SelectToken("FwUpgradeUpdPercentInterval");
            if (limitToken != null)
            {
                _FwUpgradeUpdPercentInterval = limitToken.Value<int>();
            }
        }

        /// <summary>
        /// Creates the SmartShare capability key if needed, then writes SmartShare as "0", since
        /// enableSmartShare is fixed at false.
        /// </summary>
        public void InitSmartShareRegistry()
        {
            bool enableSmartShare = false;
            
            EnsureRegistryKeyExists(_keySmartShare);
            RegistryKey rootkey = Registry.CurrentUser;
            string KeyPath = _keySmartShare;
            string valueName = "SmartShare";
            string value = enableSmartShare ? "1" : "0";
            SetRegValue(rootkey, KeyPath, valueName, value);
        }

        /// <summary>
        /// Opens the key read-only to test whether it exists and creates it only when absent.
        /// Errors are logged, not thrown.
        /// </summary>
        private void EnsureRegistryKeyExists(string registryPath)
        {
            try
            {
                using (RegistryKey UserKey = Registry.CurrentUser.OpenSubKey(registryPath))
                {
                    if (UserKey == null)
                    {
                        using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(registryPath))
                        {
                            LogUtil.Logger.Info("CreateSubKey(" + registryPath + ") success!");
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Info("Registry Item (" + registryPath + ") existed!");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Operate registry err(" + ex.Message + ") ");
            }
        }

        /// <summary>
        /// Reports the version from get_tws_fw_ex as fw_version_server. It queries this only when
        /// both gates pass and get_tws_connect reports status 2; otherwise the field stays empty.
        /// error_code is 0 in every case.
        /// </summary>
        internal string GetFwVersion()
        {
            LogUtil.Logger.Info("Enter GetFwVersion()...");
            JObject sendData = new JObject();
            sendData["cmd"] = "GetFwVersion";


            sendData["bt_addr"] = "";
            sendData["fw_version_server"] = "";
            if (_isInWhiteList == true && _isAbility == true)
            {
                string connect = EarphoneTwsWrap.Instance.SyncSendMsg("get_tws_connect", "");
                LogUtil.Logger.Info("Call get_tws_connect，return connect is:(" + connect + ")...");
                JObject jsonObjectFirst = JObject.Parse(connect);
                if (jsonObjectFirst.SelectToken("bt_addr") != null)
                {
                    sendData["bt_addr"] = jsonObjectFirst.SelectToken("bt_addr").Value<string>();
                }
                int connect_status = 0;
                if (jsonObjectFirst.SelectToken("connect_status") != null)
                {
                    connect_status = jsonObjectFirst.SelectToken("connect_status").Value<int>();
                }
                LogUtil.Logger.Info($"connect_status is:({connect_status})...");

                if (connect_status == 2)
                {
                    string strFw = EarphoneTwsWrap.Instance.SyncSendMsg("get_tws_fw_ex", "");
                    
                    JObject jsonfw = JObject.Parse(strFw);
                    if (jsonfw.SelectToken("fw_version") != null)
                    {
                        sendData["fw_version_server"] = jsonfw.SelectToken("fw_version").Value<string>();
                    } else
                    {
                        LogUtil.Logger.Info("get_tws_fw_ex cannot get fw_version_server, result is(" + strFw + ")!");
                    }
                } else
                {
                    LogUtil.Logger.Info($"Cannot get fw_version_server because connect_status({connect_status}) !=2!");
                }
            } else
            {
                LogUtil.Logger.Info($"_isInWhiteList is({_isInWhiteList}) and _isAbility is ({_isAbility})!");
            }

            sendData["error_code"] = 0;
            return sendData.ToString();
        }

        /// <summary>
        /// Takes a JSON array and reads version from its first element. An empty array, a missing
        /// field, or any parse or cast error gives an empty string.
        /// </summary>
        private string GetFwVersionFromJsonStr(string sJsonStr)
        {
            string fwVersion = "";

            try
            {
                // Parse the JSON string into a JArray object
                JArray jsonArray = JArray.Parse(sJsonStr);
                if (jsonArray != null &&  jsonArray.Count > 0)
                {
                    JObject jsonObject = (JObject)jsonArray[0];
                    if (jsonObject != null &&  (jsonObject.SelectToken("version") != null))
                    {
                        fwVersion = jsonObject.SelectToken("version").Value<string>();
                    }
                }              
             
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("An error occurred while parsing JSON:(" + ex.Message + ")");
            }


            return fwVersion;
        }
        /// <summary>
        /// Same shape as GetFwVersionFromJsonStr, but reads cdnDownloadUri.
        /// </summary>
        private string GetDownloadUriFromJsonStr(string sJsonStr)
        {
            string downloadUri = "";

            try
            {
                // Parse the JSON string into a JArray object
                JArray jsonArray = JArray.Parse(sJsonStr);
                if (jsonArray != null && jsonArray.Count > 0)
                {
                    JObject jsonObject = (JObject)jsonArray[0];
                    if (jsonObject != null && (jsonObject.SelectToken("cdnDownloadUri") != null))
                    {
                        downloadUri = jsonObject.SelectToken("cdnDownloadUri").Value<string>();
                    }
                }

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("An error occurred while parsing JSON:(" + ex.Message + ")");
            }


            return downloadUri;
        }

        private string GetFwFileSizeFromJsonStr(string sJsonStr)
        {
            return "";
        }

        /// <summary>
        /// The argument is ignored, and the answer comes from config.json through
        /// InitTwsFirmwareUpdParam.
        /// </summary>
        private string GetUseQaEnvironment(string sJsonStr)
        {
            string strUseQAEnv = "0";//use default as 0
            if(_UseQaEnvironment)
            {
                strUseQAEnv = "1";
            }
            return strUseQAEnv;
        }
        /// <summary>
        /// Returns CONSUMER, SMB or an empty string, as set by IsInWhiteList.
        /// </summary>
        private string GetSoftwareType(string sJsonStr)
        {
            return _machineType;
        }

        /// <summary>
        /// Reads hashInfo.value from the first array element. A missing hashInfo gives an empty
        /// string, and a hashInfo that is not an object fails the cast, which is caught and also
        /// gives an empty string.
        /// </summary>
        private string GetFileSha256FromJson(string sJsonStr)
        {
            string FileSha256 = "";

            try
            {
                // Parse the JSON string into a JArray object
                JArray jsonArray = JArray.Parse(sJsonStr);
                if (jsonArray != null && jsonArray.Count > 0)
                {
                    JObject jsonObject = (JObject)jsonArray[0];
                    if (jsonObject != null)
                    {
                        JObject item = (JObject)jsonObject["hashInfo"];
                        if (item != null && (item.SelectToken("value") != null))
                        {
                            FileSha256 = item.SelectToken("value").Value<string>();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("An error occurred while parsing JSON:(" + ex.Message + ")");
            }


            return FileSha256;
        }

        /// <summary>
        /// Asks the plugin to download and install firmware only when both gates pass. The reply
        /// carries status "1" and error_code 0 in every case, whether or not the request was sent.
        /// </summary>
        internal string DownloadInstallFW()
        {
            JObject sendData = new JObject();
            sendData["cmd"] = "DownloadInstallFW";
            sendData["bt_addr"] = "";
            sendData["status"] = "1";
            LogUtil.Logger.Info("Enter DownloadInstallFW()...");
            if (_isInWhiteList == true && _isAbility == true)
            {
                string connect = EarphoneTwsWrap.Instance.SyncSendMsg("get_tws_connect", "");
                LogUtil.Logger.Info("Call get_tws_connect，return connect is:(" + connect + ")...");
                JObject jsonObjectFirst = JObject.Parse(connect);
                if (jsonObjectFirst.SelectToken("bt_addr") != null)
                {
                    sendData["bt_addr"] = jsonObjectFirst.SelectToken("bt_addr").Value<string>();
                }
                EarphoneTwsWrap.Instance.SyncSendMsg("download_install_fw", "");
            }


            sendData["error_code"] = 0;
            return sendData.ToString();
        }




        /// <summary>
        /// Queries the plugin again so that _isAbility, which every gate reads, is refreshed. The
        /// whitelist is not evaluated again.
        /// </summary>
        public bool GetEarphoneTWSAbility()
        {
            _isAbility = IsAbility();
            return (_isInWhiteList && _isAbility);
        }

        /// <summary>
        /// Pass-throughs to the plugin for the PC Bluetooth adapter switch, and the replies are
        /// returned unchanged.
        /// </summary>
        public string get_pcbtadapter_switch()
        {
            return EarphoneTwsWrap.Instance.SyncSendMsg("get_pcbtadapter_switch", "");
        }

        public string set_pcbtadapter_switch(string sParam)
        {
            return EarphoneTwsWrap.Instance.SyncSendMsg("set_pcbtadapter_switch", sParam);
        }

        public void RemindMe2HoursOr24Hours(string sUIAction)
        {
            int nSleepTime = 0;
            
            JObject jsonObject = JObject.Parse(sUIAction);
            if (jsonObject != null)
            {
                var token = jsonObject.SelectToken("cmd");
                if (token != null)
                {
                    var scmd = token.Value<string>();
                }

                token = jsonObject.SelectToken("action");
                if (token != null)
                {
                    var saction = token.Value<string>();
                }
            }

            if (nSleepTime > 0)
            {
                LogUtil.Logger.Info($"RemindMe2HoursOr24Hours befor sleep({nSleepTime} ms)...");
                Thread.Sleep(nSleepTime);
                LogUtil.Logger.Info($"RemindMe2HoursOr24Hours after sleep({nSleepTime} ms)...");
            }
        }

        /// <summary>
        /// Reads cmd from the plugin's JSON, and data that is not JSON throws. The launch is not
        /// awaited.
        /// </summary>
        private void GarneVel3Handle(string data)
        {
            LogUtil.Logger.Info("[GarneVel3Handle] data is:" + data);

            JObject jsonObject = JObject.Parse(data);
            string cmd = "";
            if (jsonObject.SelectToken("cmd") != null)
            {
                cmd = jsonObject.SelectToken("cmd").Value<string>();
            }

            // An empty cmd launches nothing. Otherwise the plugin's cmd is appended to the
            // evritra-vantage3: scheme as is.
            if (cmd != "")
            {
                cmd = "evritra-vantage3:" + cmd;
                LogUtil.Logger.Info("[GarneVel3Handle] cmd is:" + cmd);

                Launcher.LaunchUriAsync(new Uri(cmd));
            }

        }

        /// <summary>
        /// Relays the plugin's progress data unchanged as the upgrade-percent event and retries
        /// once on a nonzero return.
        /// </summary>
        private void UpgradePercentHandle(string data)
        {
            LogUtil.Logger.Info("[UpgradePercentHandle] data is:" + data);

            Event eventToFire = new Event()
            {
                Name = EarphoneTWSUpgradePercentEventName,
                EventArgs = data,
            };
            int nRet = EventHelper.FireCustomEvent(eventToFire);
            LogUtil.Logger.Info($"[UpgradePercentHandle] 1:After exec EventHelper.FireCustomEvent(),nRet is: = {nRet}!");
            if (0 != nRet)
            {
                nRet = EventHelper.FireCustomEvent(eventToFire);
                LogUtil.Logger.Info($"[UpgradePercentHandle] 2:After exec EventHelper.FireCustomEvent(),nRet is: = {nRet}!");
            }

        }

        /// <summary>
        /// Returns the named limit as a decimal string, and an unknown name returns "0". Example:
        /// "FwDownloadMaxTime" with no config override returns "240".
        /// </summary>
        private string GetTwsFirmwareUpdParam(string sInput)
        {
            string strRet = "0";

            if (sInput == "GetUDSServerFWVersionMaxTime")
            {
                strRet = _GetUDSServerFWVersionMaxTime.ToString();
            }
            else if (sInput == "FwDownloadMaxTime")
            {
                strRet = _FwDownloadMaxTime.ToString();
            }
            else if (sInput == "FwInstallMaxTime")
            {
                strRet = _FwInstallMaxTime.ToString();
            }
            else if (sInput == "FwDownloadUpdPercentInterval")
            {
                strRet = _FwDownloadUpdPercentInterval.ToString();
            }
            else if (sInput == "FwUpgradeUpdPercentInterval")
            {
                strRet = _FwUpgradeUpdPercentInterval.ToString();
            }

            return strRet;

        }

        /// <summary>
        /// Extracts into the directory that contains the zip file and returns "0" on success or
        /// "-1" on any exception. The overload used does not overwrite, so an entry whose file
        /// already exists makes extraction fail.
        /// </summary>
        public string ExtractZipFile(string zipFilePath)
        {
            // Specify the directory to extract the contents to
            string sExtractDir = System.IO.Path.GetDirectoryName(zipFilePath);

            string sRet = "-1";

            try
            {
                if (!Directory.Exists(sExtractDir))
                {
                    Directory.CreateDirectory(sExtractDir);
                }

                ZipFile.ExtractToDirectory(zipFilePath, sExtractDir);
                LogUtil.Logger.Info("ExtractZipFile(" + zipFilePath + ") Successfully!");
                sRet = "0";
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("ExtractZipFile(" + zipFilePath + ") fail,Error msg:" + ex.Message + "!");
            }

            return sRet;
        }

        /// <summary>
        /// Records the current time as the hide-for-today stamp.
        /// </summary>
        public void HideForTodayHandle()
        {
            SetHideForDayDateAndTimeToReg();
        }

        private void SetHideForDayDateAndTimeToReg()
        {

            RegistryKey rootkey = Registry.CurrentUser;
            string KeyPath = _keyEarphoneTWS;
            string valueName = "HideForDayDateAndTime";

            long currentTimeStamp = GetCurrentTimeStamp();

            if (!SetRegValue(rootkey, KeyPath, valueName, currentTimeStamp))
            {
                LogUtil.Logger.Info("[SetHideForDayDateAndTimeToReg] SetRegValue() fail!KeyPath is: " + KeyPath + ",valueName is: " + valueName + " ");
            }
            else
            {
                LogUtil.Logger.Info($"[SetHideForDayDateAndTimeToReg] SetRegValue() successful!KeyPath is: {KeyPath},valueName is: {valueName} ,Tcurrent is:{currentTimeStamp}!");
            }

        }

        /// <summary>
        /// True only when a stamp exists and falls on the same local calendar date as now; a stamp
        /// of 0 never hides.
        /// </summary>
        private bool NotDisplayPopupWndDueToHideForToday()
        {
            bool bRet = false;

            long secondLong = GetHideForDayDateAndTimeFromReg();

            if (secondLong > 0)
            {
                long firstLong = GetCurrentTimeStamp();

                bRet = IsSameDay(secondLong, firstLong);
            }

            return bRet;
        }

        /// <summary>
        /// Compares local calendar dates. Example: a stamp at 23:50 and a check at 00:10 the next
        /// day fall on different dates, so the toast shows again.
        /// </summary>
        private bool IsSameDay(long unixTimestamp1, long unixTimestamp2)
        {
            var date1 = DateTimeOffset.FromUnixTimeSeconds(unixTimestamp1).ToLocalTime().DateTime.Date;
            var date2 = DateTimeOffset.FromUnixTimeSeconds(unixTimestamp2).ToLocalTime().DateTime.Date;
            return date1 == date2;
        }

        /// <summary>
        /// 0 when the value is missing or cannot be parsed.
        /// </summary>
        private long GetHideForDayDateAndTimeFromReg()
        {
            long lValue = 0;

            RegistryKey rootkey = Registry.CurrentUser;
            string KeyPath = _keyEarphoneTWS;
            string valueName = "HideForDayDateAndTime";
            if (!GetRegValue(rootkey, KeyPath, valueName, out lValue))
            {
                LogUtil.Logger.Info("[GetHideForDayDateAndTimeFromReg] GetRegValue() fail!KeyPath is: " + KeyPath + ",valueName is: " + valueName + " ");
            }
            return lValue;
        }

        /// <summary>
        /// Asks the plugin for remindTime and returns it as an int, or 0 when the field is absent.
        /// A value above int.MaxValue makes Convert.ToInt32 throw, and a reply that is not JSON
        /// throws from Parse.
        /// </summary>
        public int GetRemindTime()
        {
            LogUtil.Logger.Info("begin exec GetRemindTime()...");

            int uRemindTime = 0;
            string strParam  = string.Empty;
            string strResponse = EarphoneTwsWrap.Instance.SyncSendMsg("GetRemindmelaterMilliSeconds", strParam);
            LogUtil.Logger.Info($"strResponse is {strResponse}...");
            JObject jsonObject = JObject.Parse(strResponse);
            if (jsonObject != null)
            {
                if (jsonObject["remindTime"]!=null)
                {
                    uRemindTime = Convert.ToInt32(jsonObject["remindTime"].Value<ulong>());
                    LogUtil.Logger.Info($"uRemindTime is:{uRemindTime}");
                }
                else
                {
                    LogUtil.Logger.Info("jsonObject[\"remindTime\"] == null");
                }
            }
            else
            {
                LogUtil.Logger.Info("jsonObject == null");
            }
            
            return uRemindTime;
        }
    }
}
