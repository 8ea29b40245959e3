using Microsoft.Win32;

namespace Common.telrevex_util
{
    /// <summary>
    /// Opens registry keys named by a full path ("HKEY_CURRENT_USER\Control Panel\International")
    /// in the context of the running process.
    /// </summary>
    public class SystemContextRegistrySystem : IContainerSystem
    {
        /// <summary>
        /// The key as a container, or null when the hive is unknown or the key is missing.
        /// </summary>
        public RegistryContainer LoadContainer(string path)
        {
            int slash = path.IndexOf('\\');
            string hive = slash < 0 ? path : path.Substring(0, slash);
            string subKey = slash < 0 ? string.Empty : path.Substring(slash + 1).TrimEnd('\\');
            RegistryKey root;
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER": case "HKCU": root = Registry.CurrentUser; break;
                case "HKEY_LOCAL_MACHINE": case "HKLM": root = Registry.LocalMachine; break;
                case "HKEY_USERS": case "HKU": root = Registry.Users; break;
                case "HKEY_CLASSES_ROOT": case "HKCR": root = Registry.ClassesRoot; break;
                default: return null;
            }
            RegistryKey key = subKey.Length == 0 ? root : root.OpenSubKey(subKey);
            return key == null ? null : new RegistryContainer(key);
        }
    }
}
