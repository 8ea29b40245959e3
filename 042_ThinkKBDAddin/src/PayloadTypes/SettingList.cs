using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class SettingList
    {
        public List<Setting> Items { get; set; } = new List<Setting>();
    }
}
