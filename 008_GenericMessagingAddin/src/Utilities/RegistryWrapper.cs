/*
 * Opens registry keys from full text paths such as "HKEY_LOCAL_MACHINE\SOFTWARE\Foo". The leading
 * root name selects the hive from RootKeyDictionary, and the rest becomes the subkey path. An
 * existing key is looked up in the 32-bit view first, then the 64-bit view. Only when both miss
 * and creation is requested is the key created in the default view. The returned key is not
 * disposed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace GenericMessagingAddin.Utilities
{
    /// <summary>
    /// Utils for registry query and set.
    /// </summary>
    class RegistryWrapper
    {
        /// <summary>
        /// Locate the registry key by full registry path with '\' as part separator.
        /// </summary>
        public static RegistryKey LocateKey(string registryKeyPath)
        {
            return LocateKey(registryKeyPath, false);
        }

        /// <summary>
        /// Locate the registry key by full registry path and creation flag.
        /// </summary>
        public static RegistryKey LocateKey(string registryKeyPath, bool createIfNotExists, bool writable = false)
        {
            if (string.IsNullOrWhiteSpace(registryKeyPath))
            {
                throw new ArgumentNullException("registryPath");
            }

            Func<RegistryView, RegistryHive, string, bool, RegistryKey> openKey = (registryView, hive, subkeyPath, create) =>
            {
                var baseKey = RegistryKey.OpenBaseKey(hive, registryView);
                // The writable flag affects only opening; a key made by CreateSubKey is opened
                // with write access either way.
                var key = baseKey.OpenSubKey(subkeyPath, writable);
                if (key == null && create)
                {
                    key = baseKey.CreateSubKey(subkeyPath);
                }

                return key;
            };

            // The prefix match is case-sensitive and does not require a separator, so
            // "hkey_local_machine\..." returns null. A KeyValuePair default has a null Key, which
            // signals that no root matched.
            var rootKeyPrefixHivePair = RootKeyDictionary.FirstOrDefault(m => registryKeyPath.StartsWith(m.Key));
            if (rootKeyPrefixHivePair.Key == null)
            {
                return null;
            }

            // Example: "HKEY_LOCAL_MACHINE\SOFTWARE\Foo" gives hive LocalMachine and subkey
            // "SOFTWARE\Foo". Only leading slashes and backslashes are trimmed; later ones are
            // kept as they are.
            var leftPath = registryKeyPath.Remove(0, rootKeyPrefixHivePair.Key.Length).TrimStart('\\', '/');
            // Trying the 32-bit view first means that, on 64-bit Windows, a redirected 32-bit copy
            // of a key wins over the 64-bit one when both exist.
            var result = openKey(RegistryView.Registry32, rootKeyPrefixHivePair.Value, leftPath, false)
                         ?? openKey(RegistryView.Registry64, rootKeyPrefixHivePair.Value, leftPath, false);
            if (result == null && createIfNotExists)
            {
                // The default view follows the bitness of the running process, so the created key
                // may land in either view.
                result = openKey(RegistryView.Default, rootKeyPrefixHivePair.Value, leftPath, true);
            }

            return result;
        }

        private static readonly IReadOnlyDictionary<string, RegistryHive> RootKeyDictionary = new Dictionary<string, RegistryHive>
        {
            {"HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot},
            {"HKEY_CURRENT_USER", RegistryHive.CurrentUser},
            {"HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine},
            {"HKEY_USERS", RegistryHive.Users},
            {"HKEY_CURRENT_CONFIG", RegistryHive.CurrentConfig}
        };
    }
}
