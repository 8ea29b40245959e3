/*
 * One network's entry in the message history: its SSID as an attribute and its pop-up records as
 * repeated MessageRecord child elements. Both start non-null, as an empty SSID and an empty list.
 */
using System;
using System.Xml.Serialization;

namespace RenveVel.Model.MessageHistory
{
    [XmlRoot(ElementName = "Network")]
    public sealed class Network
    {
        /// <summary>
        /// SSID of network
        /// </summary>
        [XmlAttribute(AttributeName = "ssid")]
        public string Ssid;
        [XmlElement("MessageRecord")]
        public System.Collections.Generic.List<MessageRecord> Records;

        /// <summary>
        /// Default constructor
        /// </summary>
        public Network()
        {
            Ssid = String.Empty;
            Records = new System.Collections.Generic.List<MessageRecord>();
        }
    }
}
