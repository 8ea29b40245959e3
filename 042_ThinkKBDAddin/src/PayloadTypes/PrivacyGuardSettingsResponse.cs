using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class PrivacyGuardSettingsResponse
    {
        public SettingList List { get; set; }
    }
}
