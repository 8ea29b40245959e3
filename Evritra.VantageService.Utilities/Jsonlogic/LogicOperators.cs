using System;
using System.Linq;
using JsonLogic.Net;
using Newtonsoft.Json.Linq;

namespace Evritra.VantageService.Utilities.Jsonlogic
{
    /// <summary>
    /// The operators that rules may use: JsonLogic's own, InstalledApps.Any (true when any named app
    /// is among the facts' InstalledApps), and those that callers add.
    /// </summary>
    public static class LogicOperators
    {
        internal static readonly EvaluateOperators Operators = new EvaluateOperators();

        static LogicOperators()
        {
            AddOperator("InstalledApps.Any", (processor, args, data) =>
            {
                JArray installed = JObject.FromObject(data ?? new JObject())["InstalledApps"] as JArray ?? new JArray();
                return args.SelectMany(arg => arg is JArray names ? names.Values<string>() : new[] { arg.Value<string>() })
                    .Any(name => installed.Values<string>().Any(app => string.Equals(app, name, StringComparison.OrdinalIgnoreCase)));
            });
        }

        public static void AddOperator(string name, Func<IJsonLogicProcessor, JToken[], object, object> operation)
        {
            Operators.AddOperator(name, (evaluator, args, data) => operation(new LogicProcessor(), args, data));
        }
    }
}
