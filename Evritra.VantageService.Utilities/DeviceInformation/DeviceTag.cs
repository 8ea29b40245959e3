using System.Collections.Generic;
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.DeviceInformation
{
    /// <summary>
    /// The tags that the service keeps about this machine (such as System.Profile.Gaming or
    /// InstalledAddin_{name}), as the values of HKLM\SOFTWARE\Evritra\VantageService\DeviceTags.
    /// </summary>
    public class DeviceTag
    {
        private const string TagsKey = @"SOFTWARE\Evritra\VantageService\DeviceTags";

        /// <summary>
        /// A copy of the tags as they are now.
        /// </summary>
        public Dictionary<string, string> DeviceTags
        {
            get
            {
                var tags = new Dictionary<string, string>();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TagsKey))
                {
                    foreach (string name in key?.GetValueNames() ?? new string[0])
                    {
                        tags[name] = key.GetValue(name)?.ToString();
                    }
                }
                return tags;
            }
        }
    }
}
