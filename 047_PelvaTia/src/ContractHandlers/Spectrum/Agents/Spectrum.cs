/*
 * Decides once per process whether the display burn-protection feature is available, trying a
 * device tag, then a cloud whitelist of panels, then the core library, and exposes display-setting
 * get, set and reset calls that forward to Spectrum_CoreAccessor. Init and
 * GetCapabilityAndStartMonitor share the static capability flag under one lock. Init must run
 * first, because the capability payload and the monitor start both depend on bCapability. Setting
 * changes re-read the turn-on state to refresh the keep-alive flag and the metrics. A background
 * task waits on a named event and runs the uninstall routine when the event is signalled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Newtonsoft.Json;
using PelvaTia.Entry.Dispatcher;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using PelvaTia.ContractHandlers.Spectrum.Agents;
using PelvaTia.PayloadTypes.Spectrum;
using Spectrum.Contract;
using SDC = Spectrum.Contract;
using System.Timers;
using System.Threading;
using Spectrum_CoreWrap;
using Windows.Management.Deployment;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.Addin;

namespace PelvaTia.ContractHandlers.Spectrum.Agents
{
    [ExcludeFromCodeCoverage]
    public class SpectrumSettingsAgent
    {
        /// <summary>
        /// Guards the static flags. C# locks are reentrant, so Init can call
        /// GetCapabilityAndStartMonitor and GetCapabilityResponsePayload while it already holds
        /// this lock.
        /// </summary>
        private static object _lock = new object();
        private static bool bInit = false;
        private static bool bCapability = false;
        /// <summary>
        /// Kept separate from bInit so that a retried Init does not queue a second waiter on the
        /// event.
        /// </summary>
        private static bool bUninstallWaiterStarted = false;
        /// <summary>
        /// Settings key that IsSpectrumCapable uses to cache its result as ValueEnabled or
        /// ValueNotEnabled.
        /// </summary>
        private const string KeyCapableSetting = "OLEDSettings-Capable";
        private const string ValueEnabled = "1";
        private const string ValueNotEnabled = "0";

        /// <summary>
        /// Runs once per process; a failed run leaves bInit false, so the next call retries every
        /// step except the uninstall waiter, which is started only once.
        /// </summary>
        public static void Init()
        {
            lock (_lock)
            {
                if (bInit)
                {
                    return;
                }

                try
                {
                    LogUtil.Logger.Info($"Init ...");

                    // Uninstall Event
                    if (!bUninstallWaiterStarted)
                    {
                        // The task blocks its thread until the named event is signalled. Because
                        // the event is auto-reset, one signal releases this single waiter.
                        Task.Factory.StartNew(() =>
                        {
                            evt.WaitOne();
                            LogUtil.Logger.Info($"Uninstall Event WaitOne Done.");
                            PelvaTia.Entry.Dispatcher.Uninstaller.PerformUninstall();
                        });
                        bUninstallWaiterStarted = true;
                    }

                    // Capability
                    bCapability = IsOLEDTagExisted();
                    LogUtil.Logger.Info($"Init Capability1 {bCapability}");
                    // Sources are tried in order and stop at the first true. The cloud whitelist
                    // check also records the matching panels through SetPanelInfos, and the core
                    // library check runs only when both earlier checks fail.
                    if (!bCapability)
                    {
                        bCapability = GetCapabilityFromCloudSettings();
                        LogUtil.Logger.Info($"Init Capability2 {bCapability}");
                        if (!bCapability)
                        {
                            bCapability = Spectrum_CoreAccessor.IsCapable();
                            LogUtil.Logger.Info($"Init Capability3 {bCapability}");
                        }
                    }

                    // IsTurnOn
                    int taskBarId = 0;
                    int backgroundId = 0;
                    int displayId = 0;
                    // IsTurnedOn fills the three ids through ref; here they are only logged.
                    bool isTurnedOn = Spectrum_CoreAccessor.IsTurnedOn(ref taskBarId, ref backgroundId, ref displayId);
                    LogUtil.Logger.Info($"Init Turned On {isTurnedOn} {taskBarId} {backgroundId} {displayId}");

                    // keep alive
                    LifeCycleMgmt.SpectrumKeepAlive = bCapability && isTurnedOn;
                    // Keep-alive needs both capability and the turned-on state. SetDisplaySettings
                    // later updates it from the turn-on state alone.
                    LogUtil.Logger.Info($"Init Spectrum Keep Alive {bCapability && isTurnedOn}");

                    // upgrade metrics
                    Spectrum_CoreAccessor.Upgrade();

                    // Start new thread to Start OLED Moniotr
                    GetCapabilityAndStartMonitor();

                    // Set only after every step succeeds, so the GetCapabilityAndStartMonitor call
                    // above still saw bInit false and started the monitor.
                    bInit = true;
                    return;
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error($"Init Exception: {ex.Message}");
                    return;
                }
            }

        }

        /// <summary>
        /// Returns null when the feature is not capable or when an exception occurs, and otherwise
        /// a one-item capability payload. The monitor is started only while bInit is false, so
        /// calls made after a successful Init only report capability.
        /// </summary>
        public static CapabilityResponsePayload GetCapabilityAndStartMonitor()
        {
            CapabilityResponsePayload ret = null;
            lock (_lock)
            {
                try
                {
                    if (bCapability)
                    {
                        ret = GetCapabilityResponsePayload();
                        if (!bInit)
                        {
                            // Start new thread to Start OLED Moniotr
                            Task.Factory.StartNew(() =>
                            {
                                // Started as a task, so the caller returns without waiting for the
                                // monitor and the task does not hold _lock.
                                Spectrum_CoreAccessor.StartMoniotr();
                            });
                        }
                    }
                }
                catch (Exception)
                {
                    ret = null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads the current state and forwards it. Metrics are recorded only when the state is
        /// turned on.
        /// </summary>
        public static void SetMetricsData()
        {
            int taskbarId = 0;
            int backgroundId = 0;
            int displayId = 0;

            bool isTurnedOn = Spectrum_CoreAccessor.IsTurnedOn(ref taskbarId, ref backgroundId, ref displayId);

            SetMetricsData(isTurnedOn, taskbarId, backgroundId, displayId);
        }

        public static void SetMetricsData(bool isTurnedOn, int taskbarId, int backgroundId, int displayId)
        {
            if (isTurnedOn)
            {
                LogUtil.Logger.Info($"SetMetricsData On");
                Entry.Dispatcher.MetricsMgmt.SetMetricsData(isTurnedOn, taskbarId, backgroundId, displayId);
            }
            else
            {
                LogUtil.Logger.Info($"SetMetricsData Off");
            }
        }

        /// <summary>
        /// On an exception the new payload comes back with List left at its default.
        /// </summary>
        public static DisplaySettingsResponsePayload GetDisplaySettings()
        {
            DisplaySettingsResponsePayload responsePayload = new DisplaySettingsResponsePayload();
            try
            {
                SDC.DisplaySettingsResponse colorSettingsResponse = Spectrum_CoreAccessor.GetDisplaySettings();

                responsePayload.List = colorSettingsResponse.List;
            }
            catch (Exception)
            {
            }

            return responsePayload;
        }

        public static CommonResponsePayload SetDisplaySettings(DisplaySettingsRequestPayload requestPayload)
        {
            CommonResponsePayload responsePayload = new CommonResponsePayload();
            try
            {
                SDC.DisplaySettingsRequest requestSettings = new SDC.DisplaySettingsRequest();
                requestSettings.List = requestPayload.List;

                // Rewrites the KeyMouseIdleHalf trigger in place before forwarding. For example, a
                // setting with trigger KeyMouseIdleHalf and any timer is sent as KeyMouseIdle with
                // timer "300".
                foreach (SDC.Setting setting in requestSettings.List.Items)
                {
                    if (setting.trigger == "KeyMouseIdleHalf")
                    {
                        setting.trigger = "KeyMouseIdle";
                        setting.timer = "300";
                    }
                }

                SDC.CommonResponse response = Spectrum_CoreAccessor.SetDisplaySettings(requestSettings);


                //Refresh TurnOn status
                int taskbarId = 0;
                // State is re-read after the settings are applied, so keep-alive and metrics
                // reflect the new settings. Keep-alive here does not consider bCapability.
                int backgroundId = 0;
                int displayId = 0;
                bool isTurnedOn = Spectrum_CoreAccessor.IsTurnedOn(ref taskbarId, ref backgroundId, ref displayId);
                LogUtil.Logger.Info($"TurnedOn = {isTurnedOn}. {taskbarId} {backgroundId} {displayId}");

                // keep alive
                LifeCycleMgmt.SpectrumKeepAlive = isTurnedOn;

                //Refresh the metrics data
                SetMetricsData(isTurnedOn, taskbarId, backgroundId, displayId);

                // Reached only if every call above succeeded; otherwise ErrorCode keeps its
                // default value.
                responsePayload.ErrorCode = response.ErrorCode;
            }
            catch (Exception)
            {
            }

            return responsePayload;
        }

        /// <summary>
        /// Unlike SetDisplaySettings, this does not refresh keep-alive or metrics after the reset.
        /// </summary>
        public static DisplaySettingsResponsePayload ResetDisplaySettings()
        {
            DisplaySettingsResponsePayload responsePayload = new DisplaySettingsResponsePayload();
            try
            {
                SDC.DisplaySettingsResponse colorSettingsResponse = Spectrum_CoreAccessor.ResetDisplaySettings();

                responsePayload.List = colorSettingsResponse.List;
            }
            catch (Exception)
            {
            }

            return responsePayload;
        }

        /// <summary>
        /// All members are static, so the private constructor keeps instances from being created.
        /// </summary>
        private SpectrumSettingsAgent()
        {

        }

        /// <summary>
        /// Combines the cached user setting with the capability payload. A cached "1" returns true
        /// at once. Otherwise the payload's BurningProtectionControl entry decides the result, and
        /// that outcome is written back as "1" or "0".
        /// </summary>
        private static bool IsSpectrumCapable(out CapabilityResponsePayload capabilityPayLoad)
        {
            bool bIsCapable = false;
            int intCapable = -1;
            string strCapable = AddinSetting.CurrentUser.Read(KeyCapableSetting);
            if (!string.IsNullOrEmpty(strCapable))
            {
                intCapable = Convert.ToInt32(strCapable);
            }

            capabilityPayLoad = GetCapabilityResponsePayload();

            // A stored "1" skips the payload check. A stored "0" or a missing value is evaluated
            // again on every call.
            if (intCapable == 1)
            {
                bIsCapable = true;
            }
            else if (capabilityPayLoad != null)
            {
                // The payload mirrors bCapability, so value is "True" or "False" from
                // bool.ToString(). For example, bCapability true gives "True", which stores "1"
                // and returns true.
                Capability capability = capabilityPayLoad.List.Items.Where(i => i.key == "BurningProtectionControl").FirstOrDefault();
                if (capability != null && capability.value == "True")
                {
                    AddinSetting.CurrentUser.Write(KeyCapableSetting, ValueEnabled);
                    bIsCapable = true;
                }
                else
                {
                    AddinSetting.CurrentUser.Write(KeyCapableSetting, ValueNotEnabled);
                }
            }

            return bIsCapable;
        }

        /// <summary>
        /// Scans the packages found for the current user and returns true at the first family name
        /// in the fixed set. Any exception from the package query returns false.
        /// </summary>
        private static bool CheckUwpAppExist()
        {
            PackageManager manager = new PackageManager();
            try
            {
                foreach (var package in manager.FindPackagesForUser(""))
                {
                    if ((package.Id.FamilyName == "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8") || (package.Id.FamilyName == "E046963F.EvritraCompanion_k1h2ywk1493x8") || (package.Id.FamilyName == "EvritraCorporation.EvritraSettings_4642shxvsv8s2") || (package.Id.FamilyName == "E046963F.EvritraCompanionBeta_k1h2ywk1493x8"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Accepts the tag name as either a key or a value of the device tag dictionary. An empty
        /// dictionary returns false.
        /// </summary>
        private static bool IsOLEDTagExisted()
        {
            int bRetval = 0;
            Dictionary<string, string> tags = Device.Tag.DeviceTags;
            if (tags.Count > 0)
            {
                string strTag = "System.Profile.OLED";
                if (tags.ContainsKey(strTag))
                {
                    LogUtil.Logger.Info($"{strTag}: tag exist1");
                    bRetval = 1;
                }
                else if (tags.ContainsValue(strTag))
                {
                    LogUtil.Logger.Info($"{strTag}: tag exist2");
                    bRetval = 1;
                }
            }
            return (bRetval == 1) ? true : false;
        }

        private static bool GetCapabilityFromCloudSettings()
        {
            string jsonText = AddinEnvironment.CloudSettings["Spectrum"];
            SpectrumWhiteList whitelist = null;
            try
            {
                // Malformed JSON is caught and returns false.
                whitelist = JsonConvert.DeserializeObject<SpectrumWhiteList>(jsonText);
            }
            catch
            {
                LogUtil.Logger.Info($"CloudSettings exception.");
                return false;
            }

            // A null whitelist object after deserialisation, such as JSON "null", returns false.
            if (whitelist == null || whitelist.WhiteList == null)
            {
                LogUtil.Logger.Info($"WhiteList null.");
                return false;
            }

            List<string> panelInfos = new List<string>();
            string biosHeaderString = string.Empty;
            // Fills panelInfos in place and returns the BIOS header through ref. An empty header
            // stops the check before any panel is matched, so SetPanelInfos is not called.
            Spectrum_CoreAccessor.GetPanelInfoAndBiosHeader(panelInfos, ref biosHeaderString);

            if (biosHeaderString == string.Empty)
            {
                LogUtil.Logger.Info($"bios header empty.");
                return false;
            }
            LogUtil.Logger.Info($"BIOS: {biosHeaderString}");

            List<string> validEdid = new List<string>();

            // Each panel string is first compared with PANELID, ignoring case. Only when no entry
            // matches is it compared with EDID, and that entry must also list the BIOS header.
            // Find returns only the first matching entry, so a later entry with the same EDID is
            // not examined. Example: panels [A1, B2], whitelist [{PANELID a1}, {EDID b2, BIOS
            // [x]}], header X. A1 passes by PANELID and B2 by EDID plus BIOS, so the count is 2
            // and the result is true.
            foreach (String panelInfo in panelInfos)
            {
                LogUtil.Logger.Info($"PANELID or EDID: {panelInfo}");
                SpectrumWhiteListItem foundItem = whitelist.WhiteList.Find(s => string.Compare(s.PANELID, panelInfo, true) == 0);

                if (foundItem != null)
                {
                    LogUtil.Logger.Info($"PANELID: {panelInfo} OK.");
                    validEdid.Add(panelInfo);
                }
                else
                {
                    foundItem = whitelist.WhiteList.Find(s => string.Compare(s.EDID, panelInfo, true) == 0);

                    if ((foundItem != null) && foundItem.BIOS != null)
                    {
                        if (foundItem.BIOS.Find(s => string.Compare(s, biosHeaderString, true) == 0) != null)
                        {
                            LogUtil.Logger.Info($"EDID: {panelInfo} OK.");
                            validEdid.Add(panelInfo);
                        }
                    }
                }

            }
            // The accepted panels are handed on even when the list is empty.
            Spectrum_CoreAccessor.SetPanelInfos(validEdid);
            LogUtil.Logger.Info($"EDID Num: {validEdid.Count}");
            return (validEdid.Count > 0);
        }

        /// <summary>
        /// Builds a fresh one-item list on each call, taking _lock again, which is allowed when the
        /// caller already holds it.
        /// </summary>
        private static CapabilityResponsePayload GetCapabilityResponsePayload()
        {
            CapabilityResponsePayload responsepayload = new CapabilityResponsePayload();

            lock (_lock)
            {
                try
                {
                    responsepayload.List = new SDC.CapabilityList();
                    responsepayload.List.Items.Add(new Capability()
                    {
                        key = "BurningProtectionControl",
                        value = bCapability.ToString()
                    });
                }
                catch (Exception)
                {
                }
            }
            return responsepayload;
        }

        /// <summary>
        /// Named, auto-reset and initially unsignalled. The name lets another process open and
        /// signal it, which releases the waiter started in Init.
        /// </summary>
        private static EventWaitHandle evt = new EventWaitHandle(false, EventResetMode.AutoReset, "PelvaTiaUninstallEvent");
    }

    /// <summary>
    /// Shape of the cloud "Spectrum" JSON: a WhiteList array of items, each with PANELID, EDID and
    /// a BIOS string array.
    /// </summary>
    public class SpectrumWhiteList
    {
        public List<SpectrumWhiteListItem> WhiteList;
    }
    /// <summary>
    /// An entry matches by PANELID alone, or by EDID when its BIOS list contains the current
    /// header.
    /// </summary>
    public class SpectrumWhiteListItem
    {
        public string PANELID;
        public string EDID;
        public List<string> BIOS;
    }
}
