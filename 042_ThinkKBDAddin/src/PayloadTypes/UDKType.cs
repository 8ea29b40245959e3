using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class UDKType
    {
        public List<SettingList> UDKSettingsList { get; set; } = new List<SettingList>();

        public List<FileList> UDKFileList { get; set; } = new List<FileList>();
    }
}
