using System.Xml.Serialization;

namespace RenveVel.Model.MessageHistory
{
    /// <summary>
    /// Individual network popup message memos. It is stored over sessions in persistent storage file.
    /// </summary>
    [XmlRoot(ElementName = "MessageHistory")]
    public sealed class MessageHistory
    {
        /// <summary>
        /// Entries appear as repeated "Network" elements, one per SSID.
        /// </summary>
        [XmlElement("Network")]
        public System.Collections.Generic.List<Network> Networks;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MessageHistory()
        {
            // Starts empty so that code adding entries never sees a null list.
            Networks = new System.Collections.Generic.List<Network>();
        }
    }
}
