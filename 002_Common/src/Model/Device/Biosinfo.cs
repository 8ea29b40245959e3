namespace Common.Model.Device
{
    /// <summary>
    /// The machine's identity as its SMBIOS tables give it; Brand is lower case.
    /// </summary>
    public class Biosinfo
    {
        public string Mtm { get; set; }

        public string Family { get; set; }

        public string Brand { get; set; }

        public string SubBrand { get; set; }

        public string SerialNumber { get; set; }
    }
}
