using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class FileSetting
    {
        /// <summary>The file ID the agent gave the file.</summary>
        public string key { get; set; }

        /// <summary>The display name of the file.</summary>
        public string value { get; set; }
    }
}
