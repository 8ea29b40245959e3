/*
 * One signed driver entry, with every field kept as a string.
 */
namespace VPPComponent
{
    public class Drivers
    {
        /// <summary>
        /// Filled by ConvertToDate, which returns its fixed default for input under eight
        /// characters.
        /// </summary>
        public string date { get; set; }
        public string deviceId { get; set; }
        public string friendlyName { get; set; }
        public string hardwareId { get; set; }
        public string name { get; set; }
        public string version { get; set; }
    }
}
