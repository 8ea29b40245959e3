/*
 * Defines the RequestFlags bit set and the state request payload. The request holds a response
 * duration and an app package name, neither serialized directly. XmlSettingListDoNotUse exposes
 * them as a two-item setting list under SettingList. It rebuilds the list on each read, and on
 * assignment it resets both values and then fills them from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace RenveVel.PayloadTypes
{
    /// <summary>
    /// Values are distinct powers of two, so they combine with |. For example, SmartSwitch |
    /// WiFiAssessment is 9, and None (0) means no bit set.
    /// </summary>
    [Flags]
    public enum RequestFlags : uint
    {
        None = 0,
        SmartSwitch = 1,
        WiFiScan = 2,
        Smb = 4,
        WiFiAssessment = 8,
    }

    /// <summary>
    /// The XML root element is WiFiSecurityStateRequest rather than the class name, so XML
    /// documents must use that element name.
    /// </summary>
    [XmlRoot(ElementName = "WiFiSecurityStateRequest", Namespace = null)]
    public sealed class WiFiSecurityGetStateRequest : Serialization<WiFiSecurityGetStateRequest>
    {
        public WiFiSecurityGetStateRequest()
        {
            ResponseDuration = TimeSpan.FromSeconds(0);
            AppPfn = string.Empty;
        }

        [JsonIgnore]
        [XmlIgnore]
        public TimeSpan ResponseDuration { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public string AppPfn { get; set; }

        [JsonProperty("SettingList")]
        [XmlArray("SettingList"), XmlArrayItem("Setting", typeof(Setting))]
        public Setting[] XmlSettingListDoNotUse
        {
            get
            {
                // A fresh two-item array on each read; editing it does not change the properties.
                return new List<Setting>
                {
                    new Setting()
                    {
                        Key = ContractConstants.Get.KeyResponseDuration,
                        Value = ResponseDuration.ToString().ToLower()
                    },
                    new Setting()
                    {
                        Key = ContractConstants.Get.KeyAppPfn,
                        Value = AppPfn
                    }
                }.ToArray();
            }
            set
            {
                ResponseDuration = TimeSpan.FromSeconds(0);
                // Both values are reset before lookup, so a list missing a key gives zero or an
                // empty string instead of a leftover value.
                AppPfn = string.Empty;

                // Only the first setting with each key is used, and duration text that
                // TimeSpan.TryParse rejects keeps the zero.
                Setting responseDurationSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyResponseDuration);
                if (responseDurationSetting != null && TimeSpan.TryParse(responseDurationSetting.Value, out var duration))
                {
                    ResponseDuration = duration;
                }

                Setting appPfnSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyAppPfn);
                if (appPfnSetting != null)
                {
                    // Taken without parsing or checks.
                    AppPfn = appPfnSetting.Value;
                }
            }
        }
    }
}
