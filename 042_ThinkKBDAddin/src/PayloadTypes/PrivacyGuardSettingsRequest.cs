using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class PrivacyGuardSettingsRequest
    {
        public List<SettingList> List { get; set; }
    }
}
