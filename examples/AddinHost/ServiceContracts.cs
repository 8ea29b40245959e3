using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.Jsonlogic;
using Evritra.VantageService.Utilities.Jsonlogic.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AddinHost
{
    /// <summary>
    /// The service's own contracts that callers send over RPC and no add-in serves, in their
    /// shortest form: the device filter, the registry writes the service makes for helper programs,
    /// and the event hub's undelayed custom events.
    /// </summary>
    public static class ServiceContracts
    {
        private static readonly HashSet<string> UndelayedEvents = new HashSet<string>();

        /// <summary>
        /// The response's JSON, or null when the contract is not the service's own.
        /// </summary>
        public static string Answer(Request request, string folder)
        {
            switch (request.Contract)
            {
                case "Utilities.DeviceFilter":
                    return Reply(0, new JObject { ["result"] = DeviceFilter(JToken.Parse(request.Payload ?? "null"), folder) }.ToString(Formatting.None));
                case "SystemManagement.Regedit" when request.Command == "RegisterWidgetPath":
                    return Reply(WriteValue(JObject.Parse(request.Payload)["settingList"].ToDictionary(s => (string)s["key"], s => (string)s["value"])), null);
                case "GarneVel.EventHub":
                    string eventName = (string)JObject.Parse(request.Payload)["EventName"];
                    lock (UndelayedEvents)
                    {
                        if (request.Command == "RegisterEvent")
                        {
                            UndelayedEvents.Add(eventName);
                            return Reply(0, null);
                        }
                        return Reply(UndelayedEvents.Remove(eventName) ? 0 : 2, null);
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Evaluates the rule over this machine's facts, to which the hypothesis groups of
        /// hypothesis-groups.json (each a rule over the same facts) are added as HypothesisGroups.
        /// </summary>
        private static JToken DeviceFilter(JToken rule, string folder)
        {
            JObject facts = new DefaultFilterData().GetFilterData();
            var groups = new JObject();
            string file = Path.Combine(folder, "hypothesis-groups.json");
            foreach (JProperty group in File.Exists(file) ? JObject.Parse(File.ReadAllText(file)).Properties() : Enumerable.Empty<JProperty>())
            {
                groups[group.Name] = Evaluate(group.Value, facts);
            }
            facts["HypothesisGroups"] = groups;
            return Evaluate(rule, facts);
        }

        private static JToken Evaluate(JToken rule, JObject facts)
        {
            object result = new LogicProcessor().Apply(rule, facts);
            return result == null ? JValue.CreateNull() : JToken.FromObject(result);
        }

        private static int WriteValue(Dictionary<string, string> setting)
        {
            try
            {
                RegistryKey hive = setting["Hive"] == "HKEY_CURRENT_USER" ? Registry.CurrentUser : Registry.LocalMachine;
                using (RegistryKey key = hive.CreateSubKey(setting["SubKey"]))
                {
                    key.SetValue(setting["ItemName"], setting["ItemValue"],
                        (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), setting["ItemType"], true));
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"SystemManagement.Regedit failed: {ex.Message}");
                return 1;
            }
        }

        private static string Reply(int errorCode, string payload) =>
            JsonConvert.SerializeObject(new Response { ErrorCode = errorCode, ErrorDesc = errorCode == 0 ? "Success" : "Failed", Payload = payload });
    }
}
