namespace Common.Model.Device
{
    /// <summary>
    /// The running system: its name and full version, the user's locale and geography; Geo picks
    /// the upload address.
    /// </summary>
    public class OSInfo
    {
        public string Locale { get; set; }

        public string Geo { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }
    }
}
