using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class KBDManagerSettingsResponse
    {
        public SettingList List { get; set; }

        public UDKTypeList UDKTypeList { get; set; }
    }
}
