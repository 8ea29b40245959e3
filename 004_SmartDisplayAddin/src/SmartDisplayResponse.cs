using JsonConvert = Newtonsoft.Json.JsonConvert;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace SmartDisplayAddin
{
    /// <summary>
    /// defined response object return to smart engine service(UI)
    /// </summary>
    [Newtonsoft.Json.JsonObject]
    public class SmartDisplayResponse : Serialization<SmartDisplayResponse>
    {
    }
}
