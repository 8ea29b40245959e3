using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class FileList
    {
        public List<FileSetting> Items { get; set; } = new List<FileSetting>();
    }
}
