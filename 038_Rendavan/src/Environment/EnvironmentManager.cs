using System;
using System.Collections.Generic;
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

        private const string BIOS_KEY = @"HARDWARE\DESCRIPTION\System\BIOS";
        private const string PROPERTIES_FILE = "test.properties";

        /// <summary>
        /// Ids of the updates whose installer failed its signature check in this run.
        /// </summary>
        public static List<string> UpdatesSignatureFailed = new List<string>();

        /// <summary>
        /// Set when the engine runs as the out-of-box update; the Hello step then skips the
        /// properties file.
        /// </summary>
        public static bool BOOBEUpdate = false;

        /// <summary>
        /// Whether offers are shown; set by IsOfferEnabled().
        /// </summary>
        public static bool BOfferEnabled = false;

        public static bool IsLIDLoggedIn = false;

        public static bool IsPreloadSystem = ReadFlag("PreloadSystem", false);

        public static bool IsFirstTimeScheduler = false;

        /// <summary>
        /// Version of the client application that hosts the engine, reported in metrics.
        /// </summary>
        public static string CurrentUapVersion = ReadSetting("CurrentUapVersion", string.Empty);

        /// <summary>
        /// The mapping file of MTM, OS and language codes, beside the engine.
        /// </summary>
        public static string MappingInterfacePath = Path.Combine(InstallDirectory, "MappingInterface.xml");

        /// <summary>
        /// Files through which a standard user's helper runs an install command and hands back
        /// its return code.
        /// </summary>
        public static string InstallcommandFilePath = GetAppDataFolder() + "installcommand.txt";
        public static string CommandFlagFilePath = GetAppDataFolder() + "command.flag";
        public static string InstallRCFilePath = GetAppDataFolder() + "installrc.txt";
        public static string RcFlagFilePath = GetAppDataFolder() + "rc.flag";

        /// <summary>
        /// Reads the OfferEnabled setting into BOfferEnabled.
        /// </summary>
        public static bool IsOfferEnabled()
        {
            BOfferEnabled = ReadFlag("OfferEnabled", false);
            return BOfferEnabled;
        }

        /// <summary>
        /// Loads the system values (MTM, OS, languages, vendor) from test.properties beside the
        /// engine, lines "name=value"; false when the file is missing or holds no value.
        /// </summary>
        public static bool CheckForPropertiesFile()
        {
            string file = Path.Combine(InstallDirectory, PROPERTIES_FILE);
            if (!File.Exists(file))
            {
                return false;
            }
            EnvironmentManager em = Instance;
            bool loaded = false;
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || eq <= 0)
                {
                    continue;
                }
                string name = line.Substring(0, eq).Trim().ToUpperInvariant();
                string value = line.Substring(eq + 1).Trim();
                loaded = true;
                switch (name)
                {
                    case "MTM": em.MTM = value; break;
                    case "QOS": em.QOS = value; break;
                    case "QOSLANG": em.QOSLang = value; break;
                    case "NLSOS": em.NLSOS = value; break;
                    case "NLSOSLANG": em.NLSOSLang = value; break;
                    case "NLSOSNLANG": em.NLSOSNLang = value; break;
                    case "VENDOR": em.Vendor = value; break;
                    default: loaded = false; break;
                }
            }
            return loaded;
        }

        // Settings
        /// <summary>The official download server, under which SelectionServer must lie.</summary>
        public string OfficialServer { get; set; } = ReadSetting("OfficialServer", "https://download.updates.example/");
        public string SelectionServer { get; set; } = ReadSetting("SelectionServer", "https://download.updates.example/catalog");
        public string HTTPSPackageServerName { get; set; } = ReadSetting("HTTPSPackageServerName", "https://download.updates.example");
        public int HTTPSPackageBlockSize { get; set; } = ReadNumber("HTTPSPackageBlockSize", 65536);
        public int HTTPSPackageRetryLimit { get; set; } = ReadNumber("HTTPSPackageRetryLimit", 3);
        /// <summary>Seconds between download attempts.</summary>
        public int HTTPSPackageRetryWaitTime { get; set; } = ReadNumber("HTTPSPackageRetryWaitTime", 5);
        /// <summary>Signer domains accepted for the catalog and the package files.</summary>
        public string[] Domains { get; set; } = ReadList("Domains");
        public string[] HTTPSPackageDomains { get; set; } = ReadList("HTTPSPackageDomains");
        public string LocalRepositoryBlockSize { get; set; } = ReadSetting("LocalRepositoryBlockSize", "65536");
        /// <summary>Local or UNC repositories searched besides the hosted one.</summary>
        public string[] AryStrLocalRepositories { get; set; } = ReadList("LocalRepositories");
        public string ClientLevel { get; set; } = ReadSetting("ClientLevel", string.Empty);
        public string Disable { get; set; } = ReadSetting("Disable", "NO");
        public string DebugEnable { get; set; } = ReadSetting("DebugEnable", "NO");
        public string KeepInstallerFile { get; set; } = ReadSetting("KeepInstallerFile", "NO");
        /// <summary>Days a deferred update stays deferred, as text.</summary>
        public string Valid_TimeSpan { get; set; } = ReadSetting("Valid_TimeSpan", "30");
        public string DefaultLanguage { get; set; } = ReadSetting("DefaultLanguage", "EN");
        public string LanguageOverride { get; set; } = ReadSetting("LanguageOverride", string.Empty);
        public string HelpFileName { get; set; } = ReadSetting("HelpFileName", "help.html");
        public bool IgnoreRMLicCRCSize { get; set; } = ReadFlag("IgnoreRMLicCRCSize", false);
        public bool PackageSignature { get; set; } = ReadFlag("PackageSignature", true);
        public bool PackageTypeFilterEnabled { get; set; } = ReadFlag("PackageTypeFilterEnabled", false);
        /// <summary>The package-type filter of automatic runs; null when not set.</summary>
        public bool? AutoPackageTypeFilterValue { get; set; } = ReadSetting("AutoPackageTypeFilter", null) == null ? (bool?)null : ReadFlag("AutoPackageTypeFilter", false);
        public bool IsShowRealResultSupported { get; set; } = ReadFlag("ShowRealResult", true);
        public bool IsDownloadFailedStatusSupported { get; set; } = ReadFlag("DownloadFailedStatus", true);
        public bool MetricsEnabled { get; set; } = ReadFlag("MetricsEnabled", true);
        public bool IsReadmeHtmlSupported { get; set; } = ReadFlag("ReadmeHtml", true);
        public bool IsAutoUdpateCancelSupported { get; set; } = ReadFlag("AutoUpdateCancel", true);
        public string SimulatedUapVersion { get; set; } = ReadSetting("SimulatedUapVersion", string.Empty);

        /// <summary>
        /// "UNDEFINED" unless the BIOS names an Evritra system.
        /// </summary>
        public string Vendor { get; set; } = ReadVendor();

        // Values of the running session
        public string ActiveLanguage { get; set; }
        public string MTM { get; set; } = string.Empty;
        public string QOS { get; set; } = string.Empty;
        public string QOSLang { get; set; } = string.Empty;
        public string NLSOS { get; set; } = string.Empty;
        public string NLSOSLang { get; set; } = string.Empty;
        public string NLSOSNLang { get; set; } = string.Empty;
        public string DockMachineType { get; set; } = string.Empty;
        public string CurrentDetectMethod { get; set; } = string.Empty;
        public string InstallerName { get; set; } = string.Empty;
        public string InstallResultDesc { get; set; } = string.Empty;
        public bool IsInstallerExecuted { get; set; }
        public bool IsSystemSuspend { get; set; }
        public bool IsSystemResume { get; set; }
        public bool IsSuspendWhenInstall { get; set; }
        public DateTime ResumeDateTime { get; set; }

        /// <summary>
        /// Updates managed by a deployment tool are left to it.
        /// </summary>
        public bool IsControlledByLDM()
        {
            return ReadFlag("ControlledByLDM", false);
        }

        // Which severity and package type the user lets through (isAuto: the automatic run's
        // choice). Settings "[Auto]<Severity><Type>", YES or NO.
        public bool CriticalApplicationChecked(bool isAuto) { return IsChecked(isAuto, "Critical", "Application"); }
        public bool CriticalBIOSChecked(bool isAuto) { return IsChecked(isAuto, "Critical", "BIOS"); }
        public bool CriticalDriverChecked(bool isAuto) { return IsChecked(isAuto, "Critical", "Driver"); }
        public bool CriticalFirmwareChecked(bool isAuto) { return IsChecked(isAuto, "Critical", "Firmware"); }
        public bool CriticalOthersChecked(bool isAuto) { return IsChecked(isAuto, "Critical", "Others"); }
        public bool RecommendedApplicationChecked(bool isAuto) { return IsChecked(isAuto, "Recommended", "Application"); }
        public bool RecommendedBIOSChecked(bool isAuto) { return IsChecked(isAuto, "Recommended", "BIOS"); }
        public bool RecommendedDriverChecked(bool isAuto) { return IsChecked(isAuto, "Recommended", "Driver"); }
        public bool RecommendedFirmwareChecked(bool isAuto) { return IsChecked(isAuto, "Recommended", "Firmware"); }
        public bool RecommendedOthersChecked(bool isAuto) { return IsChecked(isAuto, "Recommended", "Others"); }
        public bool OptionalApplicationChecked(bool isAuto) { return IsChecked(isAuto, "Optional", "Application"); }
        public bool OptionalBIOSChecked(bool isAuto) { return IsChecked(isAuto, "Optional", "BIOS"); }
        public bool OptionalDriverChecked(bool isAuto) { return IsChecked(isAuto, "Optional", "Driver"); }
        public bool OptionalFirmwareChecked(bool isAuto) { return IsChecked(isAuto, "Optional", "Firmware"); }
        public bool OptionalOthersChecked(bool isAuto) { return IsChecked(isAuto, "Optional", "Others"); }

        /// <summary>
        /// Drops the instance, so the next one reads the settings again.
        /// </summary>
        public void closeEM()
        {
            lock (instanceLock)
            {
                if (instance == this)
                {
                    instance = null;
                }
            }
        }

        private static bool IsChecked(bool isAuto, string severity, string type)
        {
            return ReadFlag((isAuto ? "Auto" : string.Empty) + severity + type, severity != "Optional");
        }

        private static bool ReadFlag(string name, bool defaultValue)
        {
            string value = ReadSetting(name, null);
            if (value == null)
            {
                return defaultValue;
            }
            return string.Equals(value, "YES", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        private static int ReadNumber(string name, int defaultValue)
        {
            int value;
            return int.TryParse(ReadSetting(name, null), out value) ? value : defaultValue;
        }

        private static string[] ReadList(string name)
        {
            return ReadSetting(name, string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string ReadVendor()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(BIOS_KEY))
                {
                    string manufacturer = key?.GetValue("SystemManufacturer") as string;
                    if (manufacturer != null && manufacturer.IndexOf("Evritra", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return "EVRITRA";
                    }
                }
            }
            catch (Exception)
            {
            }
            return "UNDEFINED";
        }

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
