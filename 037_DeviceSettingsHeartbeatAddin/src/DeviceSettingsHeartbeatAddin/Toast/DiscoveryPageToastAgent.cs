/*
 * Decides whether to show a one-time Windows toast that opens a discovery page in one of two
 * companion apps, builds that toast, and reports popups and clicks as telemetry. The lazy
 * singleton's constructor runs Init once. Init asks the device filter over RPC whether each app
 * supports the page, and fills the shared gMessageInfo for the app CommonToastFunc picks first,
 * when that app is supported. PopupToast passes a chain of gates, then builds the message through
 * ShowToastMessage, GetMessagePayload and GetTemplateData. On success it writes a per-user
 * registry flag, so later calls stop early. ReceiveNotifyMessageCallback handles activations and
 * sends click metrics through EventLogger.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.AccessControl;
using System.Security.Principal;
using DeviceSettingsHeartbeatAddin.Model;
using DeviceSettingsHeartbeatAddin.Model.BatteryMgmt;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using GarneVel;
using System.Text;
using Newtonsoft.Json;
using DeviceSettingsHeartbeatAddin.Services;
using Windows.System.UserProfile;

namespace DeviceSettingsHeartbeatAddin.Toast
{
    public class DiscoveryPageToastAgent
    {
        #region Singleton Method and Constructor
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the constructor, and so Init with its
        /// two RPC queries, exactly once on first Instance access; the statics it sets are then
        /// read for the rest of the process.
        /// </summary>
        private static readonly Lazy<DiscoveryPageToastAgent> _instance = new Lazy<DiscoveryPageToastAgent>(() => new DiscoveryPageToastAgent());
        public static DiscoveryPageToastAgent Instance => _instance.Value;
        private DiscoveryPageToastAgent()
        {
            Init();
        }
        #endregion

        #region Private Static Members
        /// <summary>
        /// Looks up the localized toast texts from the embedded resource set; GetNLSString is its
        /// only reader.
        /// </summary>
        private static System.Resources.ResourceManager gResourceManager = new System.Resources.ResourceManager("DeviceSettingsHeartbeatAddin.Properties.Resource", typeof(DiscoveryPageToastAgent).Assembly);
        /// <summary>
        /// Shared message identity, filled by Init and read by the payload builders and by
        /// PopupToast's metrics call. When Init fills neither branch, it keeps the values the
        /// ToastMessageInfo constructor gave it.
        /// </summary>
        private static ToastMessageInfo gMessageInfo = new ToastMessageInfo();

        /// <summary>
        /// Overwritten by Init. It selects the message id, package and launch protocol there, and
        /// it chooses the text source in GetToastNativeText.
        /// </summary>
        private static bool gIsVantageFirst = true;

        /// <summary>
        /// Both support flags start false and are set once by Init; PopupToast stops at once when
        /// neither is true.
        /// </summary>
        private static bool gIsVantageDiscoveryHYPSupport = false;

        private static bool gIsBaiyingDiscoveryHYPSupport = false;

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs once from the private constructor. Both support queries run whichever app is first,
        /// because PopupToast's first gate reads both flags. Only the flag of the app chosen first
        /// decides whether gMessageInfo is filled.
        /// </summary>
        private void Init()
        {
            // detect which app to support DiscoveryPage
            gIsVantageFirst = CommonToastFunc.IsVantageFirst();

            // check HYP if vantage/baiying has support DiscoveryPage
            gIsVantageDiscoveryHYPSupport = DoseVantageSupportDiscoveryPage();
            gIsBaiyingDiscoveryHYPSupport = DoseBaiyingSupportDiscoveryPage();

            LogUtil.Logger.Info($"DiscoveryPageToastAgent Init: gIsVantageFirst is : {gIsVantageFirst}");

            // Example: gIsVantageFirst true with gIsVantageDiscoveryHYPSupport true sets
            // Constants.DiscoveryPageMessageId and the vantage launch protocol. gIsVantageFirst
            // false with gIsBaiyingDiscoveryHYPSupport true sets
            // Constants.ByDiscoveryPageMessageId and the baiying protocol instead.
            if (gIsVantageFirst)
            {
                if (gIsVantageDiscoveryHYPSupport)
                {
                    // vantage is first to support DiscoveryPage
                    gMessageInfo.MsgId = Constants.DiscoveryPageMessageId;
                    gMessageInfo.AssociationApp = "E046963F.EvritraCompanion_k1h2ywk1493x8";
                    gMessageInfo.AppUserModelId = "E046963F.EvritraCompanion_k1h2ywk1493x8!App";
                    gMessageInfo.PackageFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
                    gMessageInfo.LaunchProtocol = GetVantageLaunchProtocol();
                }
            }
            else
            {
                if (gIsBaiyingDiscoveryHYPSupport)
                {
                    // baiying is first to support DiscoveryPage
                    gMessageInfo.MsgId = Constants.ByDiscoveryPageMessageId;
                    gMessageInfo.AssociationApp = "E046963F.EvritraBaiYing_k1h2ywk1493x8";
                    gMessageInfo.AppUserModelId = "E046963F.EvritraBaiYing_k1h2ywk1493x8!App";
                    gMessageInfo.PackageFamilyName = "E046963F.EvritraBaiYing_k1h2ywk1493x8";
                    gMessageInfo.LaunchProtocol = GetBaiyingLaunchProtocol();
                }
            }
        }

        // Discovery page toast show, responsible to pop up toast
        public void PopupToast()
        {
            // check if has support DiscoveryPage
            if (!gIsVantageDiscoveryHYPSupport && !gIsBaiyingDiscoveryHYPSupport)
            {
                // Neither support flag from Init is true, so there is no page to advertise.
                LogUtil.Logger.Info($"PopupToast: No Discovery Page");
                return;
            }

            // To send SmartFeatureToast only if Hyp condition is enable
            if (!ShouldSupportDiscoveryPageToastByHYP())
            {
                LogUtil.Logger.Info($"PopupToast: DiscoveryPageToast Blocked by HYP");
                return;
            }

            // To determine if APP is installed
            if (!CommonToastFunc.IsVantageInstalled() && !CommonToastFunc.IsBaiyingInstalled())
            {
                // Either app being installed is enough to continue, even when it is not the app
                // Init chose.
                LogUtil.Logger.Info($"PopupToast: no vantage & baiying installed");
                return;
            }

            // Check if toast has been triggered
            if (IsDiscoveryToastTriggered())
            {
                // The flag is written after an earlier success and lives under HKEY_CURRENT_USER,
                // which makes the toast one-time per Windows user.
                LogUtil.Logger.Info($"PopupToast: Toast has triggered. Skip it.");
                return;
            }

            // The flag and the popup metric follow only a successful show, so a failed attempt is
            // retried on the next PopupToast call.
            bool isSuccessful = ShowToastMessage();
            if (isSuccessful)
            {
                LogUtil.Logger.Info($"PopupToast: show toast successful!");
                // Update Label in registry to prevent pop toast often
                UpdateDiscoveryToastTriggerLabel();
                // Send metrics for popup
                SendDiscoveryPageMetrics(gMessageInfo.MsgId, DiscoveryPageMetricsType.Popup);
            }
            else
            {
                LogUtil.Logger.Info($"PopupToast: failed to show toast");
            }
        }

        // will be invoked when the pnp event to toast trigger app is detected
        public void ReceiveNotifyMessageCallback(Event e)
        {
            LogUtil.Logger.Info($"ReceiveNotifyMessageCallback. event = {e}");
            var messageInfo = NotificationAction.FromJson(e?.EventArgs);
            if (messageInfo != null)
            {
                string strMsgId = messageInfo.NotificationID;
                string strArguments = messageInfo.NotificationArguments;
                // Only Constants.DiscoveryPageMessageId passes, compared case-insensitively; an
                // event with Constants.ByDiscoveryPageMessageId or any other id is dropped without
                // a log.
                if (String.Equals(strMsgId, Constants.DiscoveryPageMessageId, StringComparison.InvariantCultureIgnoreCase))
                {
                    OnReceiveToastCallback(strMsgId, strArguments);
                }
            }
        }

        // Check if Vantage is support DiscoveryPage
        private bool DoseVantageSupportDiscoveryPage()
        {
            // Asks the device filter's calc command, over the RPC client, to evaluate the
            // Discovery hypothesis group. The reply has two layers: the RPC Response, whose
            // Payload is itself JSON holding the result. Returns true only when Result is a string
            // that parses to true, such as "True". A null or non-string result (the cast throws),
            // text like "yes", or any exception gives false.
            try
            {
                RpcClient internalRpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var request = new HeartBeatMetrics.Request
                {
                    Contract = "Utilities.DeviceFilter",
                    Command = "calc",
                    Payload = "{\"var\": \"HypothesisGroups.Discovery\"}",
                };
                var httpResponse = internalRpcClient.MakeRequest(request.ToJson());

                var gmaResponse = HeartBeatMetrics.Serialization<HeartBeatMetrics.Response>.FromJson(httpResponse);
                // process the response
                var httpResponsePayload = DevFilterResponse.FromJson(gmaResponse.Payload);
                if (httpResponsePayload.Result != null
                    && bool.TryParse((string)httpResponsePayload.Result, out bool hypJudgement)
                    && hypJudgement)
                {
                    LogUtil.Logger.Info($"DoseVantageSupportDiscoveryPage:: HYP support");
                    return true;
                }
                else
                {
                    LogUtil.Logger.Info($"DoseVantageSupportDiscoveryPage:: HYP dosen't support");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"DoseVantageSupportDiscoveryPage exception:" + ex.Message);
                return false;
            }
        }

        // Check if Baiying is support DiscoveryPage
        private bool DoseBaiyingSupportDiscoveryPage()
        {
            // Uses the same query pattern, but this variable marks the page as hidden, so the
            // answer is inverted. A Result string parsing to true returns false, while a null or
            // unparsable string returns true. An exception, including a failed cast of a
            // non-string Result, returns false.
            try
            {
                RpcClient internalRpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var request = new HeartBeatMetrics.Request
                {
                    Contract = "Utilities.DeviceFilter",
                    Command = "calc",
                    Payload = "{\"var\": \"HypothesisGroups.ITDM_HideDiscovery\"}",
                };
                var httpResponse = internalRpcClient.MakeRequest(request.ToJson());

                var gmaResponse = HeartBeatMetrics.Serialization<HeartBeatMetrics.Response>.FromJson(httpResponse);
                // process the response
                var httpResponsePayload = DevFilterResponse.FromJson(gmaResponse.Payload);
                if (httpResponsePayload.Result != null
                    && bool.TryParse((string)httpResponsePayload.Result, out bool hypJudgement)
                    && hypJudgement)
                {
                    LogUtil.Logger.Info($"DoseBaiyingSupportDiscoveryPage:: HYP Not support");
                    return false;
                }
                else
                {
                    LogUtil.Logger.Info($"DoseBaiyingSupportDiscoveryPage:: HYP support");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"DoseBaiyingSupportDiscoveryPage exception:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// To check if Hyp condition to send message is enabled
        /// </summary>
        /// <returns>True if Hyp condition enabled, otherwise false.</returns>
        private bool ShouldSupportDiscoveryPageToastByHYP()
        {
            // Unlike the two support checks, this one defaults to allowing the toast. Only a
            // Result string that parses to false blocks it; a null or unparsable result falls
            // through to the final return true.
            try
            {
                RpcClient internalRpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var request = new HeartBeatMetrics.Request
                {
                    Contract = "Utilities.DeviceFilter",
                    Command = "calc",
                    Payload = "{\"var\": \"HypothesisGroups.DiscoveryPageToast\"}",
                };
                var httpResponse = internalRpcClient.MakeRequest(request.ToJson());

                var gmaResponse = HeartBeatMetrics.Serialization<HeartBeatMetrics.Response>.FromJson(httpResponse);
                // process the response
                var httpResponsePayload = DevFilterResponse.FromJson(gmaResponse.Payload);
                if (httpResponsePayload.Result != null
                    && bool.TryParse((string)httpResponsePayload.Result, out bool hypJudgement)
                    && hypJudgement == false)
                {
                    LogUtil.Logger.Info($"CollectSmartFeaturesMetricsHYP:: Hyp condition is not met.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"IsDiscoveryPageToastHypSupport exception:" + ex.Message);
                // If there is a failure in hyp evaluation, it will run metrics anyway
                return true;
            }

            LogUtil.Logger.Info($"IsDiscoveryPageToastHypSupport:: Hyp condition met");
            return true;
        }

        /// <summary>
        /// Sends the built message to the SystemManagement.Messaging contract's Popup-Message
        /// command and treats an ErrorCode of 0 in the reply as shown. Building the payload sits
        /// inside the try, so an exception there also yields false, for example from Guid.Parse on
        /// a MsgId that is not a GUID.
        /// </summary>
        private bool ShowToastMessage()
        {
            try
            {
                var payload = GetMessagePayload();
                RpcClient internalRpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var request = new HeartBeatMetrics.Request
                {
                    Contract = "SystemManagement.Messaging",
                    Command = "Popup-Message",
                    Payload = payload,
                };

                // Only feeds the log line; the message identity itself comes from gMessageInfo.
                string showingApp = gIsVantageFirst ? "Vantage" : "Baiying";
                var responseStr = internalRpcClient.MakeRequest(request.ToJson());
                LogUtil.Logger.Info($"Try to show {showingApp} toast, Id = {gMessageInfo.MsgId}, GMA response:\r\n {responseStr}");

                // A null reply is swapped for the JSON literal null, so parsing receives a string.
                // If that yields no object, response?.ErrorCode is null, which does not equal 0,
                // so the result is false.
                var response = HeartBeatMetrics.Serialization<HeartBeatMetrics.Response>.FromJson(responseStr ?? "null");
                var success = response?.ErrorCode == 0;
                return success;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"show toast exception: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Wraps the toast XML in a message object with fixed metadata and serializes it. Id
        /// requires gMessageInfo.MsgId to be a GUID string, because Guid.Parse throws otherwise.
        /// Timespan is not set here.
        /// </summary>
        private string GetMessagePayload()
        {
            Message vmsg = new Message()
            {
                Id = Guid.Parse(gMessageInfo.MsgId),
                Title = "Discovery Page Toast",
                LastModified = "09-17-2025 12:00:00 AM",
                Revision = "EC1863CE-9204-41B4-9401-E2C58C53E2D6",
                Priority = "p5",
                Category = "ActionTriggered",
                Association = gMessageInfo.AssociationApp,
                DateCreated = "2025-09-17T12:00:00",
                DateLastUpdated = "2025-09-17T12:00:00",
                FormatVersion = "1.1.0",
                RequestRequired = "true",
                MessageType = "WindowsToastMessage",
                AppUserModelId = gMessageInfo.AppUserModelId,
                PackageFamilyName = gMessageInfo.PackageFamilyName,
                TemplateName = null,
                TemplateData = GetTemplateData(),
                CommonRules = null,
                SmartMessageRules = null,
                DisplayStartDate = null,
                DisplayEndDate = null,
                AudienceTest = false,
                Initiative = "Discovery Page",
            };

            var payload = SerializeUtil.ToJson(vmsg);

            return payload;
        }

        /// <summary>
        /// Builds the adaptive toast XML. The texts start as the English constants, and
        /// GetToastNativeText replaces them when a full set is available. The launch protocol,
        /// message id and image path come from gMessageInfo and the install folder.
        /// </summary>
        private string GetTemplateData()
        {
            string title = Constants.enTitle;
            string description = Constants.enDescription;
            string explorerMore = Constants.enExplorerMore;

            GetToastNativeText(ref title, ref description, ref explorerMore);

            var launchProtocolStr = gMessageInfo.LaunchProtocol;

            var msgId = gMessageInfo.MsgId;
            var xmlImageFileName = GetOfflineImagePath();

            // notificationId - corresponds to Id field from GMA message.
            var NotificationActionStr = $"plugin=DeviceSettingsHeartbeatAddin&amp;notificationId={msgId}&amp;src=COMPANIONMESSAGE";

            // Adaptive Toast
            var xmlString = $"<toast duration=\"short\" scenario=\"default\" activationType=\"protocol\" launch=\"{launchProtocolStr}&amp;{NotificationActionStr}&amp;activationType=protocol&amp;buttonClicked=content\">" +
                            $"<visual>" +
                            $"<binding template=\"ToastGeneric\">" +
                            $"<text>{title}</text>" +
                            $"<text>{description}</text>" +
                            $"<image placement=\"hero\" src=\"{xmlImageFileName}\"/>" +
                            $"</binding>" +
                            $"</visual>" +
                            $"<actions>" +
                            $"<action activationType=\"protocol\" content=\"{explorerMore}\" arguments=\"{launchProtocolStr}&amp;{NotificationActionStr}&amp;activationType=protocol&amp;buttonClicked=explorerMore\"/>" +
                            $"</actions>" +
                            $"</toast>";

            return xmlString;
        }

        private string GetOfflineImagePath()
        {
            var addinVersion = GetType().Assembly?.GetName()?.Version?.ToString();
            var programFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            var pngFilePath = $@"{programFilePath}\Evritra\Vantage\Addins\DeviceSettingsHeartbeatAddin\{addinVersion}\resource\DiscoveryPageToast.png";

            var isExists = File.Exists(pngFilePath);
            LogUtil.Logger.Info($"Image exist: [{isExists}]. Image path: {pngFilePath}");

            var xmlPngFilePath = $"file:///{pngFilePath}";
            return xmlPngFilePath;
        }

        /// <summary>
        /// HTN support multi languages
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="explorerMore"></param>
        private void GetToastNativeText(ref string title, ref string description, ref string explorerMore)
        {
            // Wrapper the baiying for english language rollout
            if (CommonToastFunc.IsBaiyingInstalled() && !gIsVantageFirst)
            {
                // When the second app is installed and was not chosen first, the fixed
                // Constants.ch* texts are used and no resource lookup happens.
                LogUtil.Logger.Info($"GetToastNativeText - Baiying only support CHS");

                title = Constants.chTitle;
                description = Constants.chDescription;
                explorerMore = Constants.chExplorerMore;

                return;
            }

            LogUtil.Logger.Info($"GetToastNativeText - Vantage Support Multiple Langugages");

            // new CultureInfo throws for a name it does not know. Nothing here catches it, so the
            // exception ends in ShowToastMessage's catch and the toast is not shown.
            var cultureInfo = new CultureInfo(GetPreferredLanguage());
            string localizedTitle = GetNLSString(Constants.DiscoveryPageToastTitle, cultureInfo);
            string localizedDescription = GetNLSString(Constants.DiscoveryPageToastDescription, cultureInfo);
            string localizedExplorerMore = GetNLSString(Constants.DiscoveryPageToastExplorerMoreButton, cultureInfo);

            // All three lookups must be non-blank, otherwise the English defaults stay in full, so
            // a toast never mixes languages.
            if (!String.IsNullOrWhiteSpace(localizedTitle) && !String.IsNullOrWhiteSpace(localizedDescription) && !String.IsNullOrWhiteSpace(localizedExplorerMore))
            {
                title = localizedTitle;
                description = localizedDescription;
                explorerMore = localizedExplorerMore;

                LogUtil.Logger.Info($"GetToastNativeText Vantage Support Multiple Langugages - title: {title}, description: {description}, explorerMore: {explorerMore}");
            }
        }

        /// <summary>
        /// Reduces the first Windows user language to its two-letter code, then lets
        /// LanguageMatchRSFile restore the script for Chinese and Serbian. An empty language list
        /// gives "en". Example: "en-us" gives "en". "zh-hans-cn" gives "zh", which becomes
        /// "zh-hans" when the registry's first entry contains zh-hans.
        /// </summary>
        private string GetPreferredLanguage()
        {
            // This is the runtime language for Vantage
            string shortNameLang = GlobalizationPreferences.Languages.FirstOrDefault()?.ToLower() ?? "en"; //Example: 'en-us'
            var ci = new CultureInfo(shortNameLang);
            string cultureInSystem = ci.TwoLetterISOLanguageName ?? "en";
            LogUtil.Logger.Info($"GetPreferredLanguage - shortNameLang: {cultureInSystem}");
            return LanguageMatchRSFile(cultureInSystem);
        }

        /// <summary>
        /// Only zh and sr are refined, using the first registry language lowercased. Example: "zh"
        /// with first entry "zh-Hant-TW" returns "zh-hant", and "zh" with "en-US" stays "zh". "sr"
        /// becomes "sr-latn" only for a Latin entry, and any other code comes back unchanged.
        /// </summary>
        private string LanguageMatchRSFile(string languageName)
        {
            // zh, hr-hr, sr
            var firestPreferLanguage = GetFirstPreferredLanguage()?.ToLower();

            if (String.Equals(languageName, "zh", StringComparison.OrdinalIgnoreCase) && firestPreferLanguage != null)
            {
                if (firestPreferLanguage.Contains("zh-hans"))
                {
                    return "zh-hans";
                }
                else if (firestPreferLanguage.Contains("zh-hant"))
                {
                    return "zh-hant";
                }
            }
            else if (String.Equals(languageName, "sr", StringComparison.OrdinalIgnoreCase) && firestPreferLanguage != null)
            {
                if (firestPreferLanguage.Contains("sr-latn"))
                {
                    return "sr-latn";
                }
            }
            return languageName;
        }

        // Get Prefferd Language
        // [HKEY_CURRENT_USER\Control Panel\International\User Profile\Languages]
        //MultiSz - value example: {en-IN,en-US,zh-Hans}
        public static string GetFirstPreferredLanguage()
        {
            // Returns the first entry of the multi-string value. A missing key, a value that is
            // not a string array, an empty array or any exception falls back to
            // CurrentUICulture.Name.
            try
            {
                using (RegistryKey preferredLanguageRegKey = Registry.CurrentUser.OpenSubKey(Constants.regPreferredLanguagePath))
                {
                    if (preferredLanguageRegKey != null)
                    {
                        string[] value = preferredLanguageRegKey.GetValue(Constants.regPreferredLanguageValue) as string[];
                        if (value != null && value.Length > 0)
                        {
                            return value[0];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("GetFirstPreferredLanguage Exception: " + e.Message);
            }
            return CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// ResourceManager.GetString walks the culture fallback chain and returns null when no
        /// resource has the key, which GetToastNativeText treats as blank.
        /// </summary>
        private string GetNLSString(string key, CultureInfo culture)
        {
            return gResourceManager.GetString(key, culture);
        }

        /// <summary>
        /// Init stores this in gMessageInfo.LaunchProtocol, and it starts both toast activation
        /// strings.
        /// </summary>
        private string GetVantageLaunchProtocol()
        {
            string result = "evritra-vantage3:discovery?from=toast";
            return result;
        }

        /// <summary>
        /// Plays the same role as GetVantageLaunchProtocol, for the Init branch where the other app
        /// is first.
        /// </summary>
        private string GetBaiyingLaunchProtocol()
        {
            string result = "evritra-baiying:discovery?from=toast";
            return result;
        }

        /// <summary>
        /// Writes the one-time flag as DWORD 1 under the add-in's HKCU key, creating the key if
        /// needed. Failures are only logged, so a failed write lets the toast appear again on a
        /// later call.
        /// </summary>
        private void UpdateDiscoveryToastTriggerLabel()
        {
            try
            {
                using (RegistryKey heartbeatRegKey = Registry.CurrentUser.CreateSubKey(Helper.REGKEY_HEARTBEAT_ADDIN))
                {
                    if (heartbeatRegKey != null)
                    {
                        heartbeatRegKey.SetValue(Helper.regDiscoveryToastLabel, 1, RegistryValueKind.DWord);
                        LogUtil.Logger.Info($"UpdateDiscoveryToastTriggerLabel done");
                    }
                    else
                    {
                        LogUtil.Logger.Info($"UpdateDiscoveryToastTriggerLabel: Failed to open or create registry key");
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("UpdateDiscoveryToastTriggerLabel Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Reads the flag without write access. Only a DWORD equal to 1 counts, since a DWORD is
        /// read back as a boxed int. A missing key or value, another type or value, or an exception
        /// all mean the toast has not been shown yet.
        /// </summary>
        private bool IsDiscoveryToastTriggered()
        {
            try
            {
                using (RegistryKey heartbeatRegKey = Registry.CurrentUser.OpenSubKey(Helper.REGKEY_HEARTBEAT_ADDIN, false))
                {
                    if (heartbeatRegKey != null)
                    {
                        var value = heartbeatRegKey.GetValue(Helper.regDiscoveryToastLabel);
                        if (value != null && value is int && (int)value == 1)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("IsDiscoveryToastTriggered Exception: " + e.Message);
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Chooses which constant action type and event name SendDiscoveryPageMetrics reports.
        /// </summary>
        private enum DiscoveryPageMetricsType
        {
            Popup,
            Click
        }

        /// <summary>
        /// strArguments must not be null, because ToLower would throw and nothing here catches it.
        /// The id is checked again so that direct calls with another id stop early.
        /// </summary>
        private void OnReceiveToastCallback(string strMsgId, string strArguments)
        {
            strArguments = strArguments.ToLower();
            LogUtil.Logger.Info($"OnReceiveToastCallback - Receive message info: id = [{strMsgId}], arg = [{strArguments}]");

            // Check if correct msgId
            if (!CommonToastFunc.IsEquals(strMsgId, Constants.DiscoveryPageMessageId))
            {
                LogUtil.Logger.Info($"Incorrect Message Id for Discovery Toast: {strMsgId}");
                return;
            }

            // Check Discovery Page Toast button type
            if (CommonToastFunc.IsContains(strArguments, Constants.DiscoveryPageToastExplorerMoreButton))
            {
                // Send Discovery Page Metrics
                SendDiscoveryPageMetrics(strMsgId, DiscoveryPageMetricsType.Click);
            }
        }

        /// <summary>
        /// Sends one telemetry event. Popup and Click each pick their own action type and event
        /// name, and the payload always names the explorer-more message. The call blocks until
        /// EventLogger's telemetry task finishes.
        /// </summary>
        private void SendDiscoveryPageMetrics(string strMsgId, DiscoveryPageMetricsType metricsType)
        {
            LogUtil.Logger.Info($"SendDiscoveryPageMetrics Entry");

            // Get Discovery Page Metrics Type and setting from the metrics type
            string strActionType = string.Empty;
            string strEventName = string.Empty;
            if (metricsType == DiscoveryPageMetricsType.Popup)
            {
                strActionType = Constants.DiscoveryPageToastPopupMetricsActionType;
                strEventName = Constants.DiscoveryPageToastPopupMetricsEventName;
            }
            else if (metricsType == DiscoveryPageMetricsType.Click)
            {
                strActionType = Constants.DiscoveryPageToastClickMetricsActionType;
                strEventName = Constants.DiscoveryPageToastClickMetricsEventName;
            }

            var res = new
            {
                MessageName = Constants.DiscoveryPageToastExplorerMoreMessageName,
                MessgeId = strMsgId,
                ActionType = strActionType,
            };

            EventLogger.Instance?.ToastMetricsLog(strEventName, res);
        }
    }
}
