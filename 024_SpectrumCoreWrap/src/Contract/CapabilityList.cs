using System.Collections.Generic;

namespace Spectrum.Contract
{
    public class CapabilityList
    {
        public List<Capability> Items { get; set; } = new List<Capability>();
    }
}
