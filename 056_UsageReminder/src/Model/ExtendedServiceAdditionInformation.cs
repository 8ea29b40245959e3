using System.Xml.Serialization;

namespace UsageReminder.Model
{
    /// <summary>
    ///     Extended service additional information
    /// </summary>
    [XmlRoot("upma")]
    public class ExtendedServiceAdditionInformation
    {
        /// <summary>
        /// string for start date
        /// </summary>
        [XmlElement("mStartDate")]
        public string mStartDate { get; set; }

        /// <summary>
        /// string for End date
        /// </summary>
        [XmlElement("mEndDate")]
        public string mEndDate { get; set; }
    }
}
