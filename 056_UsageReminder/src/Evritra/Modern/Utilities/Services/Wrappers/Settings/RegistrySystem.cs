using System;
using System.Linq;
using Microsoft.Win32;

namespace Evritra.Modern.Utilities.Services.Wrappers.Settings
{
    /// <summary>
    /// Containers over the registry. A path starts with the hive name, e.g.
    /// "HKEY_CURRENT_USER\SOFTWARE\Evritra"; sections are split at '\' and at '/', which
    /// Path.Combine puts between them under Mono.
    /// </summary>
    public class RegistrySystem : IContainerSystem
    {
        public IContainer LoadContainer(string path)
        {
            string[] sections = (path ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (sections.Length == 0)
            {
                return null;
            }

            RegistryKey hive = GetHive(sections[0]);
            if (hive == null)
            {
                return null;
            }

            if (sections.Length == 1)
            {
                return new RegistryContainer(hive, string.Empty);
            }

            string subPath = string.Join("\\", sections.Skip(1));
            using (RegistryKey key = hive.OpenSubKey(subPath))
            {
                return key == null ? null : new RegistryContainer(hive, subPath);
            }
        }

        private static RegistryKey GetHive(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return Registry.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return Registry.LocalMachine;
                case "HKEY_USERS":
                case "HKU":
                    return Registry.Users;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    return Registry.ClassesRoot;
                default:
                    return null;
            }
        }
    }
}
