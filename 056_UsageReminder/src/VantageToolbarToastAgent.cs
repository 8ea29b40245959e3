/*
 * Acts on the user's choice from toolbar pin toasts and privacy reminder toasts.
 * HandleReceiveMessageFromVantageToolbarToast parses the event into a NotificationAction, and
 * OnReceiveMessageAction sorts it by notification ID. Privacy IDs increment a remind-later counter
 * through PrivacyRegistryAgent, while toolbar IDs dispatch on the choice in the notification
 * arguments. A toolbar choice may launch a battery gauge package file after a signature trust
 * check, records display state under HKCU\Software\Evritra\BatteryGaugeToast, and sends a
 * TaskAction telemetry event in the background.
 */
using Evritra.CertificateValidation;
using GenericMessagingAddin.PayloadTypes.Messaging;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.TelemetryClient;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace UsageReminder
{
    public class VantageToolbarToastAgent
    {
        /// <summary>
        /// Toolbar toast IDs; UsageReminderRequestResponder keeps the same IDs in its filter.
        /// </summary>
        private static readonly string _VttOnlineMessageId = "B5E6ED0C-3AE8-4435-B6F1-596F946450B6";
        private static readonly string _VttOfflineMessageId = "529387D9-83A2-418E-90A7-3FBBF6E0A12D";
        private static readonly string _VttNewOsMessageId = "7CC4E9F6-3753-5150-969D-242F57861FE6";
        /// <summary>
        /// Shared by all instances and created on first use by SendMetricsData.
        /// </summary>
        private static TelemetryLogger _telemetryLogger = null;
        private static readonly string _vttMetricsTaskname = "HardwareSettings.PinVantageToolbarToast";
        private static readonly string _vttActionPinTaskbar = "HardwareSettings.PinVantageToolbarToast.PinToTaskbar";
        private static readonly string _vttActionNotNow = "HardwareSettings.PinVantageToolbarToast.NotNow";
        private static readonly string _vttActionNeverShow = "HardwareSettings.PinVantageToolbarToast.NeverShow";

        public VantageToolbarToastAgent() { }

        /// <summary>
        /// Exceptions from here on, such as a null NotificationArguments, propagate to the caller;
        /// UsageReminderRequestResponder catches and logs them.
        /// </summary>
        public bool HandleReceiveMessageFromVantageToolbarToast(Event @event)
        {
            Logger.Log(Logger.Level.Info, "VTT - HandleReceiveMessageFromVantageToolbarToast");
            var receivedData = SerializeUtil.Serialization<NotificationAction>.FromJson(@event.EventArgs);
            if (null == receivedData)
            {
                return false;
            }
            return OnReceiveMessageAction(receivedData);
        }

        private bool OnReceiveMessageAction(NotificationAction action)
        {
            Logger.Log(Logger.Level.Info, "VTT - OnReceiveMessageAction id = [" + action.NotificationID + "] plugin = [" + action.PluginName + "] arg = [" + action.NotificationArguments + "]");
            //check is self notification
            if (!string.Equals(action.NotificationID, _VttOnlineMessageId, StringComparison.InvariantCultureIgnoreCase)
                && !string.Equals(action.NotificationID, _VttOfflineMessageId, StringComparison.InvariantCultureIgnoreCase)
                && !string.Equals(action.NotificationID, _VttNewOsMessageId, StringComparison.InvariantCultureIgnoreCase))
            {
                Logger.Log(Logger.Level.Info, "VTT - OnReceiveMessageAction error: illegal NotificationID, judge if it is privacy notificationID.");
                if (string.Equals(action.NotificationID, "D971231A-2525-45DB-8372-5A2AFFD024E3", StringComparison.InvariantCultureIgnoreCase)
                    || string.Equals(action.NotificationID, "863A8C52-30EB-4BEA-8B40-5DBCD354FDFA", StringComparison.InvariantCultureIgnoreCase)
                    || string.Equals(action.NotificationID, "97501F0D-DE1C-4274-B518-E8D745C193C9", StringComparison.InvariantCultureIgnoreCase)
                    || string.Equals(action.NotificationID, "29E9679E-5147-46FD-9C45-A7A52ECCAC34", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.Log(Logger.Level.Info, "OnReceiveMessageAction, it is a privacy message.");
                    OnReceivePrivacyMsgAction(action);
                    return true;
                }
                return false;
            }

            // Choices are matched by substring in this order, so arguments that hold several
            // choices take the first match. A toolbar ID with no known choice still returns true,
            // with no action taken.
            if (action.NotificationArguments.Contains("choice=pintaskbar"))
            {
                Logger.Log(Logger.Level.Info, "VTT - OnReceiveMessageAction choice=pintaskbar or content");
                MsgPinToTaskbar();
                SendMetricsData(_vttActionPinTaskbar);
            }
            else if (action.NotificationArguments.Contains("choice=notnow"))
            {
                Logger.Log(Logger.Level.Info, "VTT - OnReceiveMessageAction choice=notnow");
                MsgNotNow();
                SendMetricsData(_vttActionNotNow);
            }
            else if (action.NotificationArguments.Contains("choice=nevershow"))
            {
                Logger.Log(Logger.Level.Info, "VTT - OnReceiveMessageAction choice=nevershow");
                MsgNeverShow();
                SendMetricsData(_vttActionNeverShow);
            }
            return true;
        }

        /// <summary>
        /// save privacy information to reg
        /// </summary>
        private void OnReceivePrivacyMsgAction(NotificationAction action)
        {
            // Only the remind choice changes anything. Each privacy ID maps to its own counter
            // name, and any other choice is ignored.
            if (action.NotificationArguments.Contains("choice=remind"))
            {
                Logger.Log(Logger.Level.Info, "OnReceiveMessageAction choice=remind");
                switch (action.NotificationID)
                {
                    case "D971231A-2525-45DB-8372-5A2AFFD024E3":
                        UpdateRegistryPrivacyInfo(Constants.PrivacyCalculateReminderLaterCount);
                        break;
                    case "863A8C52-30EB-4BEA-8B40-5DBCD354FDFA":
                        UpdateRegistryPrivacyInfo(Constants.PrivacyBreachReminderLaterCount);
                        break;
                    case "97501F0D-DE1C-4274-B518-E8D745C193C9":
                        UpdateRegistryPrivacyInfo(Constants.PrivacyTrackerReminderLaterCount);
                        break;
                    case "29E9679E-5147-46FD-9C45-A7A52ECCAC34":
                        UpdateRegistryPrivacyInfo(Constants.PrivacyPasswordReminderLaterCount);
                        break;
                }
            }

        }

        /// <summary>
        /// Reads the counter as a string through a fresh PrivacyRegistryAgent, treats empty as 0,
        /// adds one and writes it back, so "2" becomes "3". A non-numeric value makes
        /// Convert.ToInt32 throw, which leaves the counter unchanged.
        /// </summary>
        private void UpdateRegistryPrivacyInfo(string registryKey)
        {
            var privacyRegistryAgent = new PrivacyRegistryAgent();
            var reminderLaterCount = privacyRegistryAgent.GetRegistryValue(registryKey);
            var number = 0;
            if (!string.IsNullOrEmpty(reminderLaterCount))
            {
                number = Convert.ToInt32(reminderLaterCount);
            }
            number++;
            privacyRegistryAgent.SetRegistryValues(registryKey, Convert.ToString(number));
        }

        /// <summary>
        /// Launches ShowBatteryGauge.lnk only when it and EvritraBatteryGaugePackage.dll both exist
        /// and the dll passes the trust check. The display info is then written with never-show set
        /// even if nothing was launched. Exceptions are logged, not thrown.
        /// </summary>
        private void MsgPinToTaskbar()
        {
            try
            {
                var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (programData == null)
                    programData = "C:\\ProgramData";
                string batteryDir = programData + "\\Evritra\\ImController\\Plugins\\EvritraBatteryGaugePackage";

                // The package folder is chosen by OS bitness, for example
                // ...\EvritraBatteryGaugePackage\x64\ on 64-bit Windows.
                if (Environment.Is64BitOperatingSystem)
                {
                    batteryDir = batteryDir + "\\x64\\";
                }
                else
                {
                    batteryDir = batteryDir + "\\x86\\";
                }

                var lnkFilePath = batteryDir + "ShowBatteryGauge.lnk";
                var dllFilePath = batteryDir + "EvritraBatteryGaugePackage.dll";

                if (File.Exists(lnkFilePath) && File.Exists(dllFilePath))
                {
                    if(IsFileTrusted(dllFilePath))
                    {
                        Process.Start(lnkFilePath);
                    }
                }
                else
                {
                    Logger.Log(Logger.Level.Info, "VTT - MsgPinToTaskbar - file not exist: lnk - " + lnkFilePath + ", dll - " + dllFilePath);
                }
                UpdateRegDisplayInfo(true);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Warn, "VTT - Exception occured in MsgPinToTaskbar, error message: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks for ToolbarLearnMore.exe under x86 first and then x64, and launches it only when
        /// it exists and is trusted. It then writes display info without never-show. Unlike
        /// MsgPinToTaskbar it has no catch, so exceptions reach the caller.
        /// </summary>
        private void MsgNotNow()
        {
            var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (programData == null)
                programData = "C:\\ProgramData";
            var toolbarLearnMorePath = programData + "\\Evritra\\ImController\\Plugins\\EvritraBatteryGaugePackage\\x86\\ToolbarLearnMore.exe";
            if (!File.Exists(toolbarLearnMorePath))
            {
                toolbarLearnMorePath = programData + "\\Evritra\\ImController\\Plugins\\EvritraBatteryGaugePackage\\x64\\ToolbarLearnMore.exe";
            }
            if (File.Exists(toolbarLearnMorePath))
            {
                if(IsFileTrusted(toolbarLearnMorePath))
                {
                    Process.Start(toolbarLearnMorePath);
                }
            }
            else
            {
                Logger.Log(Logger.Level.Info, "VTT - MsgNotNow - file not exist: " + toolbarLearnMorePath);
            }

            UpdateRegDisplayInfo(false);
        }

        private void MsgNeverShow()
        {
            UpdateRegDisplayInfo(true);
        }

        /// <summary>
        /// Stamps LastDisplayTime and writes DisplayTimes as a DWORD. The stored count is kept, 1
        /// is used when none is stored, and never-show forces 4. Example: a stored 2 stays 2 for
        /// not now and becomes 4 for pin or never show.
        /// </summary>
        private void UpdateRegDisplayInfo(bool bNeverShow)
        {
            RegistryKey toastKey = null;
            try
            {
                var rootKey = Registry.CurrentUser;
                // Opened writable so the values can be set; CreateSubKey covers the case where the
                // key does not yet exist.
                toastKey = rootKey.OpenSubKey("Software\\Evritra\\BatteryGaugeToast", true);
                if (toastKey == null)
                {
                    toastKey = rootKey.CreateSubKey("Software\\Evritra\\BatteryGaugeToast");
                }

                if (toastKey == null)
                    return;

                // ToFileTime converts the local time to UTC FILETIME ticks, stored as a QWORD.
                toastKey.SetValue("LastDisplayTime", DateTime.Now.ToFileTime(), RegistryValueKind.QWord);

                var displayTimes = 1;
                var valueObj = toastKey.GetValue("DisplayTimes");
                if (valueObj != null)
                    displayTimes = Convert.ToInt32(valueObj);

                if (bNeverShow)
                {
                    displayTimes = 4;
                }

                toastKey.SetValue("DisplayTimes", displayTimes, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Warn, "VTT - Exception occured in UpdateRegDisplayInfo, error message: " + ex.Message);
            }
            finally
            {
                // The key is closed on every path, including the early return taken when it could
                // not be opened or created.
                if (toastKey != null)
                    toastKey.Close();
            }
        }

        /// <summary>
        /// Payload for the TaskAction telemetry event: the fixed task name with the chosen action,
        /// marked as a user request with result 0.
        /// </summary>
        private static object CreateTaskAction(string strActionParam)
        {
            var requestResultModel = new
            {
                TaskName = _vttMetricsTaskname,
                Activity = "request",
                Source = "user",
                Action = strActionParam,
                Result = "0",
            };

            return requestResultModel;
        }

        /// <summary>
        /// Runs on a thread-pool task that is not awaited, so the user's action completes without
        /// waiting for telemetry; failures are only logged.
        /// </summary>
        private void SendMetricsData(string strActionParam)
        {
            Task.Run(() =>
            {
                try
                {
                    if (null == _telemetryLogger)
                    {
                        _telemetryLogger = new TelemetryLogger("EvritraCompanionAppPlugin", "1.0.0.0", "appKey");
                    }
                    if (null != _telemetryLogger)
                    {
                        _telemetryLogger.LogEvent("TaskAction", CreateTaskAction(strActionParam), null);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.Level.Warn, "VTT - Exception occured in SendMetricsData, error message: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Only a Trusted status returns true. Any other status, or an exception from
        /// FileValidator, returns false. The status and the time taken are logged, or the exception
        /// message when the check throws.
        /// </summary>
        private bool IsFileTrusted(string filePath)
        {
            bool isTrusted = false;
            try
            {
                var startTime = DateTime.Now;
                TrustStatus trustStatus = FileValidator.GetTrustStatus(filePath);
                Logger.Log(Logger.Level.Info, string.Format("CheckIfTrusted.GetTrustStatus finished, GetTrustStatus result: {0}, time cost: {1}.", trustStatus, DateTime.Now.Subtract(startTime)));
                if (trustStatus == TrustStatus.Trusted)
                {
                    isTrusted = true;
                }
                else
                {
                    Logger.Log(Logger.Level.Info, string.Format("CheckIfTrusted: file not trusted, filepath:{0}, status: {1}.", filePath, trustStatus));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Warn, "CheckIfTrusted failed, error message: " + ex.Message);
            }
            return isTrusted;
        }
    }
}
