/*
 * Supplies two versions of a companion app package. The installed version comes from the package
 * manager. The last run version comes from a registry value and from the package's local
 * AppState.xml. GetLastRunVersion prefers the registry value, but takes the file's version when
 * the registry value is empty or the file's is higher; SaveLastRunVersion writes only to the
 * registry. Every failure is logged. Reads then return an empty string, or the installed version
 * when the version comparison throws.
 */
using System;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities;
using TalviRio.AutoLaunch.Service;
using Windows.Management.Deployment;
using Newtonsoft.Json;
using System.IO;
using TalviRio.AutoLaunch.Model;
using System.Xml;

namespace TalviRio.AutoLaunch.Service
{
    public class VantageVersionProvider : IVersionProvider
    {
        public string CurrentInstalledVersion
        {
            get
            {
                return GetCurrentInstalledVersion();
            }
        }

        static readonly string VantagePackageName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        /// <summary>
        /// Files larger than 1000 bytes are skipped and treated as an empty AppState.
        /// </summary>
        private static readonly long AppStateFileSizeByteLimit = 1000;
        public static long AppStateFileSizeByteLimit1
        {
            get { return AppStateFileSizeByteLimit; }
        }

        /// <summary>
        /// Resolves to Packages\&lt;package&gt;\LocalState\AppState.xml under the current user's
        /// local application data folder.
        /// </summary>
        static string VantageAppStatePath { get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Packages\" + VantagePackageName + @"\LocalState\AppState.xml"); } }

        /// <summary>
        /// Settable so that a different file can be read; it defaults to the package path.
        /// </summary>
        public string AppStatePath { set; get; } = VantageAppStatePath;

        public string LastRunVersion
        {
            get
            {
                return GetLastRunVersion();
            }
        }
        public IRegistryAgent VersionRegistryAgent { get; set; } = new AutoLaunchRegistryAgent();
        public static readonly string LastRunVersionRegName = "LastRunVersion";

        string GetCurrentInstalledVersion()
        {
            string currentVersion = string.Empty;
            try
            {
                // An empty user security identifier asks for the current user's packages.
                var lists = new PackageManager().FindPackagesForUser(string.Empty, VantagePackageName);
                if (lists != null)
                {
                    foreach (var item in lists)
                    {
                        // Family names are compared case-insensitively. The first match gives a
                        // four-part version string such as 10.2103.5.0.
                        if (item.Id.FamilyName.ToLowerInvariant().CompareTo(VantagePackageName.ToLowerInvariant()) == 0)
                        {
                            currentVersion = new Version(item.Id.Version.Major, item.Id.Version.Minor, item.Id.Version.Build, item.Id.Version.Revision).ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetCurrentInstalledVersion failed with exception: " + ex.Message);
            }

            return currentVersion;
        }

        string GetLastRunVersion()
        {
            string version = string.Empty;
            try
            {
                object lastRunVerFromReg = VersionRegistryAgent.GetValue(LastRunVersionRegName);
                if (lastRunVerFromReg != null)
                {
                    version = lastRunVerFromReg.ToString();
                }
                string lastRunVerFromAppState = GetAppState(AppStatePath)?.LastRunVersion;
                if (string.IsNullOrEmpty(version) || (!string.IsNullOrEmpty(lastRunVerFromAppState) && new Version(lastRunVerFromAppState) > new Version(version)))
                {
                    version = lastRunVerFromAppState;
                }
            }
            catch (Exception ex)
            {
                // Falls back to the installed version, which queries the package manager again.
                version = CurrentInstalledVersion;
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "VantageVersionProvider - GetLastRunVersion failed, error message:" + ex.Message + ".");
            }

            return version;
        }

        public void SaveLastRunVersion(string version)
        {
            try
            {
                VersionRegistryAgent.SetValue(LastRunVersionRegName, version);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "VantageVersionProvider - SaveLastRunVersion failed, error message:" + ex.Message + ".");
            }
        }

        AppState GetAppState(string vantageAppStatePath)
        {
            AppState appState = new AppState();
            try
            {
                FileInfo fileInfo = new FileInfo(vantageAppStatePath);
                // A missing file, or one over the size limit, leaves the fresh AppState whose
                // LastRunVersion is null.
                if (fileInfo.Exists && fileInfo.Length <= AppStateFileSizeByteLimit)
                {
                    var appStateString = File.ReadAllText(vantageAppStatePath);
                    // DTDs are rejected and no resolver is used for external resources; character
                    // validity is not checked.
                    var settings = new XmlReaderSettings()
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null,
                        CheckCharacters = false,
                        IgnoreWhitespace = true
                    };
                    using (var textReader = new StringReader(appStateString))
                    using (var xmlReader = XmlReader.Create(textReader, settings))
                    {
                        // XmlSerializer matches the root and child elements by the class and
                        // property names, AppState and LastRunVersion.
                        XmlSerializer ser = new XmlSerializer(typeof(AppState));
                        appState = (AppState)ser.Deserialize(xmlReader);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "VantageVersionProvider.GetAppState failed with " + ex.Message);
            }

            return appState;
        }
    }
}
