using System.Linq;
using Evritra.VantageService.Utilities.DeviceInformation;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Evritra.VantageService.Utilities.Jsonlogic.Model
{
    /// <summary>
    /// This machine's facts: the user's installed app packages (the package repository of the
    /// user's registry), the device tags and the SMBIOS and OS values.
    /// </summary>
    public class DefaultFilterData : IEvritraFilterDataProvidor
    {
        private const string PackagesKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";

        public JObject GetFilterData()
        {
            string[] packages;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PackagesKey))
            {
                packages = key?.GetSubKeyNames() ?? new string[0];
            }
            // A full package name is name_version_architecture_resource_publisherId; the rules name
            // the package family (name_publisherId) or just the name.
            var installed = packages.Select(package => package.Split('_'))
                .SelectMany(parts => parts.Length == 5 ? new[] { parts[0] + "_" + parts[4], parts[0] } : new[] { parts[0] })
                .Distinct();
            return new JObject
            {
                ["InstalledApps"] = new JArray(installed),
                ["DeviceTags"] = JObject.FromObject(Device.Tag.DeviceTags),
                ["Brand"] = Device.Smbios.Brand.ToString(),
                ["Mtm"] = Device.Smbios.Mtm,
                ["Family"] = Device.Smbios.Family,
                ["Locale"] = Device.Os.CurrentLocale,
                ["OsSku"] = Device.Os.OsSku
            };
        }
    }
}
