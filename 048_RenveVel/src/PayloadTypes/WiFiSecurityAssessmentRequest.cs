/*
 * Assessment request whose only data is a response duration, carried as a one-item setting list.
 * ResponseDuration is hidden from both serializers, so XmlSettingListDoNotUse is the serialized
 * form. It builds a fresh list from the property on each read and resets and refills the property
 * on each assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace RenveVel.PayloadTypes
{
    [XmlRoot(ElementName = "WiFiSecurityAssessmentRequest", Namespace = null)]
    public class WiFiSecurityAssessmentRequest : Serialization<WiFiSecurityAssessmentRequest>
    {
        public WiFiSecurityAssessmentRequest()
        {
            ResponseDuration = TimeSpan.FromSeconds(0);
        }

        [JsonIgnore]
        [XmlIgnore]
        public TimeSpan ResponseDuration { get; set; }

        [JsonProperty("SettingList")]
        [XmlArray("SettingList"), XmlArrayItem("Setting", typeof(Setting))]
        public Setting[] XmlSettingListDoNotUse
        {
            // Builds a new array on every read, so changes to the returned array do not reach
            // ResponseDuration.
            get
            {
                return new List<Setting>
                {
                    new Setting()
                    {
                        Key = ContractConstants.Get.KeyResponseDuration,
                        Value = ResponseDuration.ToString().ToLower()
                    },
                }.ToArray();
            }
            set
            {
                // Reset first, so an assigned list without the key, or with text TimeSpan.TryParse
                // rejects, gives zero rather than keeping the earlier duration.
                ResponseDuration = TimeSpan.FromSeconds(0);

                // Only the first setting with this key counts; later duplicates are ignored.
                Setting responseDurationSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyResponseDuration);
                if (responseDurationSetting != null && TimeSpan.TryParse(responseDurationSetting.Value, out var duration))
                {
                    ResponseDuration = duration;
                }
            }
        }
    }
}
