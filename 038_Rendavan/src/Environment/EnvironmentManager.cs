using System;
using System.IO;
using Microsoft.Win32;

namespace Rendavan.Environment
{
    /// <summary>
    /// Settings and paths of the update engine, one instance per process. Settings are read from
    /// the values of HKLM\SOFTWARE\Evritra\System Update\Preferences that bear the property's name;
    /// a missing value gives the default.
    /// </summary>
    public class EnvironmentManager
    {
        private const string PREFERENCES_KEY = @"SOFTWARE\Evritra\System Update\Preferences";
        private const string DEFAULT_USER_AGENT = "RENDAVANWeb/2";

        private static readonly object instanceLock = new object();
        private static EnvironmentManager instance;

        /// <summary>
        /// Folder that holds the engine's assembly and its resources.
        /// </summary>
        public static string InstallDirectory = Path.GetDirectoryName(typeof(EnvironmentManager).Assembly.Location);

        public static EnvironmentManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new EnvironmentManager();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// The engine's data folder (ProgramData\Evritra\SystemUpdate), ending in a separator
        /// since callers append "session\..." to it.
        /// </summary>
        public static string GetAppDataFolder()
        {
            string folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Evritra", "SystemUpdate");
            return folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// User agent of the engine's web requests.
        /// </summary>
        public string HTTPCustomHeader { get; set; } = ReadSetting("HTTPCustomHeader", DEFAULT_USER_AGENT);

        public string UncUserName { get; set; } = ReadSetting("UncUserName", string.Empty);

        public string UncPassword { get; set; } = ReadSetting("UncPassword", string.Empty);

        /// <summary>
        /// Count of failed UNC log-ons allowed, as text (callers parse it).
        /// </summary>
        public string UNCMaxAttempts { get; set; } = ReadSetting("UNCMaxAttempts", "3");

        private static string ReadSetting(string name, string defaultValue)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PREFERENCES_KEY))
                {
                    object value = key?.GetValue(name);
                    if (value != null)
                    {
                        return value.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return defaultValue;
        }
    }
}
