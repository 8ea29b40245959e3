/*
 * Serves an update-service front end. It reports dock firmware details, reads the metrics opt-in,
 * edits install history, lists supported commands and answers proxy and UNC-credential requests.
 * The constructor starts the suspend/resume message pump, then builds the defer, schedule,
 * schedule-XML, active-hours and AD-policy helpers into readonly fields, and finally runs the
 * plugin-migration check. History edits write through the engine database and the history
 * recorder, then return a fresh record from GetUpdateRecord. The proxy and credential handlers
 * only set a status string. Dock queries read the USBDevInfo singleton, so each call sees whatever
 * its last Refresh produced.
 */
using System;
using Evritra.VantageService.Utilities;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Evritra.CertificateValidation;
using System.Net.Http;
using System.Collections.Generic;
using Rendavan.Beans;
using System.Runtime.InteropServices;
using static GarneVel.RpcClient;
using Microsoft.Win32.TaskScheduler;
using GarneVel.SystemUpdateAddin.PayloadTypes;
using Newtonsoft.Json;
using System.Linq;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Rendavan.Util;
using System.Collections.Concurrent;
using GarneVel.SystemUpdateAddin.Defer;
using System.Security.Cryptography.Xml;
using Telrevex.DataTypes;
using Common.telrevex_util;
using System.Security.Policy;
using GarneVel.SystemUpdateAddin.ScheduleUpdate;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using System.Management;

namespace GarneVel.SystemUpdateAddin
{
    using Client = Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
    public partial class SystemUpdateAgent
    {

