// Stand-in for Meziantou.Framework.Win32.CredentialManager (served only for net10+, not net48), which wraps the
// Windows Credential Manager (CredWrite/CredRead/CredDelete of advapi32.dll). Generic credentials are kept by
// target name: Session ones in memory for the process, the others in a JSON file of the user's local
// application data folder, so they outlive the process as the Windows store does. Deleting a credential that
// does not exist throws, as CredDelete's ERROR_NOT_FOUND does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json;

namespace Meziantou.Framework.Win32
{
    public static class CredentialManager
    {
        private const int ErrorNotFound = 1168;

        private static readonly object SyncRoot = new object();

        private static readonly Dictionary<string, Credential> SessionCredentials = new Dictionary<string, Credential>(StringComparer.OrdinalIgnoreCase);

        public static string StoreFile { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WindowsCredentials", "credentials.json");

        public static void WriteCredential(string applicationName, string userName, string secret, CredentialPersistence persistence)
        {
            if (string.IsNullOrEmpty(applicationName))
                throw new ArgumentNullException(nameof(applicationName));
            var credential = new Credential { ApplicationName = applicationName, UserName = userName, Password = secret, Persistence = persistence };
            lock (SyncRoot)
            {
                var stored = Load();
                stored.Remove(applicationName);
                SessionCredentials.Remove(applicationName);
                if (persistence == CredentialPersistence.Session)
                    SessionCredentials[applicationName] = credential;
                else
                    stored[applicationName] = credential;
                Save(stored);
            }
        }

        public static Credential ReadCredential(string applicationName)
        {
            lock (SyncRoot)
            {
                if (SessionCredentials.TryGetValue(applicationName, out Credential credential))
                    return credential;
                return Load().TryGetValue(applicationName, out credential) ? credential : null;
            }
        }

        public static void DeleteCredential(string applicationName)
        {
            lock (SyncRoot)
            {
                var stored = Load();
                bool found = SessionCredentials.Remove(applicationName) | stored.Remove(applicationName);
                if (!found)
                    throw new Win32Exception(ErrorNotFound, "Element not found.");
                Save(stored);
            }
        }

        private static Dictionary<string, Credential> Load()
        {
            var stored = File.Exists(StoreFile) ? JsonConvert.DeserializeObject<Dictionary<string, Credential>>(File.ReadAllText(StoreFile)) : null;
            return new Dictionary<string, Credential>(stored ?? new Dictionary<string, Credential>(), StringComparer.OrdinalIgnoreCase);
        }

        private static void Save(Dictionary<string, Credential> stored)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
            File.WriteAllText(StoreFile, JsonConvert.SerializeObject(stored));
        }
    }
}
