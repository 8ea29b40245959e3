using Evritra.VantageService.Utilities.Jsonlogic;
using Evritra.VantageService.Utilities.Jsonlogic.Model;
using Newtonsoft.Json.Linq;

namespace GenericMessagingAddin.Utilities
{
    /// <summary>
    /// Evaluates device filters (JsonLogic rules) against this machine's filter data; a hypothesis
    /// group is the value of HypothesisGroups.&lt;name&gt; in that data.
    /// </summary>
    public static class DeviceFilterHelper
    {
        public static T CalcFilter<T>(string filter)
        {
            JToken result = new LogicProcessor().Evaluate(JToken.Parse(filter), new DefaultFilterData());
            return result == null || result.Type == JTokenType.Null ? default(T) : result.ToObject<T>();
        }

        public static string GetHypothesisGroup(string name)
        {
            return CalcFilter<string>("{\"var\":\"HypothesisGroups." + name + "\"}");
        }
    }
}
