using System;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.Vantage.Components
{
    /// <summary>
    /// Lists the installed components: each add-in folder under %ProgramData%\Evritra\Vantage\Addins
    /// with its highest version folder.
    /// </summary>
    public static class ListAllComponentsCommand
    {
        public static string AddinsFolder { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage", "Addins");

        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return new Response { ErrorCode = 0, Payload = ListAll().ToString(Newtonsoft.Json.Formatting.None) };
        }

        public static JArray ListAll()
        {
            var components = new JArray();
            if (!Directory.Exists(AddinsFolder))
            {
                return components;
            }
            foreach (var folder in Directory.GetDirectories(AddinsFolder).OrderBy(f => f))
            {
                var version = Directory.GetDirectories(folder)
                    .Select(Path.GetFileName)
                    .Select(v => Version.TryParse(v, out var parsed) ? parsed : null)
                    .Where(v => v != null)
                    .OrderByDescending(v => v)
                    .FirstOrDefault();
                components.Add(new JObject { ["name"] = Path.GetFileName(folder), ["version"] = version?.ToString() });
            }
            return components;
        }
    }
}
