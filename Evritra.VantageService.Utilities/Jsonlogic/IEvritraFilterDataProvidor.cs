using Newtonsoft.Json.Linq;

namespace Evritra.VantageService.Utilities.Jsonlogic
{
    /// <summary>
    /// The facts that rules are evaluated against, as JSON ({"var": "..."} reads them).
    /// </summary>
    public interface IEvritraFilterDataProvidor
    {
        JObject GetFilterData();
    }
}
