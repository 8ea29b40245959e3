/*
 * JSON payload holding one Enabled value, kept as a string rather than a bool.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace RenveVel.PayloadTypes
{
    public class ConfigItems : Serialization<ConfigItems>
    {
        public string Enabled { get; set; }
    }
}
