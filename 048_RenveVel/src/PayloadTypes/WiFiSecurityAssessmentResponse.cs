/*
 * Carries a list of network assessments and converts it to and from a jagged Setting array, one
 * inner array per network. NetworkAssessmentList is the typed view and is hidden from both
 * serializers; NetworkList is the serialized form. Reading NetworkList builds fresh arrays from
 * the list every time, so edits to the returned arrays do not flow back. Assigning it replaces the
 * list with networks rebuilt from the arrays. Reason codes and reason texts are each packed into
 * one comma-joined setting and split again on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace RenveVel.PayloadTypes
{
    [XmlRoot(ElementName = "WiFiSecurityAssessmentResponse", Namespace = null)]
    public sealed class WiFiSecurityAssessmentResponse : Serialization<WiFiSecurityAssessmentResponse>
    {
        /// <summary>
        /// Starts with an empty list, so the NetworkList getter works on a new instance and returns
        /// an empty array.
        /// </summary>
        public WiFiSecurityAssessmentResponse()
        {
            NetworkAssessmentList = new List<NetworkAssessment>();
        }

        [JsonIgnore]
        [XmlIgnore]
        public List<NetworkAssessment> NetworkAssessmentList { get; set; }

        /// <summary>
        /// Carries no serializer attributes, so XML and JSON both use the property name
        /// NetworkList.
        /// </summary>
        public Setting[][] NetworkList
        {
            get
            {
                // Each network yields six fixed settings followed by the reason-code and
                // reason-text settings, eight in all.
                var networkListSettings = new List<Setting[]>();
                NetworkAssessmentList.ForEach(networkAssessment =>
                {
                    // IsConnected is written as lowercase true or false, which bool.TryParse
                    // accepts on read. ConnectedTime is lowercased, so its text can come back in
                    // different case. The level code is the enum's integer value, so
                    // AssessmentLevel must not be null here.
                    var settingList = new List<Setting>
                    {
                        new Setting()
                        {
                            Key = ContractConstants.Get.KeyWiFiName,
                            Value = networkAssessment.WiFiName
                        },
                        new Setting()
                        {
                            Key = ContractConstants.Get.KeyIsConnected,
                            Value = networkAssessment.IsConnected.ToString().ToLower()
                        },
                        new Setting()
                        {
                            Key = ContractConstants.Get.KeyConnectedTime,
                            Value = networkAssessment.ConnectedTime.ToString().ToLower()
                        },
                        new Setting()
                        {
                            Key = ContractConstants.Get.KeyAssessmentLevelCode,
                            Value = Convert.ToInt32(networkAssessment.AssessmentLevel.Item1).ToString()
                        },
                        new Setting()
                        {
                            Key = ContractConstants.Get.KeyAssessmentLevel,
                            Value = networkAssessment.AssessmentLevel.Item2
                        },
                        new Setting()
                        {
                            Key = ContractConstants.Get.KeyScore,
                            Value = networkAssessment.Score.ToString()
                        }
                    };

                    // Both reason settings start with the empty Value that the Setting constructor
                    // gives. A network with no reasons still gets both settings, with empty
                    // values.
                    var settingReasonCode = new Setting {Key = ContractConstants.Get.KeyAssessmentReasonCode};
                    var settingReason = new Setting {Key = ContractConstants.Get.KeyAssessmentReason};

                    foreach (var item in networkAssessment.AssessmentReasons)
                    {
                        // An empty Value marks the first item, so no leading comma; reason texts
                        // follow the code count, so an empty text still keeps its place.
                        if (string.IsNullOrEmpty(settingReasonCode.Value))
                        {
                            // First reason: the code alone, with no leading comma.
                            settingReasonCode.Value = Convert.ToInt32(item.Item1).ToString();
                        }
                        else
                        {
                            settingReasonCode.Value = settingReasonCode.Value + "," + Convert.ToInt32(item.Item1).ToString();
                        }

                        // The code value gains a comma only from the second reason on, and this
                        // test reuses that to place the commas in the text. For example, codes 3
                        // and 7 with texts A and B give "3,7" and "A,B".
                        if (!settingReasonCode.Value.Contains(","))
                        {
                            settingReason.Value = item.Item2;
                        }
                        else
                        {
                            settingReason.Value = settingReason.Value + "," + item.Item2;
                        }
                    }

                    // The reason settings go after the six fixed ones; the reader finds keys by
                    // name, so position in the array does not matter to it.
                    settingList.Add(settingReasonCode);
                    settingList.Add(settingReason);

                    networkListSettings.Add(settingList.ToArray());
                });
                return networkListSettings.ToArray();
            }
            set
            {
                // Replaces rather than appends, so assigning NetworkList discards any networks
                // already in NetworkAssessmentList.
                NetworkAssessmentList = new List<NetworkAssessment>();
                value.ToList().ForEach(setting =>
                {
                    // Starts from the NetworkAssessment defaults: empty name and time, not
                    // connected, Green with "green", score 0 and no reasons. Only settings that
                    // are found and parse overwrite them.
                    var networkAssessment = new NetworkAssessment();

                    // Each lookup takes the first setting with the key, and later duplicates in
                    // the same inner array are ignored.
                    Setting wifiNameSetting = setting.FirstOrDefault(settingItem => settingItem.Key == ContractConstants.Get.KeyWiFiName);
                    if (wifiNameSetting != null)
                    {
                        networkAssessment.WiFiName = wifiNameSetting.Value;
                    }

                    Setting isConnectedSetting = setting.FirstOrDefault(settingItem => settingItem.Key == ContractConstants.Get.KeyIsConnected);
                    // A missing or unparsable value leaves IsConnected false.
                    if (isConnectedSetting != null && bool.TryParse(isConnectedSetting.Value, out var isConnected))
                    {
                        networkAssessment.IsConnected = isConnected;
                    }

                    Setting connectedTimeSetting = setting.FirstOrDefault(settingItem => settingItem.Key == ContractConstants.Get.KeyConnectedTime);
                    if (connectedTimeSetting != null)
                    {
                        networkAssessment.ConnectedTime = connectedTimeSetting.Value;
                    }

                    // The level is replaced only when the code matches an enum value and the text
                    // setting is also present; otherwise the Green default stays.
                    AssessmentLevel? assessmentLevel = null;
                    string assessmentLevelStr = null;
                    var assessmentLevelCodeSetting = setting.FirstOrDefault(settingItem => settingItem.Key == ContractConstants.Get.KeyAssessmentLevelCode);
                    if (assessmentLevelCodeSetting != null)
                    {
                        // Compares the trimmed text with each enum value's integer written as a
                        // string. So " 2 " matches value 2, but "02" or a member name does not.
                        foreach (var item in Enum.GetValues(typeof(AssessmentLevel)))
                        {
                            if (assessmentLevelCodeSetting.Value.Trim().Equals(((int)item).ToString()))
                            {
                                assessmentLevel = (AssessmentLevel)item;
                                break;
                            }
                        }
                    }

                    // Taken as is, even when empty.
                    var assessmentLevelSetting = setting.FirstOrDefault(settingItem => settingItem.Key == ContractConstants.Get.KeyAssessmentLevel);
                    if (assessmentLevelSetting != null)
                    {
                        assessmentLevelStr = assessmentLevelSetting.Value;
                    }

                    if (assessmentLevel != null && assessmentLevelStr != null)
                    {
                        networkAssessment.AssessmentLevel = new Tuple<AssessmentLevel, string>((AssessmentLevel)assessmentLevel, assessmentLevelStr);
                    }

                    var scoreSetting = setting.FirstOrDefault(settingItem => settingItem.Key == ContractConstants.Get.KeyScore);
                    // A missing or non-integer score leaves Score at 0.
                    if (scoreSetting != null && int.TryParse(scoreSetting.Value, out var score))
                    {
                        networkAssessment.Score = score;
                    }

                    // Codes and texts are gathered into separate lists and paired by position
                    // below.
                    var reasonsCode = new List<Explanation>();
                    var reasons = new List<string>();
                    var reasonCodeSetting = setting.FirstOrDefault(settingItem => settingItem.Key == ContractConstants.Get.KeyAssessmentReasonCode);
                    // A missing or empty code setting leaves the code list empty, so no reasons
                    // are added whatever the text setting holds.
                    if (reasonCodeSetting != null && !string.IsNullOrEmpty(reasonCodeSetting.Value))
                    {
                        // Each piece is trimmed and matched like the level code. A piece matching
                        // no enum value adds nothing, so the code list can end up shorter than the
                        // text list.
                        foreach (var itemInString in reasonCodeSetting.Value.Split(','))
                        {
                            foreach (var item in Enum.GetValues(typeof(Explanation)))
                            {
                                if (itemInString.Trim().Equals(((int) item).ToString()))
                                {
                                    reasonsCode.Add((Explanation)item);
                                    break;
                                }
                            }
                        }
                    }

                    var reasonSetting = setting.FirstOrDefault(settingItem => settingItem.Key == ContractConstants.Get.KeyAssessmentReason);
                    if (reasonSetting != null && !string.IsNullOrEmpty(reasonSetting.Value))
                    {
                        // Texts are split on the bare commas the writer puts between them and not
                        // trimmed; a comma inside a display text is followed by a space, so it
                        // stays in its text.
                        foreach (var itemInString in Regex.Split(reasonSetting.Value, @",(?!\s)"))
                        {
                            // For example, "a, b,c" splits into "a, b" and "c".
                            reasons.Add(itemInString);
                        }
                    }

                    // Pairs by index and stops at the shorter list, dropping extras. For example,
                    // codes "3,7" with the single text "A" yield only the pair (3, A).
                    for (int i = 0; i < reasons.Count && i < reasonsCode.Count; i++)
                    {
                        networkAssessment.AssessmentReasons.Add(new Tuple<Explanation, string>(reasonsCode[i], reasons[i]));
                    }

                    NetworkAssessmentList.Add(networkAssessment);
                });               
            }
        }
    }
}
