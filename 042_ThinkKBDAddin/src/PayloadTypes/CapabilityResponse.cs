using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class CapabilityResponse
    {
        public CapabilityList List { get; set; }
    }
}
