/*
 * Shows one privacy-alert toast through a messaging RPC call and reports its display and clicks as
 * metrics events. A lazily created singleton picks one of two app variants once, in Init, and
 * stores the message id, registry key, app identity and launch protocol in the static gMessageInfo
 * that every later step reads. PopupToast runs OnPopupToast under a lock. That method checks the
 * hypothesis flag, app installation and quiet time, then sends a Message JSON that wraps a toast
 * XML template, and on success stamps the display time in the registry. Button activations come
 * back through ReceiveToastCallback, and the RPC response payload is also read for metrics.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Newtonsoft.Json;
using SmartInteractAddin.ContractHandlers;
using SmartInteractAddin.PayloadTypes.Toast;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Windows.System.UserProfile;

namespace SmartInteractAddin.Toast
{
    public class PrivacyAlertToast
    {
        /// <summary>
        /// Set once by Instance(). gLock is an instance field and is what serializes toast
        /// attempts.
        /// </summary>
        private static PrivacyAlertToast gInstance = null;
        private object gLock = new object();
        private static object gLockInstance = new object();
        /// <summary>
        /// Looks up localized toast strings from the embedded resource named here.
        /// </summary>
        private static ResourceManager gResourceManager = new ResourceManager("SmartInteractAddin.Properties.Resource", typeof(PrivacyAlertToast).Assembly);
        /// <summary>
        /// Shared state filled once by Init. Every later method reads the message id, registry key
        /// and protocol from here.
        /// </summary>
        private static ToastMessageInfo gMessageInfo = new ToastMessageInfo();
        /// <summary>
        /// Starts as true, but Init overwrites it from CommonToastFunc.IsVantageFirst() before any
        /// other use.
        /// </summary>
        private static bool gIsVantageFirst = true;

        private PrivacyAlertToast()
        {
            Init();
        }

        /// <summary>
        /// Double checks inside one lock, so at most one instance is built and Init runs exactly
        /// once per process.
        /// </summary>
        public static PrivacyAlertToast Instance()
        {
            lock (gLockInstance)
            {
                if (gInstance == null)
                {
                    gInstance = new PrivacyAlertToast();
                }

                return gInstance;
            }
        }

        public void PopupToast()
        {
            try
            {
                Logger.Info("PAToast: try to show toast");
                // make sure there is just one thread
                Task.Run(() =>
                {
                    // Waiting on the task blocks the caller until the attempt ends. An exception
                    // inside OnPopupToast comes back wrapped in an AggregateException.
                    lock (gLock)
                    {
                        OnPopupToast();
                    }
                }).Wait();
            }
            catch (Exception ex)
            {
                Logger.Error("PAToast: show toast failed! " + ex.Message);
            }
        }

        public void ReceiveToastCallback(string strMsgId, string strArguments)
        {
            try
            {
                // Null inputs become the text "null". OnReceiveToastCallback can then lower-case
                // the arguments, and a null id fails its id check.
                OnReceiveToastCallback(strMsgId ?? "null", strArguments ?? "null");
            }
            catch (Exception ex)
            {
                Logger.Error("Receive message exception: " + ex.Message);
            }
        }

        private void Init()
        {
            // This flag decides every variant-specific value below and the metrics event name
            // later on.
            gIsVantageFirst = CommonToastFunc.IsVantageFirst();

            if (gIsVantageFirst)
            {
                gMessageInfo.MsgId = Constants.PrivacyAlertMessageId;
                gMessageInfo.RegKeyPath = Constants.PrivacyAlertToastRegKey;
                gMessageInfo.AssociationApp = "E046963F.EvritraCompanion_k1h2ywk1493x8";
                gMessageInfo.AppUserModelId = "E046963F.EvritraCompanion_k1h2ywk1493x8!App";
                gMessageInfo.PackageFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
                // The protocol is generated once here, so its random query value stays the same
                // for every toast this instance shows.
                gMessageInfo.LaunchProtocol = GetVantageLaunchProtocol();
            }
            else
            {
                gMessageInfo.MsgId = Constants.ByPrivacyAlertMessageId;
                gMessageInfo.RegKeyPath = Constants.ByPrivacyAlertToastRegKey;
                gMessageInfo.AssociationApp = "E046963F.EvritraBaiYing_k1h2ywk1493x8";
                gMessageInfo.AppUserModelId = "E046963F.EvritraBaiYing_k1h2ywk1493x8!App";
                gMessageInfo.PackageFamilyName = "E046963F.EvritraBaiYing_k1h2ywk1493x8";
                gMessageInfo.LaunchProtocol = GetBaiyingLaunchProtocol();
            }
        }

        /// <summary>
        /// Gates run in order and the first failing one ends the attempt. The installation check
        /// accepts either app, whichever variant was chosen in Init.
        /// </summary>
        private void OnPopupToast()
        {
            if (!IsHypothesisSupport())
            {
                Logger.Info("PAToast: not support in hypothesis");
                return;
            }

            if (!CommonToastFunc.IsVantageInstalled() && !CommonToastFunc.IsBaiyingInstalled())
            {
                Logger.Info("PAToast: no vantage & baiying installed");
                return;
            }

            // Reads the same registry key that SetDisplayInfo writes, so each variant has its own
            // timing state.
            if (!IsQuietTimeFinished())
            {
                Logger.Info("PAToast: do not show toast during OOBE quiet time");
                return;
            }

            // The display time and the send metric are written only when the RPC reports error
            // code 0. A failed registry write does not stop the metric.
            if (ShowToastMessage())
            {
                SetDisplayInfo();

                SendMetricsData(gMessageInfo.MsgId, Constants.ToastSendMessageTrigger);

                Logger.Info("PAToast: show toast successful!!!");
            }
            else
            {
                Logger.Info("PAToast: failed to show toast");
            }
        }

        /// <summary>
        /// Sends this JSON query so the hypothesis helper can answer for the privacy-alert toast
        /// feature.
        /// </summary>
        private bool IsHypothesisSupport()
        {
            string strHypothesisParam = "{\"var\":\"HypothesisGroups.PrivacyAlertToastMessage\"}";
            return CommonToastFunc.IsHypothesisSupportFeature(strHypothesisParam);
        }

        private bool IsQuietTimeFinished()
        {
            string strRegKeyPath = gMessageInfo.RegKeyPath;
            return CommonToastFunc.IsQuietTimeFinished(strRegKeyPath);
        }

        /// <summary>
        /// Any exception from payload building, the RPC call or response parsing makes this method
        /// return false.
        /// </summary>
        private bool ShowToastMessage()
        {
            try
            {
                string strPayload = GetMessagePayload();
                // The RPC client is created for every attempt, using a fixed identifier string.
                GarneVel.RpcClient rpcClient = new GarneVel.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                Evritra.VantageService.Utilities.Contract.Request request = new Evritra.VantageService.Utilities.Contract.Request
                {
                    Contract = "SystemManagement.Messaging",
                    Command = "Popup-Message",
                    Payload = strPayload
                };

                string strAppName = gIsVantageFirst ? "Vantage" : "Baiying";
                string strResult = rpcClient.MakeRequest(request.ToJson(), null, null);
                Logger.Info("Try to show " + strAppName + " toast, Id = " + gMessageInfo.MsgId + ", GMA response:\r\n " + strResult);

                // A null reply is passed on as the text "null" instead of a null string.
                Evritra.VantageService.Utilities.Contract.Response response = Evritra.VantageService.Utilities.Contract.Response.FromJson(strResult ?? "null");
                // Runs before the error-code check, so display metrics are sent even for failed
                // replies. An unparsable payload throws and lands in the catch below.
                BaiyingMetricsParseFromResponse(response?.Payload);

                // With `?.` a null response gives a null int?, which does not equal 0, so the
                // method returns false.
                return (response?.ErrorCode == 0);
            }
            catch (Exception ex)
            {
                Logger.Error("show toast exception: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Every field except the id, association, app identity and template data is fixed text.
        /// Priority "p5" would parse to 5 through ParseProority.
        /// </summary>
        private string GetMessagePayload()
        {
            // `new Guid` throws if MsgId is not in GUID form. ShowToastMessage catches that and
            // reports a failure.
            Message messagePayload = new Message()
            {
                Id = new Guid(gMessageInfo.MsgId),
                Title = "Privacy Alert Toast",
                LastModified = "07-20-2024 12:07:08 AM",
                Revision = "99A27EDE-7D5E-4243-8F51-0708EF4C32A1",
                Priority = "p5",
                Category = "ActionTriggered",
                Association = gMessageInfo.AssociationApp,
                DateCreated = "2024-07-20T12:07:08",
                DateLastUpdated = "2024-07-20T12:07:08",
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
                Initiative = "Smart feature"
            };

            return messagePayload.ToJson();
        }

        /// <summary>
        /// Builds toast XML with a click on the body, a protocol-activated "Learn more" button and
        /// a background "Dismiss" button. All three carry the plugin name and message id in their
        /// query.
        /// </summary>
        private string GetTemplateData()
        {
            string title = "Privacy alert";
            string description = "Some body may be looking at your screen.";
            string learnMore = "Learn more";
            string dismiss = "Dismiss";
            // The English literals above stay in use unless GetToastNativeText replaces them.
            GetToastNativeText(ref title, ref description, ref learnMore, ref dismiss);

            string protocol = gMessageInfo.LaunchProtocol;
            string msgId = gMessageInfo.MsgId;
            string offlineImage = GetOfflineImagePath();
            // The ampersands are written as `&amp;` because the string goes inside XML attribute
            // values.
            string notificationParams = "plugin=SmartInteractAddin&amp;notificationId=" + msgId + "&amp;src=COMPANIONMESSAGE";
            // The separator depends on the protocol. A protocol that already has a query string
            // (the generated one with the random value) gets "&amp;choice=..."; one without, like
            // the fixed protocol, gets "?choice=...".
            string querySeparator = protocol.Contains("?") ? "&amp;" : "?";
            string template = "<toast duration=\"short\" scenario=\"default\" activationType=\"protocol\" launch=\"" + protocol + querySeparator + "choice=content&amp;" + notificationParams + "&amp;activationType=protocol&amp;buttonClicked=content\">" +
                              "<visual><binding template=\"ToastGeneric\">" +
                              "<text>" + title + "</text>" +
                              "<text>" + description + "</text>" +
                              "<image src=\"" + offlineImage + "\"/>" +
                              "</binding></visual>" +
                              "<actions>" +
                              "<action activationType=\"protocol\" content=\"" + learnMore + "\" arguments=\"" + protocol + querySeparator + "choice=learnMore&amp;" + notificationParams + "&amp;activationType=protocol&amp;buttonClicked=LearnMore\"/>" +
                              "<action activationType=\"background\" content=\"" + dismiss + "\" arguments=\"PARAM?choice=dismiss&amp;" + notificationParams + "&amp;activationType=background&amp;buttonClicked=Dismiss\"/>" +
                              "</actions></toast>";
            return template;
        }

        /// <summary>
        /// Fills the four texts in place. When the other app is installed and gIsVantageFirst is
        /// false, fixed Chinese strings are used; otherwise the strings come from resources in the
        /// user's language.
        /// </summary>
        private void GetToastNativeText(ref string title, ref string description, ref string learnMore, ref string dismiss)
        {
            if (CommonToastFunc.IsBaiyingInstalled() && !gIsVantageFirst)
            {
                title = "窥屏告警";
                description = "可能有人正在看着您的屏幕。";
                learnMore = "了解更多";
                dismiss = "忽略";
            }
            else
            {
                // GetPreferredLanguage gives a two-letter code, so the lookup uses the neutral
                // culture (for example "de", not "de-DE").
                var languageCulture = new CultureInfo(GetPreferredLanguage());
                string newTitle = GetNLSString(Constants.PrivacyAlertToastTitle, languageCulture);
                string newDescription = GetNLSString(Constants.PrivacyAlertToastDescription, languageCulture);
                string newLearnMore = GetNLSString(Constants.ToastLearnMoreButton, languageCulture);
                string newDismiss = GetNLSString(Constants.ToastDismissButton, languageCulture);

                // All four strings are replaced together or none at all. A partial translation
                // leaves the whole toast in the English defaults instead of mixing languages.
                if (!string.IsNullOrWhiteSpace(newTitle) &&
                    !string.IsNullOrWhiteSpace(newDescription) &&
                    !string.IsNullOrWhiteSpace(newLearnMore) &&
                    !string.IsNullOrWhiteSpace(newDismiss))
                {
                    title = newTitle;
                    description = newDescription;
                    learnMore = newLearnMore;
                    dismiss = newDismiss;
                }
            }
        }

        /// <summary>
        /// Example: "de-DE" is lowercased to "de-de" and resolves to "de". An empty language list
        /// falls back to "en". An unknown tag throws CultureNotFoundException, which
        /// ShowToastMessage catches.
        /// </summary>
        private string GetPreferredLanguage()
        {
            string language = GlobalizationPreferences.Languages.FirstOrDefault()?.ToLower() ?? "en";
            var cultureInfo = new CultureInfo(language);
            string nativeLanguage = cultureInfo.TwoLetterISOLanguageName ?? "en";
            return nativeLanguage;
        }

        /// <summary>
        /// ResourceManager falls back to the neutral resources when the culture has no entry. It
        /// returns null for an unknown key, and the caller treats null as blank.
        /// </summary>
        private string GetNLSString(string key, CultureInfo culture)
        {
            return gResourceManager.GetString(key, culture);
        }

        /// <summary>
        /// The image sits in a folder named after this assembly's four-part version under
        /// CommonApplicationData. Whether the file exists is only logged; the URI is returned
        /// either way.
        /// </summary>
        private string GetOfflineImagePath()
        {
            string addinVersion = typeof(PrivacyAlertToast).Assembly?.GetName()?.Version?.ToString();
            string commomAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string imagePath = commomAppDataPath + "\\Evritra\\Vantage\\Addins\\SmartInteractAddin\\" + addinVersion + "\\data\\PrivacyAlert.png";
            bool bImageExist = File.Exists(imagePath);
            Logger.Info(string.Format("Image exist: [{0}]. Image path: {1}", bImageExist, imagePath));

            string toastIconUri = "file:///" + imagePath;
            return toastIconUri;
        }

        /// <summary>
        /// Returns a value from 1 to 100. Example: 4-byte value 1234 → 1234 % 100 = 34 → 35, and 99
        /// → 100.
        /// </summary>
        private int GenerateRandomInt()
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] randomNumber = new byte[4];
                rng.GetBytes(randomNumber);
                uint uintValue = BitConverter.ToUInt32(randomNumber, 0);
                int randomInt = (int)(uintValue % 100) + 1;
                return randomInt;
            }
        }

        /// <summary>
        /// The random value goes into the query string, which is why GetTemplateData sees a "?" in
        /// this protocol.
        /// </summary>
        private string GetVantageLaunchProtocol()
        {
            int randomDigit = GenerateRandomInt();
            string protocol = $"evritra-vantage3:privacy-protection?advanced-setting={randomDigit}";
            return protocol;
        }

        private string GetBaiyingLaunchProtocol()
        {
            string protocol = "byo://privacy-protection";
            return protocol;
        }

        /// <summary>
        /// Accepts either variant's message id, whatever Init chose. The return value is not used
        /// by ReceiveToastCallback.
        /// </summary>
        private bool OnReceiveToastCallback(string strMsgId, string strArguments)
        {
            // The arguments are lower-cased before the IsContains checks below.
            strArguments = strArguments.ToLower();
            Logger.Info("Receive message info: id = [" + strMsgId + "], arg = [" + strArguments + "]");
        
            if (!CommonToastFunc.IsEquals(strMsgId, Constants.PrivacyAlertMessageId) &&
                !CommonToastFunc.IsEquals(strMsgId, Constants.ByPrivacyAlertMessageId))
            {
                Logger.Info("Incorrect Message Id for privacy alert: " + strMsgId);
                return false;
            }

            // The checks run in a fixed order and only the first match is recorded. An argument
            // string that matches none of them still returns true with no metric.
            if (CommonToastFunc.IsContains(strArguments, Constants.ToastLearnMoreButton))
            {
                SendMetricsData(strMsgId, Constants.ToastLearnMoreButton);
            }
            else if (CommonToastFunc.IsContains(strArguments, Constants.ToastDismissButton))
            {
                SendMetricsData(strMsgId, Constants.ToastDismissButton);
            }
            else if (CommonToastFunc.IsContains(strArguments, Constants.ToastChoiceContent))
            {
                SendMetricsData(strMsgId, Constants.ToastClickContent);
            }

            return true;
        }

        /// <summary>
        /// Applies only to the ByPrivacyAlertMessageId variant. It maps the messaging service's
        /// completion reason to one metrics action.
        /// </summary>
        private void BaiyingMetricsParseFromResponse(string messageResultPayload)
        {
            // A null payload becomes the JSON literal "null", which deserializes to null. Both
            // reads below then give null and the method returns early.
            MessageDisplayResult msgDislpayResult = JsonConvert.DeserializeObject<MessageDisplayResult>(messageResultPayload ?? "null");
            string completionReason = msgDislpayResult?.CompletionReason;
            string resultArguments = msgDislpayResult?.ResultArguments;
            if (gMessageInfo.MsgId != Constants.ByPrivacyAlertMessageId || string.IsNullOrWhiteSpace(completionReason))
            {
                return;
            }
            if (CommonToastFunc.IsEquals(completionReason, "Displayed"))
            {
                SendMetricsData(Constants.ByPrivacyAlertMessageId, Constants.ToastDisplayed);
            }
            else if (CommonToastFunc.IsEquals(completionReason, "DisplayedAndDismissed"))
            {
                SendMetricsData(Constants.ByPrivacyAlertMessageId, Constants.ToastCloseButton);
            }
            else if (CommonToastFunc.IsEquals(completionReason, "DisplayedAndClicked"))
            {
                if (CommonToastFunc.IsContains(resultArguments, Constants.ToastDismissButton))
                {
                    SendMetricsData(Constants.ByPrivacyAlertMessageId, Constants.ToastDismissButton);
                }
            }
        }

        /// <summary>
        /// Stores the local time in "yyyy-MM-ddTHH:mm:ss" form under the current user's
        /// variant-specific key. That is the same key IsQuietTimeFinished is given.
        /// </summary>
        private bool SetDisplayInfo()
        {
            try
            {
                // CreateSubKey opens the key, or creates it if missing.
                using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(gMessageInfo.RegKeyPath))
                {
                    if (registryKey != null)
                    {
                        string lastDisplayTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                        registryKey.SetValue(Constants.ToastLastDisplayDateTime, lastDisplayTime);
                        registryKey.Close();
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached when the key is null or any registry call throws.
            return false;
        }

        /// <summary>
        /// Sends one event with the toast name, the message id and the action. Nothing is sent when
        /// EventLogger.Instance is null.
        /// </summary>
        private void SendMetricsData(string strMsgId, string strActionParam)
        {
            var eventData = new { ToastName = Constants.PrivacyAlertToastName, MessageId = strMsgId, ActionParam = strActionParam };
            // Only PrivacyAlertMessageId maps to "ToastMessage". Any other id, including
            // ByPrivacyAlertMessageId, is logged as "ByToastMessage".
            var metricsEventName = CommonToastFunc.IsEquals(strMsgId, Constants.PrivacyAlertMessageId) ? "ToastMessage" : "ByToastMessage";
            EventLogger.Instance?.Log(metricsEventName, eventData);
        }
    }
}
