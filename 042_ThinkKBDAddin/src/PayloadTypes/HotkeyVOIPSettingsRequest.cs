using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class HotkeyVOIPSettingsRequest
    {
        public List<SupportedApp> Items { get; set; }
    }
}
