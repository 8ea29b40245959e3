using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class HotkeyVOIPSettingsResponse
    {
        public int ErrorCode { get; set; }

        public bool Capability { get; set; }

        public int KeyboardVersion { get; set; }

        public List<SupportedApp> Items { get; set; } = new List<SupportedApp>();
    }
}
