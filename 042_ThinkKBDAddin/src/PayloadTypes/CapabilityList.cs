using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class CapabilityList
    {
        public List<Capability> Items { get; set; } = new List<Capability>();
    }
}
