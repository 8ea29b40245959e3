/*
 * Holds the add-in's runtime configuration and per-user state. LoadSettings turns the string
 * CloudSettings dictionary into typed limits, app allow-lists, a geo-to-URI map and the registry
 * locations of the group-policy and user privacy switches. GetMetricsPolicy combines the
 * group-policy value with a per-SID user toggle, which is cached in UserOptions and overwritten
 * whenever MetricsPreferenceResponder raises PrivacyOptionChanged. GetFakeUid maps each SID to a
 * random GUID kept in UidTable and persisted to the registry. The machine info and package-install
 * state are cached after they are first read.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using Common.ContractHandlers;
using Common.Model.AddinManifest.Ludp;
using Common.Model.Device;
using Common.Model.Sql;
using Common.Utils;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using System;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.Impersonate;
using Windows.Management.Deployment;

namespace Common
{
    /// <summary>
    /// UidTable and UserOptions are guarded by locking those objects themselves, while the scalar
    /// settings and LudpGeoMap are replaced or filled without a lock.
    /// </summary>
    public class AddinContext : IAddinContext
    {
        /// <summary>
        /// Package family names are matched exactly against installed packages, and are used as
        /// folder names under LocalApplicationData\Packages when the package query fails.
        /// </summary>
        public const string VANTAGEConsumerFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        public const string VANTAGECommercialFamilyName = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";

        /// <summary>
        /// Units follow the conversions in LoadSettings: the data remain time is in seconds (86400
        /// is one day) and the transmission interval is in milliseconds (3,600,000 is one hour).
        /// </summary>
        public const long DefaultDataRemainTime = 24 * 60 * 60;
        /// <summary>
        /// These are the fallbacks LoadSettings applies whenever the matching cloud value does not
        /// parse as an int.
        /// </summary>
        public const int DefaultPackageSize = 100;
        public const int DefaultPackagesPerUpload = 5000;
        public const long DefaultTransmissionInterval = 60 * 60 * 1000;

        private LudpSettings _ludpSettings;
        private MachineInfo _machineInfo;
        private readonly object _vantageLock = new object();

        /// <summary>
        /// Filled once by GetVantageInstalledState and never cleared, so changes to installed
        /// packages after the first call are not seen by this instance.
        /// </summary>
        private VantageInstalledState _vantageInstalledState;

        public long DataRemainTime { get; private set; } = DefaultDataRemainTime;

        public int PackageSize { get; private set; } = DefaultPackageSize;

        public int PackagesPerUpload { get; private set; } = DefaultPackagesPerUpload;

        public long TransmissionInterval { get; private set; } = DefaultTransmissionInterval;

        /// <summary>
        /// Stays empty until a skipError cloud setting is loaded; a later load without that key
        /// keeps the previous list.
        /// </summary>
        public List<int> SkipError { get; private set; } = new List<int>();

        public IDictionary<string, string> LudpGeoMap { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Loaded from the registry when the instance is created, so SID-to-GUID mappings written
        /// by GetFakeUid survive restarts.
        /// </summary>
        public IDictionary<string, string> UidTable { get; } = Helper.LoadUidTable();

        /// <summary>
        /// Settable so that another dictionary can be supplied before LoadSettings reads it.
        /// </summary>
        public IDictionary<string, string> CloudSettings { get; set; } =
            AddinEnvironment.CloudSettings; // for unit test convenience

        /// <summary>
        /// Per-SID privacy toggle cache. Entries are never removed, so once a SID has a value the
        /// registry is not read for it again in this instance.
        /// </summary>
        private IDictionary<string, bool> UserOptions { get; } = new Dictionary<string, bool>();

        #region constructors

        public AddinContext()
        {
            // Subscribes to a static event, so the event keeps this instance reachable and every
            // instance created receives the changes.
            MetricsPreferenceResponder.PrivacyOptionChanged += OnPrivacyOptionChanged;
        }

        #endregion

        /// <summary>
        /// Re-read on every access; null when the current user cannot be resolved.
        /// </summary>
        public string LogonUserId => Helper.GetLogonUserId();

        /// <summary>
        /// The LocalSystem SID, S-1-5-18.
        /// </summary>
        public string SystemUserId =>
            new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).ToString();

        public ISet<string> AppWhiteList { get; private set; }

        public ISet<string> AppWhiteListForEnforcedApi { get; private set; }

        /// <summary>
        /// GpToggle is null when settings have not been loaded or the policy value matches neither
        /// the enabled nor the disabled value; UserToggle turns such unknown states into false.
        /// </summary>
        public MetricsPolicy GetMetricsPolicy(string sid)
        {
            bool? gp = Helper.IsMetricEnabled(new RegistryHelper(), _ludpSettings?.ADPolicy);
            bool userToggle = GetUserPrivacyOption(sid);

            return new MetricsPolicy
            {
                UserToggle = userToggle,
                GpToggle = gp
            };
        }

        /// <summary>
        /// With fromCache false (the default) it always tries a fresh read; with true it reads only
        /// if nothing is cached yet. A failed read leaves the previous cached value in place, so
        /// the result is null only if no read has ever succeeded.
        /// </summary>
        public MachineInfo GetMachineInfo(bool fromCache=false)
        {
            if((!fromCache) || (_machineInfo == null)) {
                MachineInfo info = Helper.GetDeviceInfo();
                if (info != null) {
                    _machineInfo = info;
                }
            }
            return _machineInfo;
        }

        /// <summary>
        /// Returns a stable random GUID per SID: the existing entry from UidTable, or else a new
        /// one added under the lock, so concurrent callers for the same SID get the same value.
        /// </summary>
        public string GetFakeUid(string sid)
        {
            string guid;
            lock (UidTable) {
                if (UidTable.ContainsKey(sid))
                {
                    return UidTable[sid];
                }
                guid = Guid.NewGuid().ToString();
                UidTable.Add(sid, guid);
            }
            // The registry write happens after the lock is released and its result is ignored, so
            // the in-memory mapping is used even if persisting fails.
            Helper.SaveUserId(new RegistryHelper(), sid, guid); //persist uid
            return guid;
        }

        /// <summary>
        /// Required keys are read with the indexer, so a missing key throws KeyNotFoundException;
        /// only skipError is optional. This also builds _ludpSettings, which the privacy lookups
        /// need before they can return real values.
        /// </summary>
        public void LoadSettings()
        {
            // Entries are trimmed and lower-cased, so Foo.exe | BAR gives {foo.exe, bar}, and
            // lookups must use lower-case names. An empty value yields a set holding one empty
            // string.
            AppWhiteList = CloudSettings["appWhiteList"].Split('|')
                    .Select(item => item.Trim().ToLowerInvariant()).ToHashSet();

            AppWhiteListForEnforcedApi = CloudSettings["appWhiteListForEnforcedApi"].Split('|')
                .Select(item => item.Trim().ToLowerInvariant()).ToHashSet();

            // A value that does not parse falls back to the default rather than keeping the
            // previous value.
            PackageSize = int.TryParse(CloudSettings["packageSize"], out var parsedSize)
                ? parsedSize
                : DefaultPackageSize;
            PackagesPerUpload = int.TryParse(CloudSettings["packagesPerUpload"], out var parsedQuantity)
                ? parsedQuantity
                : DefaultPackagesPerUpload;

            if (CloudSettings.TryGetValue("skipError", out var sz)) {
                // Every entry must be an integer, so 404|500 gives [404, 500]; a non-numeric entry
                // makes int.Parse throw and the load stops there.
                SkipError = sz.Split('|')
                    .Select(int.Parse).ToList();
            }

            // Unlike the int settings, a value that fails to parse keeps the current value. For
            // example, 1.00:00:00 becomes 86400 seconds.
            if (TimeSpan.TryParse(CloudSettings["dataRemainTime"], out var time))
            {
                DataRemainTime = Convert.ToInt64(time.TotalSeconds);
            }

            // Reuses time; 01:00:00 becomes 3,600,000 milliseconds.
            if (TimeSpan.TryParse(CloudSettings["transmissionInterval"], out time))
            {
                TransmissionInterval = Convert.ToInt64(time.TotalMilliseconds);
            }

            UpdateGeoMap();

            UpdateLudpSettings();
        }

        /// <summary>
        /// Double-checked locking computes the state once. Inside the ImpersonateHelper scope it
        /// lists the packages registered for the current identity's SID and sets a flag for each
        /// family name it finds.
        /// </summary>
        public VantageInstalledState GetVantageInstalledState()
        {
            if (_vantageInstalledState == null) {
                lock (_vantageLock) {
                    if (_vantageInstalledState == null) {
                        using (new ImpersonateHelper()) {
                            try {
                                var sid = WindowsIdentity.GetCurrent().User?.ToString();
                                LogUtil.Logger.Trace($"Check Vantage installation for user: {sid}");
                                var packages = new PackageManager().FindPackagesForUser(sid);
                                _vantageInstalledState = new VantageInstalledState {
                                    Consumer =
                                        packages.FirstOrDefault(
                                            p => p.Id?.FamilyName == VANTAGEConsumerFamilyName) != null,
                                    Commercial =
                                        packages.FirstOrDefault(
                                            p => p.Id?.FamilyName == VANTAGECommercialFamilyName) != null
                                };
                            } catch (Exception e) {
                                // When the package query throws, this fallback tests for the
                                // package folders under LocalApplicationData, resolved while still
                                // inside the ImpersonateHelper scope.
                                LogUtil.Logger.Warn(
                                    $"Exception while checking Vantage installation against familyName: {e.Message}");
                                string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                                _vantageInstalledState = new VantageInstalledState {
                                    Consumer = Directory.Exists(Path.Combine(local, "Packages", VANTAGEConsumerFamilyName)),
                                    Commercial = Directory.Exists(Path.Combine(local, "Packages", VANTAGECommercialFamilyName))
                                };
                            }
                        }
                    }
                }
            }
            return _vantageInstalledState;
        }

        // configure parameters from cloud
        private void UpdateGeoMap()
        {
            // Only adds entries: a geo that is already present keeps its first URI, even across
            // repeated LoadSettings calls, and entries with an empty geo are skipped. Invalid
            // pairs are logged and dropped.
            foreach (var geoMap in CloudSettings["geoMap"].Split('|')
                .Select(pair => new GeoMap(pair))
            )
                if (geoMap.Valid())
                {
                    if (!string.IsNullOrEmpty(geoMap.Geo) && !LudpGeoMap.ContainsKey(geoMap.Geo))
                        LudpGeoMap.Add(geoMap.Geo, geoMap.Uri);
                }
                else
                {
                    LogUtil.Logger.Warn("found invalid geo setting: " + geoMap.ToJson());
                }
        }

        /// <summary>
        /// Copies the eight adPolicy- and userPreference- keys into the two PrivacyOption objects
        /// that Helper.IsMetricEnabled reads; any missing key throws.
        /// </summary>
        private void UpdateLudpSettings()
        {
            _ludpSettings = new LudpSettings
            {
                ADPolicy = new PrivacyOption
                {
                    Container = CloudSettings["adPolicy-container"],
                    DisabledValue = CloudSettings["adPolicy-disabledValue"],
                    EnabledValue = CloudSettings["adPolicy-enabledValue"],
                    Item = CloudSettings["adPolicy-item"]
                },
                UserPreference = new PrivacyOption
                {
                    Container = CloudSettings["userPreference-container"],
                    DisabledValue = CloudSettings["userPreference-disabledValue"],
                    EnabledValue = CloudSettings["userPreference-enabledValue"],
                    Item = CloudSettings["userPreference-item"]
                }
            };
        }

        /// <summary>
        /// The event carries no SID, so the value is stored for the current logon user, and the
        /// change is dropped if that user cannot be resolved. The cached value then takes
        /// precedence over the registry in GetUserPrivacyOption.
        /// </summary>
        private void OnPrivacyOptionChanged(object sender, bool e)
        {
            LogUtil.Logger.Trace($"Receive privacy changed event - value: {e}");
            var sid = Helper.GetLogonUserId();
            if (sid == null)
                return;
            LogUtil.Logger.Trace($"Cache privacy option for {sid}, value: {e}");
            lock (UserOptions)
            {
                UserOptions[sid] = e;
            }
        }

        /// <summary>
        /// Checks the cache first, then the registry value under HKEY_USERS for that SID. The
        /// result is cached, including a false read taken before LoadSettings has run.
        /// </summary>
        private bool GetUserPrivacyOption(string sid)
        {
            if (sid == null)
                return false;

            lock (UserOptions)
            {
                if (UserOptions.ContainsKey(sid))
                    return UserOptions[sid];
            }

            // Comparing with true turns null (settings not loaded, or a value matching neither
            // option) into false.
            bool toggle = Helper.IsMetricEnabled(new RegistryHelper(), _ludpSettings?.UserPreference, sid) == true;
            LogUtil.Logger.Trace($"Load privacy option for {sid}, value: {toggle}");
            lock (UserOptions)
            {
                UserOptions[sid] = toggle;
            }

            return toggle;
        }
    }
}
