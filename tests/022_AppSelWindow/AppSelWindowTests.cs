using System;
using System.IO;
using System.Linq;
using AppSelWindow.Model.Item;
using AppSelWindow.Model.UAPApp;
using Microsoft.Win32;
using Xunit;

namespace Tests.AppSelWindow
{
    /// <summary>
    /// The picker's two lists as its view models fill them: the store apps of the current user's
    /// package repository, and the Start-menu shortcuts it keeps. (The WPF window itself is not run here.)
    /// </summary>
    public class AppSelWindowTests
    {
        const string Repository = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
        const string FullName = "Test.Notes_1.0.0.0_x64__8wekyb3d8bbwe";

        [Fact]
        public void LoadApps_ListsListedAppsOfInstalledPackages()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(root, "Assets"));
            File.WriteAllText(Path.Combine(root, "Assets", "Tile.scale-100.png"), "x");
            File.WriteAllText(Path.Combine(root, "AppxManifest.xml"),
                "<Package xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\" xmlns:uap=\"http://schemas.microsoft.com/appx/manifest/uap/windows10\"><Applications>" +
                "<Application Id=\"App\"><uap:VisualElements DisplayName=\"Notes\" Square150x150Logo=\"Assets\\Tile.png\" BackgroundColor=\"transparent\" /></Application>" +
                "<Application Id=\"Helper\"><uap:VisualElements DisplayName=\"Helper\" AppListEntry=\"none\" /></Application>" +
                "</Applications></Package>");
            using (var key = Registry.CurrentUser.CreateSubKey(Repository + "\\" + FullName))
            {
                key.SetValue("PackageRootFolder", root);
            }
            try
            {
                Assert.True(UAPAppSelectorModel.Instance.LoadApps());

                var app = UAPAppSelectorModel.Instance.Packages.Single(p => p.FullName.Equals(FullName, StringComparison.OrdinalIgnoreCase));
                Assert.Equal("Notes", app.DisplayName);
                Assert.Equal("Test.Notes_8wekyb3d8bbwe!App", app.AppUserModelId, ignoreCase: true);  // Mono keeps registry key names in lower case
                Assert.EndsWith("Tile.scale-100.png", app.DisplayIcon);
                Assert.Equal("transparent", app.IconBackground);
                Assert.DoesNotContain(UAPAppSelectorModel.Instance.Packages, p => p.DisplayName == "Helper");
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(Repository + "\\" + FullName);
            }
        }

        [Fact]
        public void GetShortcutTargetFile_SkipsDesktopIni()
        {
            Assert.False(DesktopAppSelectorModel.GetShortcutTargetFile(@"C:\Start Menu\desktop.ini", out _, out _));
        }
    }
}
