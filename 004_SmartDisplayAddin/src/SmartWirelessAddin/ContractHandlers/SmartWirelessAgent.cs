/*
 * Wraps a native wireless library and exposes its repair, auto-repair, access-point switch and
 * Wi-Fi list operations through one lazily created instance. The constructor registers managed
 * callbacks with the library and initializes its plugin. It then picks a toast ID and an
 * associated app by checking installed-app filters. Finally it starts a background task that reads
 * the repair state, brings the shared AddinStatusMgr feature flags in line with it, queries a
 * Wi-Fi security RPC contract and sets the init flag. The library calls back into FnSeCallback_IMP
 * to show or dismiss toasts and to fetch scan results, and those requests go out as RpcClient
 * contract calls. A separate region checks a WMI capability, writes a per-user flag, checks that a
 * manifest is signed and then launches a game tool executable.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Management;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SmartDisplayAddin.AddinStatusMgrHandlers;
using Evritra.CertificateValidation;
using GarneVel;

namespace SmartWirelessAddin.ContractHandlers
{
    /// <summary>
    /// Singleton: the constructor is private and instances come only from GetInstance. Native
    /// registration and plugin init therefore happen once per process, not once per caller.
    /// </summary>
    public class SmartWirelessAgent
    {

        /// <summary>
        /// Stores the flag that GetNetCardStatus returns. Nothing else in this class reads or acts
        /// on it.
        /// </summary>
        public void SetNetCardStatus(bool status)
        {
            _isNetCardExist = status;
        }

        public bool GetNetCardStatus()
        {
            return _isNetCardExist;
        }

        #region dll imports
        /// <summary>
        /// Signature the native library uses to report a type/value pair. DeleCallback_IMP
        /// implements it and forwards the pair to EventChanged.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleCallback(int type, int value);

        /// <summary>
        /// Signature for log lines coming from the native library. DeleLogCallback_IMP implements
        /// it and forwards each line to EventLogChanged.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleLogCallback(string log);

        /// <summary>
        /// Strings are marshalled as Unicode. FnSeCallback_IMP implements this and returns 0 when
        /// the requested action succeeded and -1 otherwise. repLen is the response size the native
        /// side will accept.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate int _fnsecallback(string strmodule, string action, string data, ref string response, int repLen);

        /// <summary>
        /// These managed delegate types let each native entry point be bound to either its 64 or 86
        /// import once, so callers never branch on process bitness themselves.
        /// </summary>
        public delegate int DelSEPluginAction(string action, string param, ref string response);

        public delegate int DelSEPluginInit(string strmodule, _fnsecallback callback);

        public delegate int DelSWGetRepairStatus(ref int status, ref int count);

        public delegate int DelSWRegisterCallback(DeleCallback callback);

        public delegate int DelSWRegisterLogCallback(DeleLogCallback callback);

        public delegate int DelSWSetAutoRepair(int status);

        public delegate int DelSWStartManualRepair();

        public delegate int DelSWUnDoRepair(int status, int val);

        public delegate int DelSWUnlockRecovery();

        /// <summary>
        /// Each entry point is declared twice, once against NativeDllName64 and once against
        /// NativeDllName86. The search is limited to the assembly directory, and the relative names
        /// resolve into subfolders of it.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName64, EntryPoint = "SWRegisterCallback", ExactSpelling = false)]
        private static extern int SWRegisterCallback64(DeleCallback callback);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName64, EntryPoint = "SWRegisterLogCallback", ExactSpelling = false)]
        private static extern int SWRegisterLogCallback64(DeleLogCallback callback);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName64, EntryPoint = "SWGetRepairStatus", ExactSpelling = false)]
        private static extern int SWGetRepairStatus64(ref int status, ref int count);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName64, EntryPoint = "SWSetAutoRepair", ExactSpelling = false)]
        private static extern int SWSetAutoRepair64(int status);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName64, EntryPoint = "SWUnlock", ExactSpelling = false)]
        private static extern int SWUnlockRecvoery64();

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName86, EntryPoint = "SWUnlock", ExactSpelling = false)]
        private static extern int SWUnlockRecvoery86();

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName64, EntryPoint = "SWStartManualRepair", ExactSpelling = false)]
        private static extern int SWStartManualRepair64();

        /// <summary>
        /// ExactSpelling = true makes the runtime look up only this exact export name. The imports
        /// marked false may also be matched under a charset-suffixed name.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName64, EntryPoint = "se_plugin_init", ExactSpelling = true)]
        private static extern int SEPluginInit64(string strmodule, _fnsecallback callback);

        /// <summary>
        /// The response is passed by ref, so the string goes in and whatever the native side hands
        /// back is marshalled out again into the caller's variable.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName64, EntryPoint = "se_plugin_action", ExactSpelling = true)]
        private static extern int SEPluginAction64(string szAction, string szParamter, ref string szResp);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName64, EntryPoint = "SWUnDoRepair", ExactSpelling = false)]
        private static extern int SWUnDoRepair64(int step, int val);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName86, EntryPoint = "SWRegisterCallback", ExactSpelling = false)]
        private static extern int SWRegisterCallback86(DeleCallback callback);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName86, EntryPoint = "SWRegisterLogCallback", ExactSpelling = false)]
        private static extern int SWRegisterLogCallback86(DeleLogCallback callback);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName86, EntryPoint = "SWGetRepairStatus", ExactSpelling = false)]
        private static extern int SWGetRepairStatus86(ref int status, ref int count);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName86, EntryPoint = "SWSetAutoRepair", ExactSpelling = false)]
        private static extern int SWSetAutoRepair86(int status);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName86, EntryPoint = "SWStartManualRepair", ExactSpelling = false)]
        private static extern int SWStartManualRepair86();

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName86, EntryPoint = "SWUnDoRepair", ExactSpelling = false)]
        private static extern int SWUnDoRepair86(int step, int val);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName86, EntryPoint = "se_plugin_init", ExactSpelling = true)]
        private static extern int SEPluginInit86(string strmodule, _fnsecallback callback);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName86, EntryPoint = "se_plugin_action", ExactSpelling = true)]
        private static extern int SEPluginAction86(string szAction, string szParamter, ref string szResp);

        /// <summary>
        /// Has only a NativeDllName64 declaration and no 86 counterpart. StartSEGameTool calls it
        /// directly, not through a selector field.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(NativeDllName64, EntryPoint="StartExe", ExactSpelling = false)]
        private static extern int StartExe(string path);

        /// <summary>
        /// Evaluated once when the type is initialized. Environment.Is64BitProcess picks the 64 or
        /// 86 import, and every later call in this class goes through these fields.
        /// </summary>
        private static readonly DelSWRegisterCallback SWRegisterCallback = Environment.Is64BitProcess ? new DelSWRegisterCallback(SWRegisterCallback64) : new DelSWRegisterCallback(SWRegisterCallback86);
        private static readonly DelSWRegisterLogCallback SWRegisterLogCallback = Environment.Is64BitProcess ? new DelSWRegisterLogCallback(SWRegisterLogCallback64) : new DelSWRegisterLogCallback(SWRegisterLogCallback86);

        private static readonly DelSWGetRepairStatus SWGetRepairStatus = Environment.Is64BitProcess ?
            new DelSWGetRepairStatus(SWGetRepairStatus64) : new DelSWGetRepairStatus(SWGetRepairStatus86);

        private static readonly DelSWSetAutoRepair SWSetAutoRepair = Environment.Is64BitProcess ?
            new DelSWSetAutoRepair(SWSetAutoRepair64) : new DelSWSetAutoRepair(SWSetAutoRepair86);

        private static readonly DelSWUnlockRecovery SWUnlockRecovery = Environment.Is64BitProcess ? 
            new DelSWUnlockRecovery(SWUnlockRecvoery64) : new DelSWUnlockRecovery(SWUnlockRecvoery86);
        private static readonly DelSWStartManualRepair SWStartManualRepair = Environment.Is64BitProcess ?
            new DelSWStartManualRepair(SWStartManualRepair64) : new DelSWStartManualRepair(SWStartManualRepair86);
        
        private static readonly DelSWUnDoRepair SWUnDoRepair = Environment.Is64BitProcess ?
            new DelSWUnDoRepair(SWUnDoRepair64) : new DelSWUnDoRepair(SWUnDoRepair86);

        private static readonly DelSEPluginInit SEPluginInit = Environment.Is64BitProcess ?
            new DelSEPluginInit(SEPluginInit64) : new DelSEPluginInit(SEPluginInit86);

        private static readonly DelSEPluginAction SEPluginAction = Environment.Is64BitProcess ?
            new DelSEPluginAction(SEPluginAction64) : new DelSEPluginAction(SEPluginAction86);
        /// <summary>
        /// Raised from inside the native callback, on whatever thread the library uses. Subscribers
        /// must not assume they are on a UI or caller thread.
        /// </summary>
        public static event DeleCallback EventChanged;

        public static event DeleLogCallback EventLogChanged;


        /// <summary>
        /// These static fields hold the exact delegate objects handed to native code, which keeps
        /// them reachable for the lifetime of the type. The native side's function pointers stay
        /// valid only while these references live, so they must not be cleared or replaced while
        /// the library may still call back.
        /// </summary>
        private static DeleCallback deleCallbackHand;

        private static DeleLogCallback deleLogCallbackHand;

        private static _fnsecallback fnsecallback;

        #endregion

        /// <summary>
        /// Set to true only as the last step of the background task in Initialize. If anything in
        /// that task throws, it stays false.
        /// </summary>
        private bool _isInited = false;

        public bool _isNetCardExist = true;
        /// <summary>
        /// HKLM key where UpdateReg writes StatusKey and GetStats reads it back. The same path is
        /// read in GetWifiSwitchStateFromWifiSecure for a force flag.
        /// </summary>
        private const string SmartGestureRegPath = "SOFTWARE\\Evritra\\VantageService\\AddinData\\SmartWirelessAddin\\SmartWireless";
        private const string StatusKey = "AutoRun";
        private const string DefaultKey = "IsSetDefault";
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe execution-and-publication mode, so concurrent
        /// first calls to GetInstance still run the constructor only once.
        /// </summary>
        private static readonly Lazy<SmartWirelessAgent> _instance = new Lazy<SmartWirelessAgent>(() => new SmartWirelessAgent());

        /// <summary>
        /// Relative paths, resolved under the assembly directory because of
        /// DefaultDllImportSearchPaths on each import.
        /// </summary>
        private const string NativeDllName86 = "x86\\SESmartWireless.dll";
        private const string NativeDllName64 = "arm64\\SESmartWireless.dll";

        /// <summary>
        /// Paired toast IDs and associated-app package names. Initialize picks one pair into
        /// _ApSwitchPopupToastId and _AssociatedApp.
        /// </summary>
        private const string ApSwitchPopupToastIdConsumerVantage = "22B0017A-42FA-40A9-A227-68692FFA0919";
        private const string ApSwitchPopupToastIdBaiying = "49C4C60F-9289-4413-892D-F89604B01C3A";

        private const string AssociatedAppConsumerVantage = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        private const string AssociatedAppBaiying = "E046963F.EvritraBaiYing_k1h2ywk1493x8";

        /// <summary>
        /// Static and mutable. These start as the first pair, and Initialize overwrites them,
        /// setting both to empty strings when neither filter matches. ShowToastPopupWnd,
        /// GenerateTriggerMessagePayload and MessagingNotificationEventHandle read them.
        /// </summary>
        private static string _ApSwitchPopupToastId = ApSwitchPopupToastIdConsumerVantage;
        private static string _AssociatedApp = AssociatedAppConsumerVantage;

        /// <summary>
        /// Module name passed to SEPluginInit. The same value is the outer key of the JSON
        /// parameters sent by SetAutoRepair and SetWifiSwitchStatus.
        /// </summary>
        private const string ADDINID = "F3001";

        /// <summary>
        /// Installed-app filters passed to FilterAble.EvaluateFilter in Initialize. They are tried
        /// in order and the first match decides the environment.
        /// </summary>
        private const string filterConsumerVantage = @"{
	        ""InstalledApps.Any"": ""E046963F.EvritraCompanion_k1h2ywk1493x8""
        }";

        private const string filterBaiying = @"{
            ""InstalledApps.Any"": [
                ""{8465B8DC-186B-4A1E-BFE2-AECE1E9BB001}_is1"",
                ""{8465B8DC-186B-4A1E-BFE2-AECE1E9BB5A9}_is1"",
                ""{8465B8DC-186B-4A1E-BFE2-AECE1E9BB000}_is1"",
                ""{8465B8DC-186B-4A1E-BFE2-AECE1E9BB002}_is1""
                ]
        }";

        /// <summary>
        /// Runs Initialize, so the first GetInstance call registers the native callbacks and starts
        /// the background status task before returning.
        /// </summary>
        private SmartWirelessAgent()
        {
            Initialize();
        }

        public static SmartWirelessAgent GetInstance()
        {
            return _instance.Value;
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it if it is missing, and an int value is stored as
        /// a DWORD. A failure, such as no write access to HKLM, is only logged, and the caller
        /// carries on.
        /// </summary>
        private void UpdateReg(int state)
        {
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(SmartGestureRegPath))
                {
                    if (key != null)
                    {
                        key.SetValue(StatusKey, state);
                        key.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("update reg failed:" + e.Message);
            }
        }

        /// <summary>
        /// The order is registry, then AddinStatusMgr, then the native action. The first two happen
        /// even if the native call fails, and only a native return of 1 counts as success. Any
        /// status other than 1 is treated as off. For example, status 1 sends set_wl with
        /// {"F3001":{"F3001":1}} and reports Wireless ON, while status 0 or 5 sends the 0 payload
        /// and reports OFF.
        /// </summary>
        public bool SetAutoRepair(int status)
        {
            UpdateReg(status);
            string action = string.Empty;
            string parameter = string.Empty;
            string response = string.Empty;
            action = "set_wl";

            if (status == 1)
            {
                parameter = "{\"F3001\":{\"F3001\":1}}";
                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.Wireless, AddinRequest.ON);
            }
            else
            {
                parameter = "{\"F3001\":{\"F3001\":0}}";
                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.Wireless, AddinRequest.OFF);
            }

            int ret = SEPluginAction(action, parameter, ref response);
            return ret == 1;
        }

        /// <summary>
        /// The native return code is discarded, so callers get no success indication.
        /// </summary>
        public void UnlockRecovery()
        {
            SWUnlockRecovery();
        }

        /// <summary>
        /// Native results go into locals first and are then copied to the caller's refs after
        /// logging. The native return code itself is not checked.
        /// </summary>
        public void GetRepairStatus(ref int status, ref int count)
        {
            int repairStatus = 0, repairCount = 0;
            SWGetRepairStatus(ref repairStatus, ref repairCount);
            LogUtil.Logger.Info(string.Format("GetRepairStatus:{0} {1}", repairStatus, repairCount));
            status = repairStatus;
            count = repairCount;
        }

        public void StartManualRepair()
        {
            SWStartManualRepair();
        }

        /// <summary>
        /// The second native argument is always -1. Only the step comes from the caller.
        /// </summary>
        public void UnDoRepair(int step)
        {
            SWUnDoRepair(step, -1);
        }

        public bool InitStatus()
        {
            return _isInited;
        }

        /// <summary>
        /// Here success is a native return of 0, not 1 as in the set methods. The response is read
        /// as JSON, and its top-level F30014 value of 2 means the switch is on, matching the 2/1
        /// values SetWifiSwitchStatus sends. Parse errors or a missing key are not caught here and
        /// reach the caller.
        /// </summary>
        public bool GetWifiSwitchStatus()
        {
            string action = string.Empty;
            string parameter = string.Empty;
            string response = string.Empty;
            action = "get_wl";

            int ret = SEPluginAction(action, parameter, ref response);

            bool apSwitch = false;
            if (ret == 0)
            {
                var jsonObject = JObject.Parse(response);
                if (jsonObject != null)
                {
                    apSwitch = jsonObject["F30014"].Value<int>() == 2;
                }
            }

            return apSwitch;
        }

        /// <summary>
        /// Sends set_ap with F30014 = 2 to open or 1 to close, after updating the WirelessSwitch
        /// feature in AddinStatusMgr. The feature state is updated even if the native call then
        /// fails, and the result is true only when the native call returns 1.
        /// </summary>
        public bool SetWifiSwitchStatus(bool isOpen)
        {
            string action = string.Empty;
            string parameter = string.Empty;
            string response = string.Empty;
            action = "set_ap";
            if (isOpen)
            {
                parameter = "{\"F3001\":{\"F30014\":2}}";
                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.WirelessSwitch, AddinRequest.ON);
            }
            else
            {
                parameter = "{\"F3001\":{\"F30014\":1}}";
                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.WirelessSwitch, AddinRequest.OFF);
            }

            int ret = SEPluginAction(action, parameter, ref response);
            return ret == 1;
        }

        /// <summary>
        /// Performs no native or registry work. It only logs and echoes the argument back.
        /// </summary>
        public bool SetEnableWifiSwitch(bool isEnable)
        {
            LogUtil.Logger.Info(string.Format("SetEnableWifiSwitch: {0}", isEnable));
            return isEnable;
        }

        /// <summary>
        /// Success is a native return of 0. wifi_list is assigned only on success and is otherwise
        /// left as the caller passed it, while the raw response is logged in both cases.
        /// </summary>
        public bool GetWifiQuality(ref string wifi_list)
        {
            string action = string.Empty;
            string parameter = string.Empty;
            string response = string.Empty;
            action = "get_wifilist";

            int ret = SEPluginAction(action, parameter, ref response);

            LogUtil.Logger.Info("Got wifilist:" + response);
            if (ret == 0)
            {
                wifi_list = response;
            }

            return ret == 0;

        }

        /// <summary>
        /// Splits on '&amp;' into pairs and then each pair on '='. Pieces without '=' are skipped
        /// and anything after a second '=' is dropped. For example,
        /// "buttonClicked=Switch&amp;x&amp;a=b=c" yields {buttonClicked: Switch, a: b}. A repeated
        /// key makes Dictionary.Add throw, a null Input throws, and the return value is true in
        /// every other case.
        /// </summary>
        public bool GetNotificationArgumentsDictionary(string Input, out Dictionary<string, string> arguments)
        {
            arguments = new Dictionary<string, string>();

            string delimiterKeyValue = "&";
            string delimiterKeyContent = "=";

            List<string> lstKeyValue = new List<string>(Input.Split(new string[] { delimiterKeyValue }, StringSplitOptions.None));

            foreach (var item in lstKeyValue)
            {
                string[] strLst = item.Split(new string[] { delimiterKeyContent }, StringSplitOptions.None);
                if (strLst.Length >= 2)
                {
                    arguments.Add(strLst[0], strLst[1]);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when the arguments have no buttonClicked entry, which the
        /// handler then treats as no recognised button.
        /// </summary>
        public string GetbuttonClickedValue(string notificationArguments)
        {
            string ret = "";

            GetNotificationArgumentsDictionary(notificationArguments, out Dictionary<string, string> arguments);

            string buttonClickedKey = "buttonClicked";
            if (arguments.ContainsKey(buttonClickedKey))
            {
                ret = arguments[buttonClickedKey];
            }

            return ret;
        }

        /// <summary>
        /// Missing notificationId or notificationArguments become empty strings. Only events whose
        /// ID equals the selected toast ID are acted on. Switch, Dismiss and Content each send
        /// connect_best_ap with the parameters "switch", "hide_for_today" or "content". Any other
        /// button value does nothing, and native results are ignored.
        /// </summary>
        internal void MessagingNotificationEventHandle(Evritra.VantageService.Utilities.EventHub.EventArgs.Event @event)
        {
            LogUtil.Logger.Info("Enter MessagingNotificationEventHandle()...");

            // Parse errors on the event payload are not caught in this method and go to whoever
            // raised the event.
            JObject json = JObject.Parse(@event.EventArgs);

            string notificationId = "";
            if (json.SelectToken("notificationId") != null)
            {
                notificationId = json.SelectToken("notificationId").Value<string>();
            }

            string notificationArguments = "";
            if (json.SelectToken("notificationArguments") != null)
            {
                notificationArguments = json.SelectToken("notificationArguments").Value<string>();
            }

            string buttonClicked = GetbuttonClickedValue(notificationArguments);

            LogUtil.Logger.Info("MessagingNotificationEventHandle: notificationId = " + notificationId + ", buttonClicked = " + buttonClicked);

            if (notificationId == _ApSwitchPopupToastId)
            {
                if (buttonClicked == "Switch")
                {
                    string action = "connect_best_ap";
                    string parameter = "switch";
                    string response = string.Empty;

                    int ret = SEPluginAction(action, parameter, ref response);
                    return;
                }

                if (buttonClicked == "Dismiss")
                {
                    string action = "connect_best_ap";
                    string parameter = "hide_for_today";
                    string response = string.Empty;

                    int ret = SEPluginAction(action, parameter, ref response);
                    return;
                }

                if (buttonClicked == "Content")
                {
                    string action = "connect_best_ap";
                    string parameter = "content";
                    string response = string.Empty;

                    int ret = SEPluginAction(action, parameter, ref response);
                    return;
                }
            }
        }

        /// <summary>
        /// Static bridges from native callbacks to the public events. With no subscribers, the
        /// null-conditional invoke simply drops the notification.
        /// </summary>
        private static void DeleCallback_IMP(Int32 type, Int32 value)
        {
            EventChanged?.Invoke(type, value);
        }

        private static void DeleLogCallback_IMP(string wlog)
        {
            EventLogChanged?.Invoke(wlog);
        }

        private static void TheCallBackImp(IntPtr msgData, int len)
        {
            LogUtil.Logger.Info("TheCallBackImp");
        }

        /// <summary>
        /// Sends a Get-State request and reads the reply's "payload", which is itself a JSON string
        /// that is parsed a second time. Entries matching six expected key/value pairs are counted,
        /// and a registry force flag adds one more. The result is true at 6 or above; for example,
        /// five matches plus ForceEnableWifiSwitch = 1 gives 6, so true. The result is then pushed
        /// into the plugin through SetWifiSwitchStatus.
        /// </summary>
        private bool GetWifiSwitchStateFromWifiSecure()
        {
            bool ret = false;
            RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Evritra.VantageService.Utilities.Contract.Request()
            {
                Contract = "SystemManagement.WiFiSecurity",
                Command = "Get-State",
                Payload = "{\"SettingList\":[" +
                "{\"key\":\"AppPfn\",\"value\":\"E046963F.EvritraCompanion_k1h2ywk1493x8\"},"
                + "{\"key\": \"ResponseDuration\",\"value\": \"00:00:00\"}" + "]}"

            };

            LogUtil.Logger.Info("before ask WifiSecure rpcClient.MakeRequest(" + request.ToJson() + ")");
            string response = client.MakeRequest(request.ToJson());
            LogUtil.Logger.Info("After Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + response);

            var responseJson = JObject.Parse(response);
            // If payload is missing or not a string, ret stays false, but it is still pushed into
            // the plugin and status manager below.
            if (responseJson != null && responseJson["payload"] != null && responseJson["payload"].Type == JTokenType.String)
            {
                var payload = JObject.Parse(responseJson["payload"].ToString());

                if (payload != null && payload["SettingList"] != null && payload["SettingList"].Type == JTokenType.Array)
                {
                    var arr = (JArray)payload["SettingList"];
                    int iCount = 0;
                    // Each array element is cast to JObject, so a non-object entry throws and ends
                    // the whole check through Initialize's catch. A repeated matching key is
                    // counted every time it appears.
                    foreach (JObject jobj in arr)
                    {
                        if (jobj["key"] != null && jobj["value"] != null)
                        {

                            string strKey = jobj["key"].ToString();
                            string strVal = jobj["value"].ToString();

                            if ((strKey == "UserPreference" && strVal == "true") ||
                                (strKey == "SystemPolicy" && strVal == "true") ||
                                (strKey == "IsSupported" && strVal == "true") ||
                                (strKey == "IsEnabled" && strVal == "true") ||
                                (strKey == "RequireLocationPermission" && strVal == "false") ||
                                (strKey == "SmartSwitch" && strVal == "true"))
                            {
                                iCount++;
                            }
                        }
                    }

                    // Registry.GetValue returns the given default, null, when the key or value is
                    // missing. Only a value whose text is exactly "1" adds to the count.
                    var wifiswtichDebugFlag = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\VantageService\AddinData\SmartWirelessAddin\SmartWireless", "ForceEnableWifiSwitch", null);
                    if (wifiswtichDebugFlag != null && wifiswtichDebugFlag.ToString().Equals("1"))
                    {
                        LogUtil.Logger.Info("WifiSwitch Debug flag is On.");
                        iCount++;
                    }
                    LogUtil.Logger.Info(string.Format("WifiSecure response match {0} conditions.", iCount));
                    if (iCount >= 6)
                    {
                        ret = true;
                    }
                }
            }

            // Applies the computed state to the native plugin and, through SetWifiSwitchStatus, to
            // the WirelessSwitch feature flag before the caller applies it again.
            GetInstance().SetWifiSwitchStatus(ret);

            return ret;
        }

        /// <summary>
        /// Asks the messaging contract to show the toast sID with the SSID filled in. The dialog ID
        /// is handed back only if it is shorter than repLen, the native buffer size. For example,
        /// with repLen 64 a 36-character ID is returned, but if it is too long dlgId is empty and
        /// the return value still reports success.
        /// </summary>
        private static bool ShowToastPopupWnd(string sID, string sSSID, out string dlgId, int repLen)
        {
            string sRetJson = "";
            RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Evritra.VantageService.Utilities.Contract.Request()
            {
                Contract = "SystemManagement.Messaging",
                Command = "Trigger-Message",
                Payload = GenerateTriggerMessagePayload(sID, sSSID)
            };

            LogUtil.Logger.Info("before exec rpcClient.MakeRequest(" + request.ToJson() + ")");
            string response = client.MakeRequest(request.ToJson());
            LogUtil.Logger.Info("After Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + response);

            var bRet = ParseContractReturnJsonStr(response, out sRetJson);

            if (bRet && sRetJson.Length < repLen)
            {
                dlgId = sRetJson;
                return bRet;
            }

            dlgId = string.Empty;
            return bRet;
        }

        /// <summary>
        /// Returns true even when the reply has no payload. In that case response keeps its
        /// incoming value. A parse failure is not caught here and propagates out of
        /// FnSeCallback_IMP.
        /// </summary>
        private static bool GetWifiScanResultFromCoreService(ref string response)
        {
            RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Evritra.VantageService.Utilities.Contract.Request()
            {
                Contract = "System.Utilities.CoreWlan",
                Command = "Get-WlanBSSList",
                Payload = ""
            };

            LogUtil.Logger.Info("before exec rpcClient.MakeRequest(" + request.ToJson() + ")");
            string res_json = client.MakeRequest(request.ToJson());

            LogUtil.Logger.Info("After Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + res_json);

            JObject json = JObject.Parse(res_json);

            if (json != null && json["payload"] != null)
            {
                response = json["payload"].ToString();
            }

            return true;
        }

        /// <summary>
        /// Builds the Trigger-Message payload: the dialog ID, the selected associated app, a single
        /// resource that replaces %_WIFI_NAME_% with the SSID, and canPopupAtSameTime set to true.
        /// </summary>
        private static string GenerateTriggerMessagePayload(string sDlgId, string sSSID)
        {
            JArray jarr = new JArray();
            JObject jobj = new JObject
            {
                ["key"] = "%_WIFI_NAME_%",
                ["value"] = sSSID
            };
            jarr.Add(jobj);

            JObject jobj_all = new JObject
            {
                ["id"] = sDlgId,
                ["associatedApp"] = _AssociatedApp,
                ["resources"] = jarr,
                ["canPopupAtSameTime"] = true
            };

            return jobj_all.ToString();
        }

        /// <summary>
        /// The dismiss result depends only on the contract reporting "Success". The returned dialog
        /// ID is discarded.
        /// </summary>
        private static bool DismissToastPopupWndByDlgId(string sId)
        {
            string sRetJson = "";
            RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            var request = new Evritra.VantageService.Utilities.Contract.Request()
            {
                Contract = "SystemManagement.Messaging",
                Command = "Dismiss-Message",
                Payload = GenerateDismissMessagePayload(sId)
            };

            LogUtil.Logger.Info("[DismissToastPopupWndByDlgId] before exec rpcClient.MakeRequest(" + request.ToJson() + ")");
            string response = client.MakeRequest(request.ToJson());
            LogUtil.Logger.Info("[DismissToastPopupWndByDlgId] After Send Contract: " + request.Contract + ", Command: " + request.Command + ", Payload: " + request.Payload + ",response:" + response);

            return ParseContractReturnJsonStr(response, out sRetJson);
        }

        private static string GenerateDismissMessagePayload(string sDlgId)
        {
            JObject jobj_all = new JObject
            {
                ["toastDialogId"] = sDlgId
            };

            return jobj_all.ToString();
        }

        /// <summary>
        /// The reply's payload is a JSON string that is parsed again. Only a "result" of exactly
        /// "Success" gives true, and toastDialogId is then read if present. Any parse or conversion
        /// error is logged and yields false with an empty dlgId.
        /// </summary>
        private static bool ParseContractReturnJsonStr(string response, out string dlgId)
        {
            dlgId = "";
            bool bRet = false;

            try
            {
                JObject responseJson = JObject.Parse(response);
                if (responseJson != null && responseJson["payload"] != null)
                {
                    var payload = JObject.Parse(responseJson["payload"].ToString());
                    if (payload != null)
                    {
                        var result = payload.SelectToken("result");
                        if (result != null)
                        {
                            string sResult = result.Value<string>();
                            if (sResult == "Success")
                            {
                                bRet = true;
                                var toastDialogIdToken = payload.SelectToken("toastDialogId");
                                if (toastDialogIdToken != null)
                                {
                                    dlgId = toastDialogIdToken.Value<string>();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("An error occurred while parsing JSON:(" + e.Message + ")");
            }

            return bRet;
        }

        /// <summary>
        /// Doubles every '$' before the SSID is sent as a toast resource value, so "Cafe$1" becomes
        /// "Cafe$$1". Null or empty input is returned unchanged.
        /// </summary>
        private static string ReplaceDollar(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            return input.Replace("$", "$$");
        }
        
        /// <summary>
        /// Runs on the native library's callback. Supported actions are ap_switch, close_toast,
        /// ask_wifidata and cancel_resident; response is written only by the first and third.
        /// cancel_resident turns both features off but leaves bRet false, so it returns -1, as does
        /// any unknown action. A null action throws.
        /// </summary>
        private static int FnSeCallback_IMP(string strmodule, string action, string data,
    ref string response, int repLen)
        {
            LogUtil.Logger.Info(string.Format("FnSeCallback_IMP, strmodule: {0}, action: {1}, data: {2}, repLen: {3}",
                strmodule, action, data, repLen));

            bool bRet = false;
            if (action.Equals("ap_switch"))
            {
                string myData = ReplaceDollar(data);
                string dlgId = string.Empty;
                bRet = ShowToastPopupWnd(_ApSwitchPopupToastId, myData, out dlgId, repLen);
                response = dlgId;
            }
            else if (action.Equals("close_toast"))
            {
                bRet = DismissToastPopupWndByDlgId(data);
            }
            else if (action.Equals("ask_wifidata"))
            {
                bRet = GetWifiScanResultFromCoreService(ref response);
            }
            else if (action.Equals("cancel_resident"))
            {
                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.Wireless, AddinRequest.OFF);
                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.WirelessSwitch, AddinRequest.OFF);
            }

            if (bRet)
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Each delegate is stored in its static field before being handed to native code, so the
        /// delegate stays reachable while the library holds its pointer. Callbacks are registered
        /// before SEPluginInit, and the environment choice comes afterwards. As a result, a toast
        /// callback arriving in between would still use the default toast ID and app.
        /// </summary>
        private void Initialize()
        {
            deleCallbackHand = DeleCallback_IMP;
            GC.KeepAlive(deleCallbackHand);

            deleLogCallbackHand = DeleLogCallback_IMP;
            GC.KeepAlive(deleLogCallbackHand);

            SWRegisterLogCallback(deleLogCallbackHand);
            SWRegisterCallback(deleCallbackHand);

            fnsecallback = FnSeCallback_IMP;
            GC.KeepAlive(fnsecallback);

            SEPluginInit(ADDINID, fnsecallback);

            LogUtil.Logger.Info("callback register ok.");

            // The first matching filter wins. With no match, both the toast ID and the associated
            // app are empty.
            if (FilterAble.EvaluateFilter(filterConsumerVantage))
            {
                LogUtil.Logger.Info("Running environment: Consumer Vantage");
                _ApSwitchPopupToastId = ApSwitchPopupToastIdConsumerVantage;
                _AssociatedApp = AssociatedAppConsumerVantage;
            }
            else if (FilterAble.EvaluateFilter(filterBaiying))
            {
                LogUtil.Logger.Info("Running environment: Baiying");
                _ApSwitchPopupToastId = ApSwitchPopupToastIdBaiying;
                _AssociatedApp = AssociatedAppBaiying;
            }
            else
            {
                LogUtil.Logger.Info("Running environment: Unkown");
                _ApSwitchPopupToastId = "";
                _AssociatedApp = "";
            }

            // Runs in the background so the constructor, and thus GetInstance, returns without
            // waiting on native or RPC calls. Any exception ends the task after logging and leaves
            // _isInited false.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    System.Threading.Thread.Sleep(100);
                    int status = 0;
                    int count = 0;
                    // A repair status of 1 re-applies auto-repair, since SetAutoRepair(1) writes
                    // the registry and sends set_wl. Wireless is then reported ON or OFF by the
                    // native result. Any other status reports OFF without calling the plugin.
                    GetRepairStatus(ref status, ref count);
                    if (status == 1)
                    {
                        if (SetAutoRepair(1))
                        {
                            AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.Wireless, AddinRequest.ON);
                        }
                        else
                        {
                            AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.Wireless, AddinRequest.OFF);
                        }
                    }
                    else
                    {
                        AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.Wireless, AddinRequest.OFF);
                        LogUtil.Logger.Info("dispose keep alive.");
                    }

                    // This makes an RPC call and also sets the plugin's access-point switch as a
                    // side effect, before the WirelessSwitch flag is set here.
                    if (GetWifiSwitchStateFromWifiSecure())
                    {
                        AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.WirelessSwitch, AddinRequest.ON);
                    }
                    else
                    {
                        AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.WirelessSwitch, AddinRequest.OFF);
                    }

                    // Responder events are initialized only after both feature states are settled,
                    // and _isInited is set last.
                    SmartWirelessResponder.InitEvent();
                    LogUtil.Logger.Info(string.Format("Initialize {0}", GetStats()));
                    _isInited = true;
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Info("err " + e.Message);
                }
            });
        }

        /// <summary>
        /// Reads AutoRun from HKLM and defaults to 0 when the key or value is missing. A value of a
        /// non-int type makes the cast throw, which is logged and also yields 0.
        /// </summary>
        private int GetStats()
        {
            int status = 0;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(SmartGestureRegPath))
                {
                    if (key != null)
                    {
                        status = (int)key.GetValue(StatusKey, status);
                        key.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("get reg value failed:" + e.Message);
            }
            return status;
        }

        #region SE GameTool

        /// <summary>
        /// Per-user (HKCU) key where SetGameToolAbility stores the ability value.
        /// </summary>
        private const string ConfigPath = @"SOFTWARE\Evritra\VantageService\AddinData\SmartColorAddin\GameTool";
        private const string Ability = "ability";

        /// <summary>
        /// Returns "true" with no action when the device lacks the gaming tag. Otherwise the WMI
        /// capability must be 1, which writes ability 1, while anything else, including -1 on
        /// error, writes 0 and stops. The manifest must exist and be trusted. On success it returns
        /// the launched executable path, and each early exit returns its own text, or an exception
        /// message.
        /// </summary>
        public string StartSEGameTool()
        {
            bool gamingModeEnabled = Evritra.VantageService.Utilities.DeviceInformation.Device.Tag.DeviceTags.ContainsKey("System.Profile.Gaming");
            string result = "true";
            if (!gamingModeEnabled)
            {
                return result;
            }

            try
            {
                if (GetBOIS() != 1)
                {
                    SetGameToolAbility(0);
                    return "ability != 1";
                }
                else
                {
                    SetGameToolAbility(1);
                }

                string addinFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\Vantage\Addins\SmartColorAddin\";
                string addinManifestPath = addinFolder + "AddinManifest.xml";
                if (!File.Exists(addinManifestPath))
                {
                    return "path = null";
                }

                XMLFileValidator xmlFileValidator = new XMLFileValidator();
                var trustStatus = xmlFileValidator.GetTrustStatus(addinManifestPath);
                if (trustStatus != TrustStatus.Trusted)
                {
                    LogUtil.Logger.Info("AddinManifest.xml Not Signed");
                    return "AddinManifest.xml not signed";
                }
                else
                {
                    LogUtil.Logger.Info("AddinManifest.xml Signed");
                }

                XmlDocument xml = new XmlDocument();
                XmlReaderSettings setting = new XmlReaderSettings();
                setting.IgnoreComments = true;
                using (XmlReader xmlReader = XmlReader.Create(addinManifestPath, setting))
                {
                    xml.Load(xmlReader);
                    // Scans top-level nodes only, and a later element with a non-empty version
                    // attribute overrides an earlier one. If none has a version, result stays
                    // "true" and the existence check below fails on it.
                    foreach (XmlNode child in xml.ChildNodes)
                    {
                        if (child is XmlElement)
                        {
                            var version = ((XmlElement)child).GetAttribute("version").ToString();
                            if (!string.IsNullOrEmpty(version))
                            {
                                result = addinFolder + version + @"\x64\SEGameTool.exe";
                            }
                        }
                    }
                }

                if (!File.Exists(result))
                {
                    return "strb = null";
                }

                // The native return code is ignored. The method reports the path as its result
                // whether or not the launch worked.
                StartExe(result);
            }
            catch (Exception e)
            {
                result = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns 1 as soon as a row whose IDs equals 0x140000 (1310720) or 0x130000 (1245184) has
        /// Capability 1. It returns 0 if no such row exists, and -1 if the query or any int.Parse
        /// throws.
        /// </summary>
        private int GetBOIS()
        {
            int result = 0;
            try
            {
                using (ManagementObjectSearcher finder = new ManagementObjectSearcher(@"root\WMI", @"SELECT * FROM EVRITRA_CAPABILITY_DATA_00"))
                using (ManagementObjectCollection results = finder.Get())
                foreach (ManagementObject wmiResult in results)
                {
                    int cap = int.Parse(wmiResult["IDs"].ToString());
                    if ((cap == Convert.ToInt32("00140000", 16)) || (cap == (Convert.ToInt32("00130000", 16))))
                    {
                        if (int.Parse(wmiResult["Capability"].ToString()) == 1)
                        {
                            result = 1;
                            return result;
                        }
                        else
                        {
                            result = 0;
                        }
                    }
                }
            }
            catch
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Returns "true" on success, "key == null" if the key could not be opened, or the
        /// exception message. StartSEGameTool ignores the returned text.
        /// </summary>
        private string SetGameToolAbility(int value)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(ConfigPath))
                {
                    if (key != null)
                    {
                        key.SetValue(Ability, value);
                        key.Close();
                    }
                    else
                    {
                        return "key == null";
                    }
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }

            return "true";
        }

        #endregion
    }
}
