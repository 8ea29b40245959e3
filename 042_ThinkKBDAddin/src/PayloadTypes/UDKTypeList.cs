using System.Collections.Generic;
using Newtonsoft.Json;

namespace ThinkKBDAddin.PayloadTypes
{
    public class UDKTypeList
    {
        public List<UDKType> Items { get; set; } = new List<UDKType>();
    }
}
