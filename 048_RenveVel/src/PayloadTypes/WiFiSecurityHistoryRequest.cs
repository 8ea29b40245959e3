/*
 * History request carrying a response duration and a NetworkHistoryFilter, both hidden from the
 * serializers and sent as a five-item setting list under SettingList. Reading the list renders
 * each field as text. Assigning a list resets every field to a fallback and overwrites each field
 * whose key is present and whose text parses. The fallbacks are zero duration, PeriodType.Times,
 * uint.MaxValue and true for both flags; the number and flag fallbacks differ from the zero and
 * false a new filter holds.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace RenveVel.PayloadTypes
{
    [XmlRoot(ElementName = "WiFiSecurityHistoryRequest", Namespace = null)]
    public sealed class WiFiSecurityHistoryRequest : Serialization<WiFiSecurityHistoryRequest>
    {
        /// <summary>
        /// The setter writes into the existing filter instead of creating one, so HistoryFilter
        /// must be non-null before a list is assigned.
        /// </summary>
        public WiFiSecurityHistoryRequest()
        {
            HistoryFilter = new NetworkHistoryFilter();
            ResponseDuration = TimeSpan.FromSeconds(0);
        }

        [JsonIgnore]
        [XmlIgnore]
        public TimeSpan ResponseDuration { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public NetworkHistoryFilter HistoryFilter { get; set; }

        [JsonProperty("SettingList")]
        [XmlArray("SettingList"), XmlArrayItem("Setting", typeof(Setting))]
        public Setting[] XmlSettingListDoNotUse
        {
            get
            {
                // Built fresh on each read. PeriodType is written as its member name in lowercase,
                // PeriodNumber as a decimal number, and the two flags as lowercase true or false.
                return new System.Collections.Generic.List<Setting>
                {
                    new Setting()
                    {
                        Key = ContractConstants.Get.KeyResponseDuration,
                        Value = ResponseDuration.ToString().ToLower()
                    },
                    new Setting()
                    {
                        Key = ContractConstants.Get.KeyPeriodType,
                        Value = HistoryFilter.PeriodType.ToString().ToLower()
                    },
                    new Setting()
                    {
                        Key = ContractConstants.Get.KeyPeriodNumber,
                        Value = HistoryFilter.PeriodNumber.ToString()
                    },
                    new Setting()
                    {
                        Key = ContractConstants.Get.KeyRemoveDuplicate,
                        Value = HistoryFilter.RemoveDuplicate.ToString().ToLower()
                    },
                    new Setting()
                    {
                        Key = ContractConstants.Get.KeyOnlyIncludeAssessed,
                        Value = HistoryFilter.OnlyIncludeAssessed.ToString().ToLower()
                    }
                }.ToArray();
            }
            set
            {
                ResponseDuration = TimeSpan.FromSeconds(0);

                // Only the first setting with the key counts, and text TimeSpan.TryParse rejects
                // leaves zero.
                Setting responseDurationSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyResponseDuration);
                if (responseDurationSetting != null && TimeSpan.TryParse(responseDurationSetting.Value, out var duration))
                {
                    ResponseDuration = duration;
                }

                // Times is kept when the key is missing or no member name matches.
                HistoryFilter.PeriodType = PeriodType.Times;
                Setting periodTypeSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyPeriodType);
                if (periodTypeSetting != null)
                {
                    // Each enum member is tried in turn against the trimmed setting text with a
                    // case-sensitive comparison.
                    foreach (var periodType in Enum.GetValues(typeof(PeriodType)))
                    {
                        // The XmlEnum name of the value's field, as the add-in's serializer writes it.
                        var periodTypeName = typeof(PeriodType).GetField(periodType.ToString()).GetCustomAttribute<XmlEnumAttribute>()?.Name ?? periodType.ToString();
                        if (periodTypeSetting.Value.Trim().Equals(periodTypeName))
                        {
                            HistoryFilter.PeriodType = (PeriodType)periodType;
                        }
                    }
                }

                // uint.MaxValue, the largest uint, is used when the key is missing or its text
                // fails uint.TryParse; for example, -1 or non-digit text lands here.
                HistoryFilter.PeriodNumber = uint.MaxValue;
                Setting periodNumberSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyPeriodNumber);
                if (periodNumberSetting != null && uint.TryParse(periodNumberSetting.Value, out var number))
                {
                    HistoryFilter.PeriodNumber = number;
                }

                // Both flags fall back to true when missing or unparsable. bool.TryParse accepts
                // true or false in any casing, so the lowercase text the getter writes reads back.
                HistoryFilter.RemoveDuplicate = true;
                Setting removeDuplicateSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyRemoveDuplicate);
                if (removeDuplicateSetting != null && bool.TryParse(removeDuplicateSetting.Value, out var remove))
                {
                    HistoryFilter.RemoveDuplicate = remove;
                }

                HistoryFilter.OnlyIncludeAssessed = true;
                Setting onlyIncludeAssessedSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyOnlyIncludeAssessed);
                if (onlyIncludeAssessedSetting != null && bool.TryParse(onlyIncludeAssessedSetting.Value, out var onlyIncludeAssessed))
                {
                    HistoryFilter.OnlyIncludeAssessed = onlyIncludeAssessed;
                }
            }
        }
    }
}
