using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AppSelWindow.View;
using Microsoft.Win32;

namespace AppSelWindow.Model.UAPApp
{
    /// <summary>
    /// Store (UWP) Apps Selector: lists the current user's app packages (from the user's package
    /// repository in the registry) and, from each package's AppxManifest.xml, the apps shown in
    /// the app list, with their display name, tile logo and colours. An app's AppUserModelId is
    /// PackageFamilyName!AppId.
    /// </summary>
    public class UAPAppSelectorModel
    {
        const string PackageRepositoryKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
        const string PackageRootFolderValue = "PackageRootFolder";

        private static readonly object syncRoot = new object();
        private static volatile UAPAppSelectorModel instance;

        private List<PackageView> _apps = new List<PackageView>();

        public static UAPAppSelectorModel Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new UAPAppSelectorModel();
                        }
                    }
                }
                return instance;
            }
        }

        public ObservableCollection<PackageView> Packages { get; } = new ObservableCollection<PackageView>();

        /// <summary>
        /// Absolute URI of the Store's own tile logo, else of a system image.
        /// </summary>
        public string StoreApplicationIcon
        {
            get
            {
                var store = _apps.FirstOrDefault(a => a.AppUserModelId.StartsWith(Constants.Common.UAPWindowsStoreAppAppIdName + "_", StringComparison.OrdinalIgnoreCase));
                string path = store?.DisplayIcon;
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    path = Path.Combine(Environment.SystemDirectory, "SecurityAndMaintenance.png");
                }
                return new Uri(path, UriKind.Absolute).AbsoluteUri;
            }
        }

        /// <summary>
        /// Reads every package of the current user; returns false when the repository can't be read.
        /// </summary>
        public bool LoadApps()
        {
            var apps = new List<PackageView>();
            try
            {
                using (RegistryKey repository = Registry.CurrentUser.OpenSubKey(PackageRepositoryKey))
                {
                    foreach (string fullName in repository?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey package = repository.OpenSubKey(fullName))
                        {
                            string root = package?.GetValue(PackageRootFolderValue) as string;
                            if (!string.IsNullOrEmpty(root))
                            {
                                apps.AddRange(ReadManifest(fullName, root));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            _apps = apps.OrderBy(a => a.DisplayName, StringComparer.CurrentCultureIgnoreCase).ToList();
            GetDirectoryItem();
            return true;
        }

        /// <summary>
        /// Puts the loaded apps into Packages.
        /// </summary>
        public void GetDirectoryItem()
        {
            Packages.Clear();
            foreach (var app in _apps)
            {
                Packages.Add(app);
            }
        }

        /// <summary>
        /// A package full name is Name_Version_Architecture_ResourceId_PublisherId; its family
        /// name is Name_PublisherId.
        /// </summary>
        internal static string GetFamilyName(string fullName)
        {
            string[] parts = fullName.Split('_');
            return parts.Length == 5 ? parts[0] + "_" + parts[4] : fullName;
        }

        internal static List<PackageView> ReadManifest(string fullName, string root)
        {
            var apps = new List<PackageView>();
            string manifestPath = Path.Combine(root, Constants.Common.UAPAppManifestFileName);
            if (!File.Exists(manifestPath))
            {
                return apps;
            }
            XDocument manifest = XDocument.Load(manifestPath);
            string packageName = fullName.Split('_')[0];
            var namespaces = new[]
            {
                Constants.UWP_Win10ManifestSchema.UAPDefaultXMLNamespace,
                Constants.UWP_Win8_1ManifestSchema.Win8_1_DefaultXMLNamesspace,
                Constants.UWP_Win8ManifestSchema.Win8_DefaultXMLNamespace
            };
            var visuals = manifest.Descendants().Where(e => e.Name.LocalName == Constants.UWP_Win10ManifestSchema.UAPVisualElementsNode
                                                            && namespaces.Contains(e.Name.NamespaceName));
            foreach (XElement visual in visuals)
            {
                string appListEntry = (string)visual.Attribute(Constants.UWP_Win10ManifestSchema.UAPAppListEntryKey);
                string appId = (string)visual.Parent?.Attribute(Constants.UWP_Win10ManifestSchema.UAPAppId);
                if (string.IsNullOrEmpty(appId) || string.Equals(appListEntry, Constants.UWP_Win10ManifestSchema.UAPAppListEntryNoneValue, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string displayName = ResolveString(root, packageName, (string)visual.Attribute(Constants.UWP_Win10ManifestSchema.UAPDisplayNameKey));
                if (string.IsNullOrEmpty(displayName))
                {
                    continue;
                }
                string logo = (string)visual.Attribute(Constants.UWP_Win10ManifestSchema.UAPSquare150x150LogoKey)
                              ?? (string)visual.Attribute(Constants.UWP_Win8ManifestSchema.UAPLogoKey);
                string background = (string)visual.Attribute(Constants.UWP_Win10ManifestSchema.UAPBackgroundColorKey);
                if (string.IsNullOrEmpty(background))
                {
                    background = Constants.UWP_Win10ManifestSchema.UAPDefaultTileBgColor;
                }
                apps.Add(new PackageView
                {
                    DisplayName = displayName,
                    DisplayIcon = ResolveLogo(root, logo),
                    IconBackground = background,
                    ForegroundText = (string)visual.Attribute("ForegroundText"),
                    AppUserModelId = GetFamilyName(fullName) + "!" + appId,
                    FullName = fullName
                });
            }
            return apps;
        }

        /// <summary>
        /// "ms-resource:" names are looked up in the package's resources.pri.
        /// </summary>
        static string ResolveString(string root, string packageName, string value)
        {
            const string prefix = "ms-resource:";
            if (value == null || !value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return value;
            }
            string key = value.Substring(prefix.Length);
            string resourceKey = key.StartsWith("//") ? value : prefix + "//" + packageName + (key.Contains("/") ? "/" + key.TrimStart('/') : "/resources/" + key);
            try
            {
                return NativeMethods.ExtractStringFromPRIFile(Path.Combine(root, "resources.pri"), resourceKey);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The manifest names the logo without its scale qualifier (Assets\Logo.png); the file on
        /// disk may carry one (Assets\Logo.scale-100.png).
        /// </summary>
        static string ResolveLogo(string root, string logo)
        {
            if (string.IsNullOrEmpty(logo))
            {
                return string.Empty;
            }
            string path = Path.Combine(root, logo.Replace('\\', Path.DirectorySeparatorChar));
            if (File.Exists(path))
            {
                return path;
            }
            string dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                return string.Empty;
            }
            var candidates = Directory.GetFiles(dir, Path.GetFileNameWithoutExtension(path) + ".*" + Path.GetExtension(path));
            return candidates.FirstOrDefault(f => f.IndexOf("scale-100", StringComparison.OrdinalIgnoreCase) >= 0)
                   ?? candidates.FirstOrDefault() ?? string.Empty;
        }
    }
}
