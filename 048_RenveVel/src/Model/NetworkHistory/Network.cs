/*
 * A scan history entry for one network session, written as a Network element whose data sits
 * entirely in attributes. Identifier strings map straight to attributes. Times, the final
 * assessment and the explanation list are kept in typed fields that XmlSerializer skips, and
 * string properties carry them by formatting on write and parsing on read. Setters that receive
 * empty text reset the field, and text that fails to parse leaves the field as it was. SignalBars
 * has no such property, so it lives only in memory.
 */
using System;
using RenveVel.PayloadTypes;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Text;

namespace RenveVel.Model.NetworkHistory
{
    /// <summary>
    /// Scan history entry
    /// </summary>
    [XmlRoot(ElementName = "Network", Namespace = "NetworkHistory")]
    public sealed class Network
    {
        /// <summary>
        /// Scan start timestamp
        /// </summary>
        [XmlIgnore]
        public DateTime StartTime;
        /// <summary>
        /// Plain string attributes are written as they are, and a null value makes XmlSerializer
        /// leave that attribute out.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id;
        /// <summary>
        /// the GUID of wifi interface
        /// </summary>
        [XmlAttribute(AttributeName = "interfaceGuid")]
        public string InterfaceGuid;
        [XmlAttribute(AttributeName = "hashedSsid")]
        public string HashedSsid;
        /// <summary>
        /// Current connected network's Bssid
        /// </summary>
        [XmlAttribute(AttributeName = "Bssid")]
        public string Bssid;
        /// <summary>
        /// Current connected network's ssid
        /// </summary>
        [XmlAttribute(AttributeName = "ssid")]
        public string Ssid;
        /// <summary>
        /// Signal strength
        /// </summary>
        [XmlIgnore]
        public byte? SignalBars;
        /// <summary>
        /// Session end timestamp
        /// </summary>
        [XmlIgnore]
        public DateTime? StopTime;
        /// <summary>
        /// Promote time
        /// </summary>
        [XmlIgnore]
        public DateTime? PromoteTime;
        /// <summary>
        /// Final assessment
        /// </summary>
        [XmlIgnore]
        public Assessment? Assessment;
        /// <summary>
        /// List of assessments' explanation
        /// </summary>
        [XmlIgnore]
        public List<Explanation> Explanations;

        /// <summary>
        /// Default constructor
        /// </summary>
        public Network()
        {
            this.Id = null;
            this.InterfaceGuid = null;
            this.HashedSsid = null;
            this.StartTime = new DateTime();
            this.Bssid = null;
            this.Ssid = null;
            // SignalBars starts at zero, not null. Nothing maps it to XML, so a loaded entry holds
            // zero until code sets it.
            this.SignalBars = 0;
            this.StopTime = null;
            this.PromoteTime = null;
            this.Assessment = null;
            // Explanations starts as an empty list rather than null. The explanations setter also
            // assigns an empty list for empty input, so loading leaves it non-null.
            this.Explanations = new List<Explanation>();
        }

        [XmlAttribute(AttributeName = "startTime")]
        public string XmlDoNotUseStartTime
        {
            get
            {
                // Unlike the optional times, StartTime is not nullable, so this attribute is
                // always written. An entry that was never given a start time stores the default
                // DateTime.
                return this.StartTime.ToString("s");
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // Empty text resets the field to the default DateTime, because this field
                    // cannot hold null.
                    this.StartTime = new DateTime();
                    return;
                }

                DateTime startTime;
                if (DateTime.TryParse(value, out startTime))
                {
                    this.StartTime = startTime;
                }
            }
        }

        [XmlAttribute(AttributeName = "stopTime")]
        public string XmlDoNotUseStopTime
        {
            get
            {
                if (!this.StopTime.HasValue)
                {
                    return null;
                }

                return this.StopTime.Value.ToString("s");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.StopTime = null;
                    return;
                }

                DateTime stopTime;
                if (DateTime.TryParse(value, out stopTime))
                {
                    this.StopTime = stopTime;
                }
            }
        }

        [XmlAttribute(AttributeName = "promoteTime")]
        public string XmlDoNotUsePromoteTime
        {
            get
            {
                if (!this.PromoteTime.HasValue)
                {
                    return null;
                }

                return this.PromoteTime.Value.ToString("s");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.PromoteTime = null;
                    return;
                }

                DateTime time;
                if (DateTime.TryParse(value, out time))
                {
                    this.PromoteTime = time;
                }
            }
        }

        [XmlAttribute(AttributeName = "assessment")]
        public string XmlDoNotUseAssessment
        {
            get
            {
                if (!this.Assessment.HasValue)
                {
                    return null;
                }

                return this.Assessment.Value.ToString();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.Assessment = null;
                    return;
                }

                Assessment assessment;
                if (Enum.TryParse<Assessment>(value, out assessment))
                {
                    this.Assessment = assessment;
                }
            }
        }

        [XmlAttribute(AttributeName = "explanations")]
        public string XmlDoNotUseExplanations
        {
            get
            {
                // Returning null for an empty list leaves the attribute out. On read, a missing
                // attribute keeps the constructor's empty list and an empty one is turned into an
                // empty list.
                if (this.Explanations == null || this.Explanations.Count == 0)
                {
                    return null;
                }

                StringBuilder stringBuilder = new StringBuilder();
                // Each value is written by its enum member name followed by a comma, and the last
                // comma is cut below; for example, members A and B produce "A,B".
                foreach (Explanation item in this.Explanations)
                {
                    stringBuilder.Append(item.ToString());
                    stringBuilder.Append(",");
                }

                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Remove(stringBuilder.Length - 1, 1);
                }

                return stringBuilder.ToString();
            }

            set
            {
                // The list is built fresh and assigned only at the end, so the previous
                // Explanations are replaced rather than added to, even when no token matches.
                List<Explanation> explanations = new List<Explanation>();
                if (!string.IsNullOrEmpty(value))
                {
                    var tokens = value.Split(',');
                    foreach (var item in tokens)
                    {
                        // Each comma-separated token is checked against every enum member. The
                        // trimmed token is compared case-insensitively with the member's XmlEnum
                        // name, or with its member name when it has no XmlEnum attribute. Tokens
                        // that match nothing are dropped without error, and repeated tokens add
                        // repeated entries; for example, " a ,x,A" with a member named A yields A,
                        // A.
                        foreach (object fieldValue in Enum.GetValues(typeof(Explanation)))
                        {
                            // Reflection finds the enum field named by the value so its
                            // XmlEnumAttribute can be read, and this runs for every pair of token
                            // and member.
                            XmlEnumAttribute xmlEnumAttribute = typeof(Explanation).GetMember(fieldValue.ToString()).FirstOrDefault().GetCustomAttribute<XmlEnumAttribute>();
                            string xmlEnumName = (xmlEnumAttribute == null) ? fieldValue.ToString() : xmlEnumAttribute.Name;
                            if (item.Trim().Equals(xmlEnumName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                explanations.Add((Explanation)fieldValue);
                            }
                        }
                    }
                }

                this.Explanations = explanations;
            }
        }
    }
}
