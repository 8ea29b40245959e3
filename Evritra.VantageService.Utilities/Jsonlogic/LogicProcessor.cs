using JsonLogic.Net;
using Newtonsoft.Json.Linq;

namespace Evritra.VantageService.Utilities.Jsonlogic
{
    /// <summary>
    /// Evaluates JsonLogic rules with the operators of LogicOperators.
    /// </summary>
    public class LogicProcessor : IJsonLogicProcessor
    {
        public JToken Evaluate(JToken rule, IEvritraFilterDataProvidor data)
        {
            object result = Apply(rule, data?.GetFilterData());
            return result == null ? JValue.CreateNull() : JToken.FromObject(result);
        }

        public object Apply(JToken rule, object data)
        {
            return new JsonLogicEvaluator(LogicOperators.Operators).Apply(rule, data);
        }
    }
}
