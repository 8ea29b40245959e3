using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class StartSpecialKeyMonitorRequest
    {
        public string Path { get; set; }
    }
}
