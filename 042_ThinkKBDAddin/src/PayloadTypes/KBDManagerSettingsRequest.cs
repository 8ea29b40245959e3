using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class KBDManagerSettingsRequest
    {
        public List<SettingList> List { get; set; }

        public List<UDKTypeList> UDKTypeList { get; set; }

        /// <summary>Carries the request Type ("0" file select, otherwise app select) of the long set.</summary>
        public List<SettingList> RequestList { get; set; }
    }
}
