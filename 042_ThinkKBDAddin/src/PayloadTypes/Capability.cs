using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class Capability
    {
        public string key { get; set; }

        public string value { get; set; }
    }
}