        /// <summary>
        /// The import is limited to System32, so wininet.dll is resolved only from the system
        /// directory and not from the application folder or the current directory.
        /// </summary>
        [DllImport("wininet.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        /// <summary>
        /// Win32 MessageBox style flags, and the button codes (IDYES, IDOK) that MessageBox returns
        /// and callers compare against.
        /// </summary>
        const int MB_DEFAULT_DESKTOP_ONLY = 0x00020000;
        const int MB_OK = 0x00000000;
        const int MB_OKCANCEL = 0x00000001;
        const int MB_ICONWARNING = 0x00000030;
        const int MB_YESNO = 0x00000004;
        const int IDYES = 6;
        const int IDOK = 1;

        /// <summary>
        /// Returned as-is by GetTriggerType. The constructor does not assign it, so it holds the
        /// enum's default value until something else sets it.
        /// </summary>
        TriggerType _triggerType;
        getAvailableUpdatesDelegate _getavailableupdatesdelegate;
        downloadAndinstallDelegate _downloadandinstalldelegate;

        /// <summary>
        /// Each helper is created exactly once in the constructor. If any factory throws,
        /// construction fails as a whole and no half-built agent is returned.
        /// </summary>
        private readonly DeferUpdatesAgent _DeferUpdatesAgent;
        private readonly ScheduleUpdateBaseAgent _ScheduleUpdateAgent;
        private readonly IScheduleUpdateXMLReader _ScheduleUpdateXMLReader;
        private readonly IScheduleUpdateActiveHours _ScheduleUpdateActiveHours;   
        private readonly IADPolicyAgentWrapper _ADPolicyAgentWrapper;

        /// <summary>
        /// Package family names. LaunchUwp appends "!App" to a family name to form the application
        /// user model id it activates.
        /// </summary>
        private const string UAP_FAMILYNAME = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        private const string UAP_FAMILYNAME_BETA = "E046963F.EvritraCompanionBeta_k1h2ywk1493x8";
        private const string UAP_VANTAGE_LE_FAMILYNAME = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";
        private const string CURRENT_UAP_NAME = "Evritra Vantage";
        private const string CURRENT_LE_UAP_NAME = "Evritra Commercial Vantage";
        public const string CURRENT_BAIYING_APP_NAME = "联想百应";
        private const string OLD_UAP_NAME = "Evritra Companion";
        private const string PRELOAD_TAG_BAIYING = "Baiying";
        private const string PRELOAD_TAG_CONSUMER = "Consumer";
        private const string PRELOAD_TAG_COMMERCIAL = "Commercial";
        public const string CURRENT_LDM_APP_NAME = "Evritra Device Orchestration";
        public const string CURRENT_BAIYING_NAME = "Baiying";

        /// <summary>
        /// The Baiying, Consumer and Commercial client ids have the same string values as the
        /// matching PRELOAD_TAG constants, so either can be compared against the other.
        /// </summary>
        public const string CLIENTID_BAIYING = "Baiying";
        public const string CLIENTID_CONSUMER = "Consumer";
        public const string CLIENTID_COMMERCIAL = "Commercial";
        public const string CLIENTID_LDM = "Evritra Device Manager";

        /// <summary>
        /// Path in hive-prefixed form under the 32-bit WOW6432Node view, paired with the
        /// BadgeStatus value name below.
        /// </summary>
        const string BadgeStatusRegistryPath = @"HKLM\SOFTWARE\WOW6432Node\Evritra\SystemUpdateAddin";
        const string BadgeStatusRegistryKey = "BadgeStatus";
        

        public TriggerType GetTriggerType()
        {
            return _triggerType;
        }

        /// <summary>
        /// Order matters here. The message pump and its suspend/resume handlers are registered
        /// before any helper exists, and the migration check runs last, once every readonly field
        /// has been assigned.
        /// </summary>
        public SystemUpdateAgent()
        {
            try
            {
                messagePumpManager.StartMessagePump(new OnSystemSuspendDelegate(HandleSuspendEvent), new OnSystemResumeDelegate(HandleResumeEvent));
                _DeferUpdatesAgent = CreateDeferAgent();
                _ScheduleUpdateAgent = CreateScheduleAgent();
                _ScheduleUpdateXMLReader = CreateScheduleXMLReader();
                _ScheduleUpdateActiveHours = CreateScheduleUpdateActiveHours();
                _ADPolicyAgentWrapper = CreateADPolicyAgentWrapper();
                CheckAndRunSearchAndInstall_FromPluginMigration();
            }
            catch (Exception e)
            {
                // Callers receive only the original message text; the caught exception is not
                // attached as an inner exception.
                throw new Exception("Exception while creating an System Update Agent. Message: " + e.Message);
            }
        }


        /// <summary>
        /// Read-only static views over static counters that other parts of the class maintain,
        /// shared by every agent instance.
        /// </summary>
        public static bool IsReportProgress
        {
            get
            {
                return _IsReportProgress;
            }
        }
        public static int CallGetStatusCount
        {
            get
            {
                return _callGetStatusCount;
            }
        }

        /// <summary>
        /// Succeeds only if the package is installed and activation hands back a nonzero process
        /// id. An uninstalled package, a failed activation or any exception returns false, because
        /// processId stays 0 unless activation set it.
        /// </summary>
        public bool LaunchUwp(string familyName)
        {
            LogUtil.Logger.Info("Launch application:" + familyName);
            uint processId = 0;
            try
            {
                var packageLocator = new PackageLocator();

                if (packageLocator.IsUWPInstalled(familyName))
                {
                    LogUtil.Logger.Info(familyName + " is installed, trying to launch with appUserModelId: " + familyName + "!App");
                    // Activation happens inside the ImpersonateHelper scope, which is disposed as
                    // soon as ActivateApplication returns.
                    using (var impersonateHelper = new Evritra.VantageService.Utilities.Impersonate.ImpersonateHelper(false))
                    {
                        // PreventForegroundActivation starts the app without bringing its window
                        // to the front.
                        Rendavan.Util.ApplicationActivationHelper.ActivateApplication(familyName + "!App", string.Empty, Rendavan.Util.ActivateOptions.NonePackageName | Rendavan.Util.ActivateOptions.PreventForegroundActivation, out processId);
                    }
                }
                else
                {
                    LogUtil.Logger.Info(familyName + " not installed");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception while trying to launch application. " + ex.Message);
            }
            return processId != 0;
        }

        /// <summary>
        /// An empty payload skips the download option entirely. Otherwise the payload is parsed as
        /// JSON and only its DownloadFile flag is read.
        /// </summary>
        public DockInfoResponse GetDockInfo(string payload = "")
        {
            if (!string.IsNullOrEmpty(payload))
            {
                dynamic payloadParam = JsonConvert.DeserializeObject(payload);
                bool downloadDocsJson = false;
                try
                {
                    // If the payload parses to null, or lacks DownloadFile, the cast of a null
                    // dynamic to bool throws. The catch below then leaves downloadDocsJson false,
                    // so a payload like {"Other":1} triggers no download.
                    downloadDocsJson = (bool)payloadParam?.DownloadFile;
                } 
                catch (Exception ex)
                {
                    LogUtil.Logger.Warn("The Downloadfile parameter got an exception: " + ex.Message);
                }

                if (downloadDocsJson)
                {
                    // Fire-and-forget on the thread pool. The download is not awaited, and the
                    // dock query below proceeds at once.
                    Task.Run(() => { USBDevInfo.DownloadSupportedDocsJsonFile(); });
                }
            }

            LogUtil.Logger.Info("Starting get dock info");
            DockInfoResponse dockInfoResponse = new DockInfoResponse();
            // Refresh re-reads the attached USB devices into the singleton and reports whether a
            // dock was found. The fields read below come from this refresh.
            bool dockFound = USBDevInfo.Instance.Refresh();
            LogUtil.Logger.Info("Dock found : " + dockFound);
            if (dockFound)
            {
                // A dock missing any identifying field is reported exactly like no dock: an empty
                // response with all fields unset.
                if (!DockFoundIsValid())
                {
                    return dockInfoResponse;
                }

                dockInfoResponse.ProductName = USBDevInfo.Instance.ProductName;
                dockInfoResponse.MachineType = USBDevInfo.Instance.MachineType;
                dockInfoResponse.FirmwareVersion = USBDevInfo.Instance.FWVersion;
            }
            return dockInfoResponse;           
        }

        /// <summary>
        /// True only when ProductName, MachineType and FWVersion are all non-empty. For example, a
        /// dock reporting a product name and machine type but an empty firmware version yields
        /// false.
        /// </summary>
        private bool DockFoundIsValid()
        {
            bool result = true;

            if(string.IsNullOrEmpty(USBDevInfo.Instance.ProductName))
            {
                result = false;
            }
            if(string.IsNullOrEmpty(USBDevInfo.Instance.MachineType))
            {
                result = false;
            }
            if(string.IsNullOrEmpty(USBDevInfo.Instance.FWVersion))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Maps the HKCU value "1" to metrics on and "0" to metrics off. Any other string, a
        /// missing key or value, or an exception leaves EnvironmentManager's current MetricsEnabled
        /// unchanged.
        /// </summary>
        public void SetMetricsPreference()
        {
            var metricsEnabled = string.Empty;
            try
            {
                SystemContextRegistrySystem rs = new SystemContextRegistrySystem();
                RegistryContainer key = rs.LoadContainer(@"HKEY_CURRENT_USER\SOFTWARE\Evritra\Metrics");
                if (key != null)
                {
                    IContainerValue val = key.GetValue("com.evritra.companion");
                    if (val != null)
                    {
                        metricsEnabled = val.GetValueAsString();
                        if ("1" == metricsEnabled)
                        {
                            Rendavan.Environment.EnvironmentManager.Instance.MetricsEnabled = true;
                        }
                        else if ("0" == metricsEnabled)
                        {
                            Rendavan.Environment.EnvironmentManager.Instance.MetricsEnabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception SetMetricsPreference " + ex.Message);
            }

            // metricsEnabled is still empty when the key or value was absent, or when an exception
            // hit before the read. The only effect is this log line.
            if (string.Empty == metricsEnabled || null == metricsEnabled)
            {
              LogUtil.Logger.Info("Unable to get metrics setting");
            }
            LogUtil.Logger.Info("MetricsEnabled is " + Rendavan.Environment.EnvironmentManager.Instance.MetricsEnabled);
        }

        /// <summary>
        /// Deletes each listed GUID through the history recorder, one at a time, then rebuilds the
        /// full history. An empty list just returns the current record.
        /// </summary>
        internal UpdateHistory DeleteUpdateHistoryItems(Evritra.Modern.SystemOptimizationTypes.Contracts.SystemUpdate.DeleteHistoryItemsRequest requestXml)
        {
            foreach (string historyItemGuid in requestXml.HistoryItems) 
            { 
                Rendavan.UpdateHistory.UpdateHistoryRecorder.Instance.Delete(historyItemGuid);
            }

            return GetUpdateRecord();
        }

        internal UpdateHistory InsertUpdateHistoryItems(Evritra.Modern.SystemOptimizationTypes.Contracts.SystemUpdate.InsertHistoryItemsRequest requestXml)
        {
            // The engine fills both dictionaries by reference. updateList is keyed by package id,
            // and that key is what incoming history items are matched against.
            var updateList = new Dictionary<string, Update>();
            var downloadDictionary = new Dictionary<Update, string>();

            // Get DB from engine
            Rendavan.Engine.PluginDataBase.Instance.GetPluginDataBase(ref updateList, ref downloadDictionary);

            var updateHistoryManager = new Rendavan.UpdateHistory.UpdateHistoryManager();

            foreach (var historyItem in requestXml.HistoryItems)
            {
                string itemPackageId = historyItem.packageID;
                string result = historyItem.installationStatus;
                // Items whose packageID is not in the plugin database are skipped without logging
                // or error. Only known updates get history entries.
                if (updateList.ContainsKey(itemPackageId))
                {
                    // Match the item provided to an existing update to create a history object from.  We'll use the existing one.
                    var updateFromCache = updateList[itemPackageId];

                    // Status and Description use to match the necessary history info
                    UpdateStatus status;
                    var desc = string.Empty;

                    // Maps the client's status text to an engine status and a history description.
                    // For example, "Canceled" gives CANCELED/"Canceled", while an unrecognised
                    // text such as "Pending" falls to NEW/"NotInstalled".
                    switch (result)
                    {
                        case "Success":
                            status = UpdateStatus.INSTALL_SUCCESSFUL;
                            desc = "InstallSuccess";
                            break;
                        case "InstallFailed":
                            status = UpdateStatus.INSTALL_FAILED;
                            desc = "InstallFailed";
                            break;
                        case "Canceled":
                            status = UpdateStatus.CANCELED;
                            desc = "Canceled";
                            break;
                        case "DownloadFailed":
                            status = UpdateStatus.DOWNLOAD_FAILED;
                            desc = "DownloadFailed";
                            break;
                        default:
                            status = UpdateStatus.NEW;
                            desc = "NotInstalled";
                            break;
                    }

                    // The install time is stamped on the cached update before any save, so the
                    // history entry, the recorder and ChangeInstallDate all see the current time
                    // in ticks.
                    updateFromCache.InstallDate = DateTime.Now.Ticks;

                    // History is saved once before the database status change and again after it,
                    // each time with the same description and status text.
                    updateHistoryManager.SaveUpdateHistory(updateFromCache, desc, $"Status: {status}");

                    Rendavan.UpdateHistory.UpdateHistoryRecorder.Instance.RecordUpdateInstallationResult(updateFromCache, status);
                    Rendavan.Engine.DataBase.Instance.ChangeInstallDate(updateFromCache, false);

                    Rendavan.Engine.DataBase.Instance.ChangeStatus(updateFromCache, status);
                    updateHistoryManager.SaveUpdateHistory(updateFromCache, desc, $"Status: {status}");

                    // The WMI export runs once per matched item, and only when the commercial
                    // edition is installed.
                    if (Telrevex.Util.EnvironmentUtilities.IsVantageLEInstalled())
                    {
                        updateHistoryManager.ExportUpdateHistoryToWmi();
                    }

                    LogUtil.Logger.Info(string.Format("Saving update in History and WMI. Update: {0}, Status {1} ", updateFromCache.Title, updateFromCache.Status));
                }
            }
            
            // The returned history is rebuilt after all items are processed, so it includes every
            // entry added in this call.
            return GetUpdateRecord();
        }


        /// <summary>
        /// Returns a fixed list of 18 command keys whose values are the strings "true" or "false",
        /// not booleans. Set-Proxy, Set-UNCCredential and Get-UpdateParameters are the three
        /// advertised as "false".
        /// </summary>
        public CapabilityResponse GetCapabilities()
        {
            Client.Capability[] capabilityListArray = new Client.Capability[] {
                new Client.Capability() {Key = "Get-AvailableUpdates", Keyvalue= "true"},
                new Client.Capability() {Key = "Do-DownloadAndInstallUpdates", Keyvalue= "true"},
                new Client.Capability() {Key = "Do-ControlUpdateProgress", Keyvalue= "true"},
                new Client.Capability() {Key = "Set-Proxy", Keyvalue= "false"},
                new Client.Capability() {Key = "Set-UNCCredential", Keyvalue= "false"},
                new Client.Capability() {Key = "Get-CriticalUpdateNumber", Keyvalue= "true"},
                new Client.Capability() {Key = "Get-UpdateSchedule", Keyvalue= "true"},
                new Client.Capability() {Key = "Set-UpdateSchedule", Keyvalue= "true"},
                new Client.Capability() {Key = "Get-UpdateParameters", Keyvalue= "false"},
                new Client.Capability() {Key = "Get-UpdateHistory", Keyvalue= "true"},
                new Client.Capability() {Key = "Get-MostRecentUpdateInfo", Keyvalue= "true"},
                new Client.Capability() {Key = "Do-ExitWindows", Keyvalue= "true"},
                new Client.Capability() {Key = Evritra.Modern.Contracts.SystemOptimization.SystemUpdate.ContractConstants.Get.CommandNameSetIgnoredUpdates, Keyvalue= "true"},
                new Client.Capability() {Key = Evritra.Modern.Contracts.SystemOptimization.SystemUpdate.ContractConstants.Get.CommandNameGetIgnoredUpdates, Keyvalue= "true"},
                new Client.Capability() {Key = Evritra.Modern.Contracts.SystemOptimization.SystemUpdate.ContractConstants.Get.CommandNameDoUnloadPlugin, Keyvalue= "true"},
                new Client.Capability() {Key = Evritra.Modern.Contracts.SystemOptimization.SystemUpdate.ContractConstants.Get.CommandNameCommonDownloadAndInstall, Keyvalue= "true"},
                new Client.Capability() {Key = Evritra.Modern.Contracts.SystemOptimization.SystemUpdate.ContractConstants.Get.CommandNameDeleteHisotryItems, Keyvalue= "true"},
                new Client.Capability() {Key = Evritra.Modern.Contracts.SystemOptimization.SystemUpdate.ContractConstants.Get.CommandNameInsertHistoryItems, Keyvalue= "true"}
            };

            Evritra.Modern.Contracts.SystemOptimization.SystemUpdate.CapabilityResponse response = new Client.CapabilityResponse() { CapabilityList = capabilityListArray };
            return response;
        }

        /// <summary>
        /// No proxy setting is applied. A non-null request gets Status "Success", and a null
        /// request returns a response whose Status was never assigned.
        /// </summary>
        public Client.SetProxyResponse SystemUpdate_SetProxy(Client.SetProxyRequest requestXml)
        {
            Evritra.Modern.Contracts.SystemOptimization.SystemUpdate.SetProxyResponse response = new Client.SetProxyResponse();
            try
            {
                if (requestXml != null)
                    response.Status = SystemUpdateAgent.Result.Success.ToString();
            }
            catch (Exception ex)
            {
                response.Status = SystemUpdateAgent.Result.Failure.ToString();
                LogUtil.Logger.Info(String.Format("Exception while handling Set-Proxy contract request.\r\n{0}\r\n exception info:{1}", requestXml, ex.ToString()));
            }
            return response;
        }

        /// <summary>
        /// Like SystemUpdate_SetProxy, no credential is stored. Status is "Success" for any
        /// non-null request and left unassigned for null.
        /// </summary>
        public Client.SetUNCCredentialResponse SetUNCCredential(Client.SetUNCCredentialRequest requestXml)
        {
            Client.SetUNCCredentialResponse response = new Client.SetUNCCredentialResponse();

            try
            {
                if (requestXml != null)
                {
                    response.Status = SystemUpdateAgent.Result.Success.ToString();
                }
            }
            catch (Exception ex)
            {
                response.Status = SystemUpdateAgent.Result.Failure.ToString();
                LogUtil.Logger.Info(String.Format("Exception while handling Set-UNCCredential contract request.\r\n{0}\r\n exception info:{1}", requestXml, ex.ToString()));
            }
            return response;
        }
    }
}
