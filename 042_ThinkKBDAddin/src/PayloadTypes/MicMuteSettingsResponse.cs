using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class MicMuteSettingsResponse
    {
        public int ErrorCode { get; set; }

        public bool Result { get; set; }
    }
}
