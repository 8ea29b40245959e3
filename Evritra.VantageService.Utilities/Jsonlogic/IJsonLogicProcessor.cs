using Newtonsoft.Json.Linq;

namespace Evritra.VantageService.Utilities.Jsonlogic
{
    /// <summary>
    /// Evaluates a JsonLogic rule against a machine's facts; custom operators get it back to
    /// evaluate their own arguments.
    /// </summary>
    public interface IJsonLogicProcessor
    {
        JToken Evaluate(JToken rule, IEvritraFilterDataProvidor data);

        object Apply(JToken rule, object data);
    }
}
