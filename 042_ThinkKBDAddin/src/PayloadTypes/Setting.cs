using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class Setting
    {
        public string key { get; set; }

        public string value { get; set; }
    }
}
