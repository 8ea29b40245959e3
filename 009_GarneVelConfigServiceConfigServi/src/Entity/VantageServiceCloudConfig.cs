/*
 * Maps the service's cloud configuration JSON onto typed settings through Json.NET attributes,
 * with a nested class for each section and a built-in Default parsed from embedded text. Most
 * members are plain holders whose keys come from the JsonProperty names. ReplaceSetting turns its
 * version strings into System.Version values, filling open bounds when a string is null. HostRemap
 * returns the deserialized remap table or, when that section is absent, a built-in copy of the
 * default one. Sections missing from the input stay null.
 */
using GarneVel.Utilities.CVHelper;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GarneVel.ConfigService.ConfigService.Entity
{
    public class VantageServiceCloudConfig : Serialization<VantageServiceCloudConfig>
    {
        /// <summary>
        /// Written with single quotes and trailing commas, so the parser behind FromJson must
        /// accept that lenient form; it has no 'undelayed-events-settings', 'store-app-settings' or
        /// 'vantage-license-settings' key, so those members are null in Default.
        /// </summary>
        private const string DefaultSettings = @"{
    'ota': {
        'secondary-server-url': 'https://updates.example'
    },
    'silence-timeout': 300,
    'event-pump': {
        'undelayed-session-change': {
            'allowed': [
                'IdeaNotebookAddin',
                'SmartInteractAddin',
                'EvritraGamingUserAddin',
                'EvritraGamingSystemAddin',
                'BatteryWidgetAddin',
                'EvritraBatteryGaugeAddin'
            ]
        },
        'custom-scheduler-events': {
            'GenericMessagingAddin_Pulsation': 'GenericMessagingAddin',
            'LiveWallpaperScheduleTask': 'LiveWallpaperAddin'
        },
        'process-monitor': {
            'allowed-image-names-lowercase': [
                'garnevel.exe',
                'commercialvantage.exe',
                'lenovobaiying.exe',
                'chrome.exe',
                'msedge.exe',
                'firefox.exe',
                'lisssvc.exe'
            ]
        }
    },
    'addin-lifecycle': {
        'keep-alive': {
            'VantageCoreAddin': 'always',
            'EvritraGamingSystemAddin': 'always',
            'EvritraGamingUserAddin': 'always',
            'GenericMessagingAddin': 'always',
            'SmartInteractAddin': 'onDemand',
            'MultimediaAddin': 'onDemand',
            'EvritraServiceBridgeAddin': 'onDemand',
            'ThinkSpectrumAddin': 'onDemand',
            'EvritraSystemUpdateAddin': 'onDemand',
            'PelvaTia': 'onDemand',
            'SmartDisplayAddin': 'onDemand',
            'NormeVik': 'onDemand',
            'EvritraBaiYingAddin': 'onDemand',
            'SmartScenarioAddin': 'onDemand',
            'BrivoRix': 'onDemand',
            'SmartNoiseCancelledAddin': 'onDemand'
        },
        'idle-quota': 5,
        'idle-timeout': {
            'default': 8,
            'SmartNoiseCancelledAddin': 30,
            'GenericTelemetryAddin': 300,
            'GenericPRCTelemetryAddin': 300
        },
        'efficiency-mode-timeout': {
            'SmartDisplayAddin': 2592000
        }
    },
    'addin-host-remap': {
        'X86': {
            'GenericMessagingAddin': {
                'minVer': null,
                'maxVer': '1.1.0.0',
                'replace': 'EX'
            },
            'SmartBEAddin': {
                'minVer': null,
                'maxVer': null,
                'replace': 'EX'
            }
        }
    },
    'featureTagsRefreshTimeSpan': '2',
    'featureTags': [
        {
            'tagName': 'System.Profile.OLED',
            'featureId': '0x00230000',
            'capabilityId': null,
            'valueFlag': null,
            'value': '0x02'
        },
        {
            'tagName': 'System.Profile.XRite',
            'featureId': null,
            'capabilityId': '0x00150001',
            'valueFlag': '0x01',
            'value': null
        }
    ],
    'install-addin-list': ['EvritraBatteryGaugeAddin',],
}";

        /// <summary>
        /// Parsed once during type initialization and excluded from serialization, so writing a
        /// config never embeds the default inside it.
        /// </summary>
        [JsonIgnore]
        public static VantageServiceCloudConfig Default { get; } = FromJson(DefaultSettings);

        #region ota
        [JsonProperty("ota")]
        public Ota OtaSettings { get; set; }

        public class Ota
        {
            [JsonProperty("secondary-server-url")]
            public string SecondaryServerUrl { get; set; }
        }
        #endregion

        #region silence timeout
        /// <summary>
        /// Nullable so a missing key differs from zero; the default text sets 300.
        /// </summary>
        [JsonProperty("silence-timeout")]
        public uint? SilenceDuration { get; set; }
        #endregion

        #region event pump
        [JsonProperty("event-pump")]
        public EventPump EventPumpSettings { get; set; }

        public class EventPump
        {
            /// <summary>
            /// Absent from the default text; as a HashSet, duplicate names within one JSON array
            /// collapse to one entry.
            /// </summary>
            [JsonProperty("undelayed-events-settings")]
            public Dictionary<string, HashSet<string>> UndelayedEventsSettings { get; set; }

            [JsonProperty("undelayed-session-change")]
            public UnDelayedSessionChange UndelayedSessionChangeSettings { get; set; }

            /// <summary>
            /// In the default, each value names the addin that a key maps to.
            /// </summary>
            [JsonProperty("custom-scheduler-events")]
            public Dictionary<string, string> CustomSchedulerEvents { get; set; }

            [JsonProperty("process-monitor")]
            public ProcessMonitor ProcessMonitorSettings { get; set; }

            #region inner class
            /// <summary>
            /// Holds the 'allowed' array of addin names, set in the default text.
            /// </summary>
            public class UnDelayedSessionChange
            {
                [JsonProperty("allowed")]
                public string[] AllowedAddins { get; set; }
            }
            public class ProcessMonitor
            {
                /// <summary>
                /// Nothing here lowercases entries; the default lists them already in lowercase, as
                /// the key name requires.
                /// </summary>
                [JsonProperty("allowed-image-names-lowercase")]
                public string[] AllowedImageNamesLowerCase { get; set; }
            }
            #endregion
        }
        #endregion

        #region addin live cycle
        [JsonProperty("addin-lifecycle")]
        public AddinLifecycle AddinLifecycleSettings { get; set; }

        public class AddinLifecycle
        {
            /// <summary>
            /// Values are free strings; the default uses 'always' and 'onDemand'.
            /// </summary>
            [JsonProperty("keep-alive")]
            public Dictionary<string, string> KeepAliveSettings { get; set; }

            /// <summary>
            /// Nullable, so an absent 'idle-quota' stays null instead of becoming 0.
            /// </summary>
            [JsonProperty("idle-quota")]
            public uint? IdleQuotaSettings { get; set; }

            /// <summary>
            /// Besides per-addin keys, the default carries a 'default' entry.
            /// </summary>
            [JsonProperty("idle-timeout")]
            public Dictionary<string, uint> IdleTimeoutSettings { get; set; }

            [JsonProperty("efficiency-mode-timeout")]
            public Dictionary<string, uint> EfficiencyModeTimeoutSettings { get; set; }
        }
        #endregion

        #region addin host remap
        /// <summary>
        /// Outer key is a platform name such as 'X86', inner key an addin name; read through
        /// HostRemap to get the built-in table when this is null.
        /// </summary>
        [JsonProperty("addin-host-remap")]
        public Dictionary<string, Dictionary<string, ReplaceSetting>> AddinHostRemapSetting { get; set; }

        public class ReplaceSetting
        {
            [JsonProperty("minVer")]
            public string MinVer
            {
                get
                {
                    return MinimumVersion?.ToString();
                }
                set
                {
                    MinimumVersion = new Version(value ?? "0.0.0.0");
                }
            }
            [JsonProperty("maxVer")]
            public string MaxVer
            {
                get
                {
                    return MaxVersion?.ToString();
                }
                set
                {
                    // A null maxVer becomes 65534 in all four parts, leaving the range open at the
                    // top for versions below that.
                    MaxVersion = new Version(value ?? "65534.65534.65534.65534");
                }
            }
            [JsonProperty("replace")]
            public string Replace { get; set; }

            /// <summary>
            /// Filled by the MinVer setter; a ReplaceSetting built without touching MinVer keeps it
            /// null, and MinVer then reads as null.
            /// </summary>
            [JsonIgnore]
            public Version MinimumVersion { get; set; }
            [JsonIgnore]
            public Version MaxVersion { get; set; }
        }

        /// <summary>
        /// With no remap section, each call builds a fresh table, so edits to the returned
        /// dictionary are lost; when the section exists, the stored dictionary itself is returned
        /// and edits persist.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Dictionary<string, ReplaceSetting>> HostRemap
        {
            get
            {
                // The fallback repeats the remap in the default text; assigning null to MinVer and
                // MaxVer runs their setters, which fill in the open bounds.
                return AddinHostRemapSetting ?? (
                    new Dictionary<string, Dictionary<string, ReplaceSetting>>()
                    {
                        ["X86"] = new Dictionary<string, ReplaceSetting>()
                        {
                            ["GenericMessagingAddin"] = new ReplaceSetting()
                            {
                                Replace = "EX",
                                MaxVer = "1.1.0.0",
                                MinVer = null
                            },
                            ["SmartBEAddin"] = new ReplaceSetting()
                            {
                                Replace = "EX",
                                MaxVer = null,
                                MinVer = null
                            }
                        }
                    }
                );
            }
        }
        #endregion

        /// <summary>
        /// Absent from the default text, so null unless the cloud config supplies it.
        /// </summary>
        [JsonProperty("store-app-settings")]
        public StoreAppSettings StoreAppSetting { get; set; }

        #region addin feature tags cache
        /// <summary>
        /// In the default, each tag fills either featureId or capabilityId and leaves the other
        /// null; ids and values stay strings, not numbers.
        /// </summary>
        [JsonProperty("featureTags")]
        public FeatureTag[] FeatureTags { get; set; }

        public class FeatureTag
        {
            [JsonProperty("tagName")]
            public string TagName { get; set; }
            [JsonProperty("featureId")]
            public string FeatureId { get; set; }
            [JsonProperty("capabilityId")]
            public string CapabilityId { get; set; }
            [JsonProperty("valueFlag")]
            public string ValueFlag { get; set; }
            [JsonProperty("value")]
            public string Value { get; set; }

        }

        /// <summary>
        /// Kept as a string, not a number or TimeSpan; the default is '2', and any parsing is left
        /// to the code that reads it.
        /// </summary>
        [JsonProperty("featureTagsRefreshTimeSpan")]
        public string FeatureTagsRefreshTimeSpan { get; set; }
        #endregion

        #region VantageLicense
        /// <summary>
        /// Not set by the default text, so null in Default.
        /// </summary>
        [JsonProperty("vantage-license-settings")]
        public VantageLicense.ClientLicenseSetting LicenseSettings { get; set; }
        #endregion

        /// <summary>
        /// Holds the 'white-list' map of string keys to string values; Default leaves it null.
        /// </summary>
        public class StoreAppSettings
        {
            [JsonProperty("white-list")]
            public Dictionary<string, string> WhiteListSetting { get; set; }
        }

        /// <summary>
        /// The attribute still binds to the property below despite the blank line; the default
        /// lists one addin.
        /// </summary>
        [JsonProperty("install-addin-list")]

        public string[] InstallAddinList { get; set; }
    }
}
