/*
 * Payload types for the eye-care color-temperature contract. CTempContractConstants holds, in one
 * lazily built instance, the contract name and version, the command names the dispatcher keys on,
 * data-type names and key strings. The other classes are JSON shapes in which settings travel as a
 * list of key, preview and value strings under "ctempSettings" and then "settings". The plain,
 * request and response wrappers share that layout, so one JSON body fits any of them.
 */
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartInteractAddin.PayloadTypes.EyeCareMode
{
    /// <summary>
    /// Contract names, versions, commands, dataTypes and variables are all defined here
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [ExcludeFromCodeCoverage]
    public class CTempContractConstants
    {
        /// <summary>
        /// Cached instance, null until Get is first read.
        /// </summary>
        private static CTempContractConstants _contractConstants;
        public static CTempContractConstants Get
        {
            get
            {
                // The ?? with assignment builds the instance on the first read and returns the
                // same object afterwards. All setters are private, so this initializer is the only
                // place the values are set.
                return _contractConstants ?? (
                           _contractConstants = new CTempContractConstants
                           {
                               ContractName = "SystemManagement.VisionProtection",
                               ContractVersion = "2.0.0.0",

                               CommandNameGetCapability = "Get-Capability",
                               CommandNameGetSettings = "Get-CTempSettings",
                               CommandNameSetSettings = "Set-CTempSettings",
                               CommandNameGetCapabilityMetrics = "Get-CapabilityMetrics",
                               CommandNameGetSettingsOnSystemChange = "Get-CTempSettingsOnSystemChange",

                               DataTypeCapabilityResponse = "CapabilityResponse",
                               DataTypeCTempRequest = "CTempSettingsRequest",
                               DataTypeCTempResponse = "CTempSettingsResponse",


                               VarEyeModeState = "EyeModeState",
                               VarMyScheduleState = "MyScheduleState",
                               VarInSchedule = "InSchedule",
                               VarSunriseTime = "SunriseTime",
                               VarSunsetTime = "SunsetTime",
                               VarColorTemperature = "ColorTemperature",
                               VarIsReset = "IsReset",
                               VarOsVersion = "OsVersion",

                               CommandNameGetCallBack = "Get-CallBack",
                               VarIsScheduled = "IsScheduled",
                               VarIsOneTime = "IsOneTime",
                               VarStartTime = "StartTime",
                               VarEndTime = "EndTime",
                               VarNighttimeKelvin = "NighttimeKelvin",
                               VarFeatureSupported = "FeatureSupported",
                               VarErrorCode = "ErrorCode",
                               VarInitialRGB = "InitialRGB",
                               VarInitialCT = "InitialCT",
                               VarToastNum = "ToastNum",
                               VarEnabledDay = "EnabledDay",
                               VarMetricsDay = "MetricsDay",
                               VarMetricsNight = "MetricsNight",
                               VarDuration = "Duration",
                               VarUserActionforOneTime = "UserActionforOneTime",
                               VardtEnd = "dtEnd",
                               VardtStart = "dtStart",
                               VardtInit = "dtInit",
                               VarTotalNum = "TotalNum",
                               regECMSupportHotkey = "ECMSupportHotkey",
                               VarECMSwitch = "ECMSwitch",
                               VarColorEffects = "ColorEffects",
                               VarScheduleMode = "ScheduleMode",
                               VarCustomModeCT = "CustomModeCT",
                               Var5XReset = "Reset",
                           });
            }
        }

        /// <summary>
        /// ContractName is the outer key RequestDispatcher registers the eye-care handlers under.
        /// Changing it changes the contract name a request must carry to reach them.
        /// </summary>
        public string ContractName { get; private set; }
        public string ContractVersion { get; private set; }

        /// <summary>
        /// Of these commands, RequestDispatcher routes only Get-CTempSettings, Set-CTempSettings
        /// and Get-CapabilityMetrics. Get-Capability, Get-CTempSettingsOnSystemChange or
        /// Get-CallBack under this contract get the 404 "not supported" response.
        /// </summary>
        public string CommandNameGetCapability { get; private set; }
        public string CommandNameGetSettings { get; private set; }
        public string CommandNameSetSettings { get; private set; }
        public string CommandNameGetCapabilityMetrics { get; private set; }
        public string CommandNameGetSettingsOnSystemChange { get; private set; }
        public string CommandNameGetCallBack { get; private set; }

        /// <summary>
        /// DataTypeCTempRequest and DataTypeCTempResponse hold the same strings as the names of the
        /// CTempSettingsRequest and CTempSettingsResponse classes below.
        /// </summary>
        public string DataTypeCapabilityResponse { get; private set; }
        public string DataTypeCTempRequest { get; private set; }
        public string DataTypeCTempResponse { get; private set; }

        /// <summary>
        /// Each Var property holds its own name without the Var prefix; for example,
        /// VarEyeModeState is "EyeModeState" and VardtEnd is "dtEnd". The exception is Var5XReset,
        /// whose string is "Reset".
        /// </summary>
        public string VarEyeModeState { get; private set; }
        public string VarMyScheduleState { get; private set; }

        public string VarInSchedule { get; private set; }
        public string VarSunsetTime { get; private set; }
        public string VarSunriseTime { get; private set; }
        public string VarColorTemperature { get; private set; }

        /// <summary>
        /// VarIsReset ("IsReset") and Var5XReset ("Reset") are two distinct strings, so a lookup
        /// must use the exact one the other side sends.
        /// </summary>
        public string VarIsReset { get; private set; }
        public string VarOsVersion { get; private set; }
        public string VarIsScheduled { get; private set; }
        public string VarIsOneTime { get; private set; }
        public string VarStartTime { get; private set; }
        public string VarEndTime { get; private set; }
        public string VarNighttimeKelvin { get; private set; }
        public string VarFeatureSupported { get; private set; }
        public string VarEnabledDay { get; private set; }
        public string VarMetricsDay { get; private set; }
        public string VarMetricsNight { get; private set; }
        public string VarErrorCode { get; private set; }
        public string VarInitialRGB { get; private set; }
        public string VarInitialCT { get; private set; }
        public string VarToastNum { get; private set; }
        public string VarDuration { get; private set; }
        public string VarUserActionforOneTime { get; private set; }
        public string VardtEnd { get; private set; }
        public string VardtStart { get; private set; }
        public string VardtInit { get; private set; }
        public string VarTotalNum { get; private set; }
        /// <summary>
        /// Holds "ECMSupportHotkey", its own name minus the reg prefix, unlike the Var-prefixed
        /// members.
        /// </summary>
        public string regECMSupportHotkey { get; private set; }
        public string VarECMSwitch { get; private set; }
        public string VarColorEffects { get; private set; }
        public string VarScheduleMode { get; private set; }
        public string VarCustomModeCT { get; private set; }
        public string Var5XReset { get; private set; }

    }

    /// <summary>
    /// Remove the warning of the unused properties by adding the below annotations
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    [ExcludeFromCodeCoverage]
    public class CTempSettings : Serialization<CTempSettings>
    {
        /// <summary>
        /// Same "ctempSettings" layout as the request and response types, plus the Serialization
        /// base.
        /// </summary>
        [JsonProperty("ctempSettings")]
        public SettingList List { get; set; }
    }

    /// <summary>
    /// Remove the warning of the unused properties by adding the below annotations
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    [ExcludeFromCodeCoverage]
    public sealed class SettingList
    {
        public SettingList()
        {
            // Items starts empty, so a new list serializes as an empty array and can be appended
            // to without a null check. A JSON body with "settings": null still overwrites it with
            // null.
            Items = new System.Collections.Generic.List<Setting>();
        }

        [JsonProperty("settings")]
        public System.Collections.Generic.List<Setting> Items { get; set; }
    }

    /// <summary>
    /// Remove the warning of the unused properties by adding the below annotations
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    [ExcludeFromCodeCoverage]
    public sealed class Setting
    {
        public Setting()
        {
            // All three strings start empty, so unset fields serialize as "" rather than null.
            Key = string.Empty;
            Preview = string.Empty;
            Value = string.Empty;
        }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("preview")]
        public string Preview { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Remove the warning of the unused properties by adding the below annotations
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    [ExcludeFromCodeCoverage]
    public class CTempSettingsRequest
    {
        /// <summary>
        /// Same JSON shape as CTempSettings, without the Serialization base class.
        /// </summary>
        [JsonProperty("ctempSettings")]
        public SettingList List { get; set; }
    }

    /// <summary>
    /// Remove the warning of the unused properties by adding the below annotations
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    [ExcludeFromCodeCoverage]
    public class CTempSettingsResponse
    {
        [JsonProperty("ctempSettings")]
        public SettingList List { get; set; }
    }

    public class ECMUpdateEventArgs : Serialization<ECMUpdateEventArgs>
    {
        /// <summary>
        /// Unlike the other members in this file, updateData has no JsonProperty attribute, so its
        /// JSON name comes from the serializer's naming settings.
        /// </summary>
        public CTempSettingsResponse updateData { get; set; }
    }
}
