using System;
using System.Linq;
using Microsoft.Win32;

namespace GenericMessagingAddin.Shared.Settings
{
    /// <summary>
    /// Containers over the registry; a path starts with the hive name, e.g.
    /// "HKEY_CURRENT_USER\Software\Evritra".
    /// </summary>
    public class RegistrySystem : IContainerSystem
    {
        public IContainer LoadContainer(string path)
        {
            string[] sections = (path ?? string.Empty).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            RegistryKey hive = sections.Length > 0 ? GetHive(sections[0]) : null;
            if (hive == null)
            {
                return null;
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
                    return Registry.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                case "HKEY_USERS":
                    return Registry.Users;
                case "HKEY_CLASSES_ROOT":
                    return Registry.ClassesRoot;
                default:
                    return null;
            }
        }
    }
}
