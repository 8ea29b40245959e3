namespace Spectrum.Contract
{
    public class Capability
    {
        public string key { get; set; }

        public string value { get; set; }
    }
}
