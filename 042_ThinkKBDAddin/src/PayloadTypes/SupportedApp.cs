using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class SupportedApp
    {
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Apps AppName { get; set; }

        public bool IsAppInstalled { get; set; }

        public bool IsSelected { get; set; }
    }
}
