/*
 * Works out which Vantage variant is installed and raises OnAdaptiveModesDisabled when adaptive
 * modes should stop. The Consumer and Commercial variants are found as packages of the current
 * user. Baiying is found by matching subkey names under the uninstall registry key. GetVantageType
 * prefers a type stored in the registry, then checks for installed apps in a fixed order.
 * PolicyChanged and the uninstall handlers are the only callers of the event here. RegistryQuery
 * has to be assigned before use: while it is null, the stored type is skipped and Baiying is never
 * detected.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.RegistryUtil;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace BrivoRix.Common
{
    public static class AdaptiveModesEnvironment
    {
        /// <summary>
        /// Parent folder of this assembly's file; LinkageManager uses it to build file URIs for
        /// toast images.
        /// </summary>
        public static DirectoryInfo AssemblyDirectory { get; } = Directory.GetParent(typeof(AdaptiveModesEnvironment).Assembly.Location);

        public static Version Version { get; } = typeof(AdaptiveModesEnvironment).Assembly.GetName().Version;

        public const string PolicyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\POLICIES\EVRITRA\COMMERCIAL VANTAGE";

        /// <summary>
        /// Read through the 32-bit registry view; the names of its direct subkeys are compared with
        /// the last segment of each Baiying path below.
        /// </summary>
        private const string UninstallPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// Only the segment after the final backslash matters, because IsBaiyingInstalled passes
        /// each path through Path.GetFileName.
        /// </summary>
        public const string BaiyingUninstallPath1 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432NODE\MICROSOFT\WINDOWS\CURRENTVERSION\UNINSTALL\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB000}_IS1";

        public const string BaiyingUninstallPath2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432NODE\MICROSOFT\WINDOWS\CURRENTVERSION\UNINSTALL\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB5A9}_IS1";

        public const string BaiyingUninstallPath3 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432NODE\MICROSOFT\WINDOWS\CURRENTVERSION\UNINSTALL\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB001}_IS1";

        public const string BaiyingUninstallPath4 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432NODE\MICROSOFT\WINDOWS\CURRENTVERSION\UNINSTALL\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB002}_IS1";

        public static event Action OnAdaptiveModesDisabled;

        public static IRegistryQuery RegistryQuery { get; set; }

        /// <summary>
        /// Only the exact string "1" raises the event; null, "0" and any other text are ignored.
        /// </summary>
        public static void PolicyChanged(string value)
        {
            if (value == "1")
            {
                OnAdaptiveModesDisabled?.Invoke();
            }
        }

        /// <summary>
        /// When the removed type matches VantageManager's active type (names compared ignoring
        /// case), the event fires only if that type is now gone. Otherwise it fires only when no
        /// variant at all is left. Example: the active type is Commercial and Baiying is removed,
        /// so the event fires only if neither package nor Baiying is still found.
        /// </summary>
        public static void VantageUninstalled(VantageType type)
        {
            if (string.Compare(VantageManager.GetVantageType(), type.ToString(), true) == 0)
            {
                if (!IsVantageAppInstalled(type))
                {
                    OnAdaptiveModesDisabled?.Invoke();
                }
            }
            else if (!IsVantageAppInstalled())
            {
                OnAdaptiveModesDisabled?.Invoke();
            }
        }

        /// <summary>
        /// The registry value passed in is ignored; any change is treated as a possible Baiying
        /// removal.
        /// </summary>
        public static void BaiyingUninstalled(string value) => VantageUninstalled(VantageType.Baiying);

        /// <summary>
        /// Order of precedence: the stored "VantageType" value if it parses and ignorePreload is
        /// false, then the Consumer package, then the Commercial package, then Baiying. If none of
        /// these is found, it still returns Consumer.
        /// </summary>
        public static VantageType GetVantageType(bool ignorePreload=false)
        {
            var type = RegistryQuery?.QueryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\CompanionApp", "VantageType", true);
            if (!ignorePreload && VantageManager.TryParse(type, out var vantageType))
            {
                return vantageType;
            }

            if (IsUWPAppInstalled("E046963F.EvritraCompanion_k1h2ywk1493x8"))
            {
                return VantageType.Consumer;
            }

            if (IsUWPAppInstalled("E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8"))
            {
                return VantageType.Commercial;
            }

            if (IsBaiyingInstalled())
            {
                return VantageType.Baiying;
            }

            return VantageType.Consumer;
        }

        public static bool IsVantageAppInstalled() =>
            IsUWPAppInstalled("E046963F.EvritraCompanion_k1h2ywk1493x8") ||
            IsUWPAppInstalled("E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8") ||
            IsBaiyingInstalled();

        /// <summary>
        /// Any type other than Baiying or Consumer is checked against the enterprise package.
        /// </summary>
        public static bool IsVantageAppInstalled(VantageType type)
        {
            if (type == VantageType.Baiying)
            {
                return IsBaiyingInstalled();
            }
            else
            {
                return IsUWPAppInstalled(type == VantageType.Consumer
                    ? "E046963F.EvritraCompanion_k1h2ywk1493x8"
                    : "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8");
            }
        }

        /// <summary>
        /// Looks up packages with this family name for the current user's SID. Any exception during
        /// the lookup is reported as "not installed".
        /// </summary>
        private static bool IsUWPAppInstalled(string packageFamilyName)
        {
            try
            {
                var sid = WindowsIdentity.GetCurrent().User?.Value;
                var appPackage = new PackageManager().FindPackagesForUser(sid, packageFamilyName);

                return appPackage.Any();
            }
            catch
            {
                return false;
            }
        }

        private static bool IsBaiyingInstalled()
        {
            // Subkey names are trimmed and put in a case-insensitive set, so differences in casing
            // or surrounding spaces still match; a null query result counts as no subkeys.
            var subKeySet =
                new System.Collections.Generic.HashSet<string>(
                    (RegistryQuery?.QuerySubKeys(UninstallPath, false) ?? Array.Empty<string>()).Select(
                        key => key.Trim()), StringComparer.OrdinalIgnoreCase);
            return
                new[]
                    {BaiyingUninstallPath1, BaiyingUninstallPath2, BaiyingUninstallPath3, BaiyingUninstallPath4,}.Any(
                        key => subKeySet.Contains(Path.GetFileName(key)));
        }
    }
}
