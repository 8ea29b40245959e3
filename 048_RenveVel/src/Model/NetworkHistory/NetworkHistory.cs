using RenveVel.PayloadTypes;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RenveVel.Model.NetworkHistory
{
    /// <summary>
    /// Public network scanning memo. It is stored over sessions in persistent storage file.
    /// </summary>
    [XmlRoot(ElementName = "NetworkHistory")]
    public sealed class NetworkHistory
    {
        /// <summary>
        /// Entries appear as repeated "Network" elements directly under NetworkHistory, with no
        /// wrapper element.
        /// </summary>
        [XmlElement("Network")]
        public List<Network> Networks;

        /// <summary>
        /// Default constructor
        /// </summary>
        public NetworkHistory()
        {
            // Starts empty so that code adding entries never sees a null list.
            Networks = new List<Network>();
        }
    }
}
